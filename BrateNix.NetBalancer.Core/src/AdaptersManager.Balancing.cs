using System;
using System.IO;
using System.Linq;
using System.Threading;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Exceptions;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Utils;

public static partial class AdaptersManager
{
    // set as the service stops: a restart under way then starts nothing again
    private static bool _exiting;

    /// <summary>
    /// Stops balancing for good, as the service stops. A restart under way (RequestRestart stops,
    /// waits and starts again on a pool thread) would otherwise start balancing threads again, and
    /// they would keep the stopped service's process alive.
    /// </summary>
    public static void StopBalancingForExit()
    {
        lock (_lockObject)
            _exiting = true;
        StopBalancing(false);
    }

    /// <summary>
    /// Starts balancing: settings, the driver, the database, block lists, rules, filters, the
    /// adapters set to be monitored, the automatic priorities, the update thread and the jobs.
    /// </summary>
    public static void InitBalancing()
    {
        lock (_lockObject)
        {
            if (_wasInitialized || _exiting)
                return;

            // the settings are read in part from the database
            if (!Directory.Exists(AppConstants.CommonDataFolder))
                Directory.CreateDirectory(AppConstants.CommonDataFolder);
            SqlExecutor.Initialize(Path.Combine(AppConstants.CommonDataFolder, AppConstants.DatabaseFileName));

            CoreSettings.LoadSettings();
            CoreSettings.LoadSyncSettings();
            CoreSettings.ServiceStartTime = DateTime.Now;

            _ndisHandle = NativeAdapterApi.OpenFilterDriver(AppConstants.DriverName);
            if (!NativeAdapterApi.IsHandleValid(_ndisHandle))
                throw new DriverLoadException(AppConstants.DriverName);

            BlockListManager.SetStoragePath(AppConstants.CommonDataFolder);
            BlockListManager.Load();
            _ruleEngine.LoadRules(AppConstants.RulesFilePath);
            FilterManager.LoadFiltersFile(_ndisHandle, AppConstants.FiltersFilePath, false);
            ProcessDefaults.Refresh(true);

            _stopUpdatingRequestedEvent.Reset();
            _wasInitialized = true;
            RefreshAdapters();

            _priorityEngine.Start();
            _updateThread = new Thread(UpdateInternetTrafficeRules) { IsBackground = true };
            _updateThread.Start();
            ScheduleJobs();
            HostNameResolver.StartWorker();
        }
    }

    /// <summary>
    /// Balances every adapter that is set to be monitored and isn't yet.
    /// </summary>
    private static void RefreshAdapters()
    {
        foreach (var adapter in NetworkAdapter.AllAdapters)
        {
            if (!IsAdapterMonitored(adapter.Id) && RegistrySettings.GetValue("MonitorAdapter" + adapter.Id, false, true))
                SetAdapterMonitoring(adapter.Id, true);
        }
    }

    /// <summary>
    /// Gives the application at the path the default priority, on one adapter or on all.
    /// </summary>
    public static void AddAppRule(int? adapterId, string path)
    {
        var adapter = adapterId.HasValue ? NetworkAdapter.GetAdapterById(adapterId.Value) : null;
        AdapterPriorityHelper.SetPriority(new AppPriority { ProcessName = path, Priority = CoreSettings.DefaultPriority }, adapter);
    }

    /// <summary>
    /// An adapter's priorities changed: they are reported to the sync relay.
    /// </summary>
    private static void OnPriorityChanged(object sender, AdapterEventArgs e)
    {
        var balancer = FindMonitor(e.AdapterId);
        if (balancer == null || !CoreSettings.SyncSettings.Info.ReportPriorities)
            return;
        PacketTracker.Send(new Events.PriorityChangedEvent
        {
            AdapterId = e.AdapterId,
            DefaultPriority = CoreSettings.Settings.DefaultPriority,
            Priorities = balancer.AppPriorities.Select(p => p.Priority.ToAppPriorityInfo(e.AdapterId, p.ProcessName)).ToArray()
        });
    }
}
