using System;

public static partial class HostNameResolver
{
    private static void OnHostResolved(string address)
    {
        var handler = HostResolved;
        if (handler != null)
            handler(address);
    }
}

/// <summary>
/// Raised with the address whose host name was found.
/// </summary>
public delegate void HostResolvedHandler(string address);

/// <summary>
/// A resolved host name (ebt) and when it was last asked for (ebs).
/// </summary>
internal class HostNameEntry
{
    public string ebt;
    public DateTime ebs;
}
