using System.Linq;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Priorities;

/// <summary>
/// Class representing priority manager. This manager manages the set of priorities (for processes) of network adapter. 
/// </summary>
public static class AdapterPriorityHelper
{
    /// <summary>
    /// Attaches a set of application priorities to the specified network adapter.
    /// </summary>
    /// <param name="priority">Set of application priorities to attach.</param>
    /// <param name="networkAdapter">
    /// Network adapter to attach the priorities to.
    /// If value of this parameter is NULL, the same set of priorities will be attached to all available adapters.
    /// </param>        
    public static void SetPriority(AppPriority priority, NetworkAdapter networkAdapter)
    {
        // For a specific adapter, monitoring is switched on if no monitor exists yet, so the
        // priority is never dropped. The second lookup assumes that enabling monitoring creates
        // the monitor.
        if (networkAdapter != null)
        {                
            var stats = AdaptersManager.FindMonitor(networkAdapter.Id);
            if (stats == null)
            {
                AdaptersManager.SetAdapterMonitoring(networkAdapter.Id, true);
                stats = AdaptersManager.FindMonitor(networkAdapter.Id);
            }

            stats.AddAppPriority(priority);
        }
        else
        {
            // With no adapter given, only adapters that already have a monitor receive the
            // priority. Unmonitored adapters are skipped and are not enabled.
            foreach (var adapter in NetworkAdapter.AllAdapters)
            {
                var stats = AdaptersManager.FindMonitor(adapter.Id);
                if (stats != null)
                {
                    stats.AddAppPriority(priority);
                }                    
            }
        }
    }

    /// <summary>
    /// Removes the set of application priorities to the specified network adapter.
    /// </summary>
    /// <param name="networkAdapter">
    /// Network adapter to detach the priorities from.
    /// If value of this parameter is NULL, all priorities will be removed on each adapter.
    /// </param>        
    public static void ClearPriority(NetworkAdapter networkAdapter)
    {
        if (networkAdapter != null)
        {
            // As in SetPriority, clearing a specific adapter first enables monitoring on it, which
            // creates the monitor if it was missing.
            var extension = AdaptersManager.FindMonitor(networkAdapter.Id);
            if (extension == null)
            {
                AdaptersManager.SetAdapterMonitoring(networkAdapter.Id, true);
                extension = AdaptersManager.FindMonitor(networkAdapter.Id);
            }

            extension.ClearPriorities();
        }
        else
        {
            // Adapters without a monitor hold no priorities, so skipping them here loses nothing.
            foreach (var adapter in NetworkAdapter.AllAdapters)
            {
                var stats = AdaptersManager.FindMonitor(adapter.Id);
                if (stats != null)
                {
                    stats.ClearPriorities();
                }                    
            }
        }
    }

    /// <summary>
    /// Gets application priority for the specified process id.
    /// </summary>
    /// <param name="processId">Process id</param>
    /// <returns>Application priority or NULL, if process path could not be ditremined or there is no application priority assigned.</returns>
    public static AppPriority FindAppPriority(int processId)
    {
        // A null or empty path means the process path could not be resolved, so null is returned
        // before any monitors are searched.
        var path = ProcessDefaults.GetExecutablePath(processId);
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        // The first monitor holding a priority for this path wins. If several adapters define one,
        // the result depends on the order GetMonitorsFor returns the monitors.
        var stats = AdaptersManager.GetMonitorsFor(null);
        foreach (var balancer in stats)
        {
            var priority = balancer.FindAppPriority(path);
            if (priority != null)
            {
                return priority;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets application priority list defined for the specified adapter.
    /// </summary>
    /// <param name="networkAdapter">Network adapter</param>
    /// <returns>List of application priority defined for the adapter. If network adapter is NULL, all application priorities are returned.</returns>
    public static AppPriority[] GetAppPriorities(NetworkAdapter networkAdapter)
    {
        // An adapter with no monitor gives an empty array rather than null.
        if (networkAdapter != null)
        {
            var list = new System.Collections.Generic.List<AppPriority>();
            var extension = AdaptersManager.FindMonitor(networkAdapter.Id);
            if (extension != null)
            {
                list.AddRange(extension.AppPriorities);
            }
            return list.ToArray();
        }
        else
        {
            var list = new System.Collections.Generic.List<AppPriority>();
            // Priorities are concatenated across adapters without removing duplicates. An
            // application set on two adapters appears twice.
            foreach (var adapter in NetworkAdapter.AllAdapters)
            {
                var extension = AdaptersManager.FindMonitor(adapter.Id);
                if (extension != null)
                {
                    list.AddRange(extension.AppPriorities);
                }                        
            }
            return list.ToArray();
        }
    }
}
