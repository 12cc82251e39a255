using System;

/// <summary>
/// Names the adapter whose traffic or priorities changed.
/// </summary>
[Serializable]
public class AdapterEventArgs : EventArgs
{
    public int AdapterId { get; set; }
}

/// <summary>
/// Raised when settings, rules or filters changed.
/// </summary>
[Serializable]
public class SettingsEventArgs : EventArgs
{
}
