using System.Linq;
using BrateNix.NetBalancer.Core.Priorities;

public partial class AppPriorityStore
{
    /// <summary>
    /// Takes the priorities of a file (the store's own file when path is null); refresh replaces
    /// the current ones, else they are added to.
    /// </summary>
    public void Load(string path, bool refresh)
    {
        var loaded = DataStorer.Load(path ?? settingsPath, (AppPriority[])null, refresh);
        if (loaded == null)
            return;
        if (refresh)
            AppPriorities = loaded;
        else
            foreach (var priority in loaded)
                AddPriority(priority);
        OnPriorityChanged();
    }

    /// <summary>Writes the priorities to a file, the store's own file when path is null</summary>
    public void Save(string path)
    {
        DataStorer.SaveToFile(priorities.Values.ToArray(), path ?? settingsPath);
    }

    public void Clear()
    {
        priorities.Clear();
        OnPriorityChanged();
    }

    private void OnPriorityChanged()
    {
        PriorityChanged?.Invoke(this, new AdapterEventArgs { AdapterId = SettingsId });
    }
}
