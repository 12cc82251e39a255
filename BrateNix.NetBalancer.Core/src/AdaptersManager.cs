using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Utils;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Filters;
using BrateNix.NetBalancer.Core.Processes;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Rules;
using BrateNix.NetBalancer.DeskBand.Ipc;

using TrafficFilter = BrateNix.NetBalancer.Core.Filters.TrafficFilter;
using TimeUnit = BrateNix.NetBalancer.Core.Utils.TrafficHistory.TimeUnit;
using HistoryData = BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficData<string>;
using HistoryItem = BrateNix.NetBalancer.Core.Utils.TrafficHistory.TrafficItem<string>;

/// <summary>
/// Provides logic for managing all adapters
/// </summary>
public static partial class AdaptersManager
{
    #region [  Private members  ]

    /// <summary>
    /// Lock object
    /// </summary>
    static readonly object _lockObject = new object();
    // one change of an adapter's monitoring at a time: the update thread's RefreshAdapters and a client's
    // SetAdapterMonitoring could each start a balancer for the same adapter, and the one left out of
    // _managedAdapters was never stopped (its threads kept the stopped service's process alive)
    static readonly object _monitoringLock = new object();

    static IntPtr _ndisHandle;

    static DateTime _lastTrafficBlockedTime = DateTime.MaxValue;

    /// <summary>
    /// Whether balancing is currently running
    /// </summary>
    static bool _wasInitialized;

    /// <summary>
    /// Whether all network traffic is blocked
    /// </summary>
    static bool _optionGlobalTrafficBlock;

    /// <summary>
    /// Adapters, which are managing by balancer
    /// </summary>
    static AdapterBalancer[] _managedAdapters = new AdapterBalancer[0];

    /// <summary>
    /// Traffic rules engine
    /// </summary>
    static RuleEngine _ruleEngine = new RuleEngine();

    /// <summary>
    /// Priorities engine
    /// </summary>
    static PriorityEngine _priorityEngine = new PriorityEngine();

    /// <summary>
    /// Background thread, that periodically updates traffic rules
    /// </summary>
    static Thread _updateThread;

    static string _networkState;

    /// <summary>
    /// Determines, whether the background thread, that periodically updates traffic rules should be running
    /// </summary>
    static readonly ManualResetEvent _stopUpdatingRequestedEvent = new ManualResetEvent(false);

    /// <summary>
    /// Periodic jobs
    /// </summary>
    static readonly TaskScheduler _scheduler = new TaskScheduler();

    static DateTime _lastTrafficFilterFileLoadTime = DateTime.MinValue;

    /// <summary>
    /// Non-zero while a restart is in progress
    /// </summary>
    static int _restartRequested;

    private static async void RunAggregationAsync()
    {
        try
        {
            var cutoffTime = SettingsReader.GetSetting<DateTime>("last_traffic_aggregation", DateTime.Now.AddDays(-10));

            // The daily aggregation runs resolution 2 first and then resolution 1. The timestamp
            // is saved first, so a failed run is not retried for a day.
            if (cutoffTime < DateTime.Now.AddDays(-1))
            {
                await SettingsReader.SetSetting<DateTime>("last_traffic_aggregation", DateTime.Now);
                await Database.AggregateOldTraffic(CoreSettings.Settings.DbAggregationResolution2, CoreSettings.Settings.DbAggregationAge2);
                await Database.AggregateOldTraffic(CoreSettings.Settings.DbAggregationResolution1, CoreSettings.Settings.DbAggregationAge1);
            }

            // Pruning runs at most every two days. A missing timestamp defaults to ten days ago,
            // so on the first run both jobs start at once.
            cutoffTime = SettingsReader.GetSetting<DateTime>("last_data_pruning", DateTime.Now.AddDays(-10));
            if (cutoffTime < DateTime.Now.AddDays(-2))
            {
                await SettingsReader.SetSetting<DateTime>("last_data_pruning", DateTime.Now);

                await Database.PruneOldData(CoreSettings.Settings.DbPruneAge);
            }
        }
        catch (Exception ex)
        {
            ex.Report();
        }
    }

    private static async void RunTelemetryAsync()
    {
        try
        {
            await ErrorReporter.SendTelemetry(CoreSettings.MachineId, AppConstants.Version, "https://stats.example/api/internal/telemetry");
        }
        catch (Exception ex)
        {
            ex.Report();
        }
    }

    #endregion

    public static event EventHandler<AdapterEventArgs> TrafficChanged;
    public static event EventHandler<SettingsEventArgs> SettingsChanged;
    public static event EventHandler<BrateNix.NetBalancer.Core.Monitors.ProcessEventArgs> ProcessChanged;
    public static event EventHandler<EventArgs> Tick;
    public static event EventHandler<SettingsEventArgs> FiltersChanged;


    public static void ScheduleJobs()
    {
        DateTime now = DateTime.Now;

        // The final argument looks like a repeat interval in minutes; null appears to mean the job
        // runs only once.
        _scheduler.Schedule(PacketTracker.SendUsageInfo, now.AddMilliseconds(60000d), 1);

        _scheduler.Schedule(() =>
             {
                 // The check and the timestamp keep PruneData to at most once a week even though
                 // the job fires every minute.
                 if (RegistrySettings.LastDxDiagSyncReport.Value < DateTime.Now.AddDays(-7))
                 {
                     RegistrySettings.LastDxDiagSyncReport.Value = DateTime.Now;
                     PacketTracker.PruneData();
                 }
             }, now.AddMinutes(5), 1);

        _scheduler.Schedule(PacketTracker.CleanupLogs, now.AddMinutes(5), null);

        _scheduler.Schedule(PacketTracker.SaveAllSettings, now.AddMilliseconds(60000d), null);

        _scheduler.Schedule(PacketTracker.InitNameResolution, now.AddMilliseconds(60000d), null);

        _scheduler.Schedule(BlockListManager.UpdateOutdatedLists, now, 1);

        _scheduler.Schedule(RunAggregationAsync, now, 60);

        _scheduler.Schedule(RunTelemetryAsync, now.AddHours(1), 120);

        // The adapter array is read when the job fires, so adapters added after scheduling are
        // renewed too.
        _scheduler.Schedule(() =>
            {
                foreach (var managedAdapter in _managedAdapters)
                {
                    managedAdapter.RenewSessionHandle();
                }
            }, now.AddMinutes(15), 15);
    }

    #region [  Deskband methods  ]

    /// <summary>
    /// Gets or sets the global traffic block option.
    /// </summary>
    /// <value>The global traffic block option.</value>
    public static bool IsTrafficBlocked
    {
        get => _optionGlobalTrafficBlock;
        set
        {
            _optionGlobalTrafficBlock = value;

            foreach (AdapterBalancer adapter in _managedAdapters)
                adapter.ForceBalance = value;

            // Only enabling the block stamps the time; the initial MaxValue means unblocking
            // restarts nothing until a block has been recorded.
            if (_optionGlobalTrafficBlock)
                _lastTrafficBlockedTime = DateTime.Now;

            // We want always turn off global traffic blocking.
            // There is some stalling with restoring network connection,
            // but to hell with that.
            if (!_optionGlobalTrafficBlock &&
                _lastTrafficBlockedTime < DateTime.Now.AddSeconds(-30))
            {
                // Runs on the thread pool because the two ipconfig calls can block for up to 15
                // seconds each.
                ThreadPool.QueueUserWorkItem(_ => RestartInternetConnection());
            }

            if (_optionGlobalTrafficBlock)
                ErrorReporter.SendTelemetry(TimeUtil.TelemetryType.ServiceEvent, "Blocked all network traffic", null);
        }
    }

    /// <summary>
    /// Releases and renews the IP address of the network connection.
    /// </summary>
    private static void RestartInternetConnection()
    {
        try
        {
            // Reset network connection

            // Drop IP address
            var psi = new ProcessStartInfo("ipconfig")
            {
                Arguments = "/release",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // Waits at most 15 seconds for each ipconfig run, so the renew can start while the
            // release is still running.
            Process.Start(psi).WaitForExit(15000);

            // Obtain new IP address
            psi.Arguments = "/renew";
            Process.Start(psi).WaitForExit(15000);
        }
        catch (Exception)
        {
            return;
        }

        return;
    }

    #endregion

    /// <summary>
    /// Runs the loop, that updates traffic filters periodically.
    /// This call blocks the calling thread and must be called from a fresh thread.
    /// </summary>
    private static void UpdateInternetTrafficeRules()
    {
        // Each pass waits up to one second, and the loop ends as soon as StopBalancing sets the
        // event.
        while (!_stopUpdatingRequestedEvent.WaitOne(1000, false))
        {
            try
            {
                // The time is stamped before the load is queued, so a slow load will not start
                // another one before the interval has passed.
                if (CoreSettings.Settings.UseFiltersFile && DateTime.Now > _lastTrafficFilterFileLoadTime.AddMinutes(CoreSettings.Settings.FiltersFileInterval))
                {
                    _lastTrafficFilterFileLoadTime = DateTime.Now;

                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        FilterManager.LoadFiltersFile(_ndisHandle, CoreSettings.Settings.FiltersFile, false);
                    });
                }

                if (FilterManager.ShouldUpdateFilters(_ndisHandle))
                    FilterManager.UpdateFilters(_ndisHandle);

                if (PacketTracker.ReportingEnabled)
                    TrafficReporter.Flush();

                // The order matters: adapters are refreshed before the widget data is built, and
                // FlushMonitors resets the monitors only after the widget and the scheduled jobs
                // have read them.
                RefreshAdapters();

                AdaptersManager.UpdateDeskBandInfo();

                _scheduler.RunPending();

                FlushMonitors();

                // load predefined priorities if they are outdated
                if (RegistrySettings.GetValue<bool>("PredefinedPrioritiesEnabled", false, true) &&
                    RegistrySettings.GetValue<bool>("LoadPredefinedPrioritiesAutomatically", true, true))
                {
                    // Predefined priorities are reloaded at most once every seven days, and only
                    // when both registry switches allow it.
                    if (RegistrySettings.GetValue<DateTime>("LastPredefinedPrioritiesLoaded", DateTime.MinValue, true) < DateTime.Now.AddDays(-7))
                    {
                        PriorityScheduler.LoadPredefinedPriorities(false);
                    }
                }
            }
            catch (Exception)
            {
                // Some streams may not be available, if the connection
                // was establised after logon. Simply skip those cases.
                continue;
            }
        }
    }

    /// <summary>
    /// Flush internal saved data
    /// </summary>
    private static void FlushMonitors()
    {
        try
        {
            foreach (AdapterBalancer adapter in _managedAdapters)
                adapter.ResetMonitors();

            // Flush rules engine too
            _ruleEngine.ResetTraffic();
        }
        catch(Exception ex)
        {
            ex.Report();
        }
    }

    private static string ShortProcessName(string path)
    {
        // Keeps the text after the last backslash; a path without one comes back whole, because
        // LastIndexOf returns -1 and Substring(0) is used.
        return path.Substring(path.LastIndexOf("\\", StringComparison.Ordinal) + 1);
    }

    #region [  Deskband updating  ]
    private static void RunDeskCommand(IEnumerable<DeskCommand> commands)
    {
        foreach (DeskCommand comm in commands)
        {
            if (comm == DeskCommand.ToggleBlockAllTraffic)
                IsTrafficBlocked = !_optionGlobalTrafficBlock;
        }
    }

    private static bool NeedExtendedCheck(string shortPath)
    {
        return !Path.HasExtension(shortPath);
    }

    private static IEnumerable<long> GetProcessIds(ICollection<string> names)
    {
        List<long> pids = new List<long>();
        if (names.Count > 0)
        {
            foreach (string appName in names)
            {
                // A name with no extension gets pid 0 and is not looked up among the processes.
                if (NeedExtendedCheck(appName))
                {
                    pids.Add(0);
                }
                else
                {
                    // Scan each process
                    foreach (ProcessInfo process in ProcessDefaults.GetProcesses())
                    {
                        // Only the first process whose name matches is used; no pid is added when
                        // none matches, which can make the result shorter than the input.
                        if (string.Equals(appName, process.name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            pids.Add(process.pid);
                            break;
                        }
                    }
                }
            }
        }
        return pids;
    }

    // the kinds of reply a sync can get, by which the desk band is told how each went
    private static readonly Type[] ReplyTypes = typeof(Events.Reply).Assembly.GetTypes().Where(t => typeof(Events.Reply).IsAssignableFrom(t)).ToArray();

    private static void UpdateDeskBandInfo()
    {
        try
        {
            // WasRead is cleared below once this side has written; fresh data is published only
            // after the widget has set it again.
            if (!InfoHolder.Instance.WasRead)
            {
                // Desk band app didn't read updated data. So, it possibly crashed. We don't care.
                return;
            }

            // Update setting; copy shared struct
            DeskCommand[] comms = InfoHolder.Instance.Commands.ToArray();
            InfoHolder.Instance.Commands.Clear();
            RunDeskCommand(comms);

            // This value changed only when user updates settings. We don't track when change occured,
            // so just copy always.
            InfoHolder.Instance.PasswordHash = RegistrySettings.GetClassesValue<int>("45657", 0, true);
            HashGate.ExpectedHash = InfoHolder.Instance.PasswordHash;

            // Cleared before the remaining fields are written, so until the widget sets WasRead
            // again the next pass returns early.
            InfoHolder.Instance.WasRead = false;

            // Sync
            InfoHolder.Instance.IsSync = CoreSettings.SyncSettings.Info.Enabled;

            // Do not have good place for the constant, so just pass it here.
            InfoHolder.Instance.WindowsServerName = "NetBalancerService";

            // Processes
            InfoHolder.Instance.ProcessesCount = ProcessDefaults.GetProcessesCount();
            InfoHolder.Instance.OnlineProcessesCount = ConnectionManager.GetOnlineProcessesCount();
            InfoHolder.Instance.Connections = ConnectionManager.GetConnectionCount();

            // Traffic meter
            ulong upLast = 0, downLast = 0;
            // Passing null sums every monitored adapter. For example, two processes with 100 and
            // 50 outgoing bytes give TrafficUp = 150.
            foreach (TrafficData<long> traf in GetTrafficData(null))
            {
                upLast += traf.Outgoing;
                downLast += traf.Incoming;
            }
            InfoHolder.Instance.TrafficUp = upLast;
            InfoHolder.Instance.TrafficDown = downLast;

            // Traffic graph
            var minutes = GetTrafficHistory(null, TimeUnit.Second, 311);
            if (minutes == null)
            {
                minutes = new HistoryData[0];
            }
            // Both arrays hold 311 slots to match the history length requested above; slots stay
            // zero when no history is available.
            var speedUp = new ulong[311];
            var speedDown = new ulong[311];
            // Index i is read from minutes whenever minutes is non-empty, so this assumes any
            // non-empty history holds at least 311 entries.
            for (int i = 0; i < 311; ++i)
            {
                speedUp[i] = speedDown[i] = 0;
                if (minutes.Length > 0)
                {
                    HistoryData item = minutes[i];
                    if (item != null && item.Items != null && item.Items.Length > 0)
                    {
                        foreach (HistoryItem subItem in item.Items)
                        {
                            // The per-item In total goes into speedUp and Out into speedDown here;
                            // the assignments below swap them back, so TrafficUpHistory ends up
                            // holding Out and TrafficDownHistory holds In.
                            speedUp[i] += subItem.In;
                            speedDown[i] += subItem.Out;
                        }
                    }
                }
            }
            // Intentionally crossed with the loop above: speedDown carries outgoing bytes and
            // speedUp incoming bytes.
            InfoHolder.Instance.TrafficUpHistory = speedDown;
            InfoHolder.Instance.TrafficDownHistory = speedUp;

            // Syncs history; only lastest syncs
            SyncItem[] lastSyncs = PacketTracker.GetLastSyncs(10);
            InfoHolder.Instance.LastSyncs = lastSyncs.Select(p => p.Time).ToArray();
            // the band's codes: 0 an OK reply (of any kind), 1 another reply, 2 no reply
            InfoHolder.Instance.LastSyncResults = lastSyncs.Select(p => ReplyTypes.FirstOrDefault(t => t.Name == p.Reply.Split(':')[0]))
                .Select(reply => reply == null ? 2 : typeof(Events.OkReply).IsAssignableFrom(reply) ? 0 : 1).ToArray();

            // Top apps
            HistoryData adapterProc = minutes.FirstOrDefault();
            HistoryItem[] procs;
            if (adapterProc == null)
            {
                procs = null;
            }
            else
            {
                // Ranks by combined In + Out and keeps at most three; fewer are kept when the slot
                // has fewer items.
                procs = adapterProc.Items.OrderByDescending((p) => p.In + p.Out).Take(3).ToArray();
            }

            if (procs == null)
            {
                procs = new HistoryItem[0];
            }

            // The widget arrays below are filled from the same procs sequence, so index k refers
            // to the same application in every one of them.
            InfoHolder.Instance.TopAppsNames = procs.Select(p => ShortProcessName(p.ID)).ToArray();
            InfoHolder.Instance.TopAppsIcons = procs.Select(p => FileIconCache.GetIconBytes(p.ID)).ToArray();
            // One pid is added per name, and names without an extension get 0, so this array keeps
            // the same length and order as TopAppsNames except when a name with an extension
            // matches no running process.
            InfoHolder.Instance.TopAppsPids = GetProcessIds(InfoHolder.Instance.TopAppsNames).ToArray();
            InfoHolder.Instance.TopAppsUpTraffic = procs.Select(p => p.Out).ToArray();
            InfoHolder.Instance.TopAppsDownTraffic = procs.Select(p => p.In).ToArray();

            // Total traffic
            InfoHolder.Instance.TotalUp = TrafficTotals.TotalUploaded;
            InfoHolder.Instance.TotalDown = TrafficTotals.TotalDownloaded;

            InfoHolder.Instance.IsTrafficBlocked = IsTrafficBlocked;
        }
        catch (Exception ex)
        {
            ex.Report();
        }
    }
    #endregion

    /// <summary>
    /// Gets or sets the traffic rules.
    /// </summary>
    /// <value>The traffic rules. Null if rules weren't initialized.</value>
    public static TrafficRule[] TrafficRules
    {
        get => _ruleEngine != null ? _ruleEngine.Rules : null;

        set => _ruleEngine.Rules = value;
    }

    /// <summary>
    /// Stops balancing and releases the driver.
    /// </summary>
    /// <param name="rebootOnExit">
    /// Whether to reboot the PC after stopping balancing.
    /// </param>
    public static void StopBalancing(bool rebootOnExit)
    {
        lock (_lockObject)
        {
            // Protected by the lock so that concurrent stop requests tear down only once.
            if (!_wasInitialized)
            {
                // Nothing to stop
                return;
            }
            _wasInitialized = false;

            _priorityEngine.Stop();

            // Stop update thread because it may use the dll
            _stopUpdatingRequestedEvent.Set();

            _updateThread.Join(5000);

            // Close monitors up
            foreach (AdapterBalancer adapter in _managedAdapters)
            {
                adapter.Stop();
            }

            ConnectionManager.Destroy();

            _managedAdapters = new AdapterBalancer[0];

            _ruleEngine.SaveRules(AppConstants.RulesFilePath);

            HostNameResolver.StopWorker();

            // Filters are synced and then cleared in the driver before its handle is closed below.
            FilterManager.SyncFilters(null);

            FilterManager.SetTrafficFilters(new TrafficFilter[0], _ndisHandle);

            BlockListManager.Close();

            if (rebootOnExit)
                PacketTracker.Reboot();

            try
            {
                // Closing the handle comes last because every step above still uses it.
                NativeAdapterApi.CloseFilterDriver(_ndisHandle);
            }
            catch (Exception ex)
            {
                ex.Report();
            }
        }
    }

    /// <summary>
    /// Sets the monitoring of specified adapter.
    /// </summary>
    /// <param name="adapterId">The identifier.</param>
    /// <param name="enabled">Whether the adapter should be managed</param>
    public static void SetAdapterMonitoring(int adapterId, bool enabled)
    {
        lock (_monitoringLock)
        {
            //we save settings anyway
            RegistrySettings.SetValue<bool>("MonitorAdapter" + adapterId, enabled);

            AdapterBalancer monitor = FindMonitor(adapterId);

            if (monitor != null && !enabled)
            {
                monitor.Stop();
                // The array is replaced, not edited in place, so readers looping over the old array
                // are not affected.
                _managedAdapters = _managedAdapters.Where(p => p != monitor).ToArray();
            }
            else if (monitor == null && enabled)
            {
                var sysAdapter = NetworkAdapter.GetAdapterById(adapterId);

                monitor = new AdapterBalancer(sysAdapter, _ruleEngine);
                monitor.PriorityChanged += OnPriorityChanged;

                // A new adapter starts in the current global block state.
                monitor.StartBalancing(_ndisHandle, IsTrafficBlocked);
                _managedAdapters = _managedAdapters.Concat(new[] { monitor }).ToArray();
            }
        }
    }

    /// <summary>
    /// Determines whether specified adapter is managed.
    /// </summary>
    /// <param name="id">The pysical unique id of the adapter.</param>
    /// <returns>Whether the adapter is managed.</returns>
    public static bool IsAdapterMonitored(int id)
    {
        foreach (AdapterBalancer adapter in _managedAdapters)
            if (adapter.AdapterId == id)
                return true;
        return false;
    }

    /// <summary>
    /// Gets the adapter by the unique identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>Null if there's no adapter with such id.</returns>
    public static AdapterBalancer FindMonitor(int id)
    {
        return _managedAdapters.FirstOrDefault(p => p.AdapterId == id);
    }

    /// <summary>
    /// Gets managed adapters 
    /// </summary>
    /// <returns></returns>
    public static IEnumerable<AdapterBalancer> GetMonitorsFor(NetworkAdapter adapter)
    {
        if (adapter != null)
            return new[] { FindMonitor(adapter.Id) }.Where(p => p != null);

        return _managedAdapters;
    }


    /// <summary>
    /// Gets the traffic information per each process.
    /// </summary>
    /// <param name="adapter">Pass null for all adapters.</param>
    /// <returns>An array of traffic for each process.</returns>
    public static TrafficData<long>[] GetTrafficData(NetworkAdapter adapter)
    {
        var res = new List<TrafficData<long>>();

        if (adapter == null)
        {
            foreach (NetworkAdapter networkAdapter in NetworkAdapter.AllAdapters)
            {
                AdapterBalancer data = FindMonitor(networkAdapter.Id);
                if (data != null)
                {
                    TrafficData<long>[] pidData = data.ByteMonitor.GetTraffic();
                    res.AddRange(pidData);
                }
            }

            // Sum for each process
            res = res
                .GroupBy(p => p.Id)
                .Select(p => new TrafficData<long>
                {
                    Id = p.First().Id,
                    Incoming = p.Aggregate(0UL, (a, b) => a + b.Incoming),
                    Outgoing = p.Aggregate(0UL, (a, b) => a + b.Outgoing)
                }).ToList();
        }
        else
        {
            AdapterBalancer data = FindMonitor(adapter.Id);

            if (data != null)
            {
                res.AddRange(data.ByteMonitor.GetTraffic());
            }
        }

        return res.ToArray();
    }

    /// <summary>
    /// Gets the packets information per each process.
    /// </summary>
    /// <param name="adapter">Pass null for all adapters.</param>
    /// <returns>An array of packets for each process.</returns>
    public static PacketData<long>[] GetPacketData(NetworkAdapter adapter)
    {
        var res = new List<PacketData<long>>();

        if (adapter == null)
        {
            foreach (NetworkAdapter networkAdapter in NetworkAdapter.AllAdapters)
            {
                AdapterBalancer data = FindMonitor(networkAdapter.Id);
                if (data != null)
                {
                    PacketData<long>[] pidData = data.ByteMonitor.GetPackets();
                    res.AddRange(pidData);
                }
            }

            // Sum for each process
            res = res
                .GroupBy(p => p.Id)
                .Select(p => new PacketData<long>
                {
                    Id = p.First().Id,
                    In = p.Aggregate(0UL, (a, b) => a + b.In),
                    Out = p.Aggregate(0UL, (a, b) => a + b.Out)
                })
                .ToList();
        }
        else
        {
            AdapterBalancer data = FindMonitor(adapter.Id);

            if (data != null)
            {
                res.AddRange(data.ByteMonitor.GetPackets());
            }
        }

        return res.ToArray();
    }

    /// <summary>
    /// Gets the traffic information per each connection.
    /// </summary>
    /// <param name="adapter">Pass null for all adapters.</param>
    /// <returns>An array of traffic for each connection.</returns>
    public static TrafficData<Guid>[] GetConnectionTraffic(NetworkAdapter adapter)
    {
        var res = new List<TrafficData<Guid>>();

        if (adapter == null)
        {
            foreach (NetworkAdapter networkAdapter in NetworkAdapter.AllAdapters)
            {
                AdapterBalancer data = FindMonitor(networkAdapter.Id);
                if (data != null)
                {
                    TrafficData<Guid>[] pidData = data.ConnectionMonitor.GetTraffic();
                    res.AddRange(pidData);
                }
            }
        }
        else
        {
            AdapterBalancer data = FindMonitor(adapter.Id);

            if (data != null)
            {
                res.AddRange(data.ConnectionMonitor.GetTraffic());
            }
        }

        return res.ToArray();
    }

    /// <summary>
    /// Gets the total traffic information per each connection.
    /// </summary>
    /// <param name="adapter">Pass null for all adapters.</param>
    /// <returns>An array of traffic totals for each connection.</returns>
    public static TrafficData<Guid>[] GetConnectionTrafficTotals(NetworkAdapter adapter)
    {
        var res = new List<TrafficData<Guid>>();

        if (adapter == null)
        {
            foreach (NetworkAdapter networkAdapter in NetworkAdapter.AllAdapters)
            {
                AdapterBalancer data = FindMonitor(networkAdapter.Id);
                if (data != null)
                {
                    TrafficData<Guid>[] pidData = data.ConnectionMonitor.GetTotals();
                    res.AddRange(pidData);
                }
            }
        }
        else
        {
            AdapterBalancer data = FindMonitor(adapter.Id);

            if (data != null)
            {
                res.AddRange(data.ConnectionMonitor.GetTotals());
            }
        }

        return res.ToArray();
    }

    /// <summary>
    /// Gets the traffic of all connections.
    /// </summary>
    /// <returns></returns>
    public static TrafficData<Guid>[] GetAllConnectionTraffic()
    {
        return _ruleEngine.GetTrafficData();
    }

    /// <summary>
    /// Gets the traffic of a single connection by its guid.
    /// </summary>
    /// <returns></returns>
    public static TrafficData<Guid> FindConnectionTraffic(Guid guid)
    {
        return _ruleEngine.GetTrafficData().FirstOrDefault(p => p.Id == guid);
    }

    /// <summary>
    /// Gets the packets of a single connection by its guid.
    /// </summary>
    /// <returns></returns>
    public static PacketData<Guid> FindConnectionPackets(Guid guid)
    {
        return _ruleEngine.GetPacketData().FirstOrDefault(p => p.Id == guid);
    }

    /// <summary>
    /// Gets the traffic totals of all connections.
    /// </summary>
    /// <returns></returns>
    public static TrafficData<Guid>[] GetAllConnectionTotals()
    {
        return _ruleEngine.GetTrafficSnapshot();
    }


    public static IEnumerable<Condition> GetConditions()
    {
        return _ruleEngine.EnumerateConditions();
    }


    /// <summary>
    /// Gets the traffic totals per each process.
    /// </summary>
    /// <param name="adapter">The adapter, null to get for each adapter.</param>
    /// <returns></returns>
    public static TrafficData<long>[] GetTrafficTotals(NetworkAdapter adapter)
    {
        Dictionary<long, TrafficData<long>> result = new Dictionary<long, TrafficData<long>>();
        if (null == adapter)
        {
            foreach (NetworkAdapter networkAdapter in NetworkAdapter.AllAdapters)
            {
                AddTrafficTotals(networkAdapter, result);
            }
        }
        else
        {
            AddTrafficTotals(adapter, result);
        }
        return result.Values.ToArray();
    }

    private static void AddTrafficTotals(NetworkAdapter networkAdapter, IDictionary<long, TrafficData<long>> result)
    {
        AdapterBalancer managedAdapter = FindMonitor(networkAdapter.Id);
        if (null == managedAdapter) return;
        foreach (var traffic in managedAdapter.ByteMonitor.GetTotals())
        {
            // Entries are keyed by process id and summed across adapters.
            TrafficData<long> temp;
            if (!result.TryGetValue(traffic.Id, out temp))
            {
                temp = new TrafficData<long>
                {
                    Id = traffic.Id
                };
            }
            temp.Incoming += traffic.Incoming;
            temp.Outgoing += traffic.Outgoing;
            result[temp.Id] = temp;
        }
    }

    /// <summary>
    /// Get global TrafficHistory.
    /// </summary>
    /// <param name="adapter">The adapter, null to get for each adapter.</param>
    /// <param name="tu">The TimeUnit resolution.</param>
    /// <param name="size">Count.</param>
    /// <returns></returns>
    public static HistoryData[] GetTrafficHistory(NetworkAdapter adapter, TimeUnit tu, int size)
    {
        if (adapter != null)
        {
            AdapterBalancer managedAdapter = FindMonitor(adapter.Id);
            if (managedAdapter != null)
                return managedAdapter.GetTrafficData(tu, size);
            return new HistoryData[0];
        }
        else
        {
            // With several adapters, the first adapter's array is reused and merged slot by slot,
            // so the arrays are expected to have the same length.
            if (_managedAdapters.Length == 0)
                return new HistoryData[0];

            if (_managedAdapters.Length == 1)
                return _managedAdapters[0].GetTrafficData(tu, size);

            var res = _managedAdapters[0].GetTrafficData(tu, size);

            foreach (var networkAdapter in _managedAdapters.Skip(1).Select(p => p.GetTrafficData(tu, size)))
            {
                for (int ind = 0; ind < networkAdapter.Length; ind++)
                    if (networkAdapter[ind] != null)
                        res[ind] = TrafficMerger<string>.Merge(res[ind], networkAdapter[ind], networkAdapter[ind].Date);
            }

            return res;
        }
    }

    /// <summary>
    /// Erase the traffic history
    /// </summary>
    /// <param name="adapter"></param>
    public static void ResetTraffic(NetworkAdapter adapter)
    {
        if (null != adapter)
            FindMonitor(adapter.Id)?.ResetTraffic();
        else
            foreach (var managed in _managedAdapters)
                managed.ResetTraffic();

        // Connection counters are reset for all adapters, even when only one adapter was passed.
        _ruleEngine.ResetCounters(null);
    }

    /// <summary>
    /// Save settings
    /// </summary>
    public static void SaveSettings()
    {
        foreach (AdapterBalancer data in _managedAdapters)
        {
            try
            {
                data.SavePriorities(null);
            }
            catch (Exception ex)
            {
                ex.Report();
            }
            // Saving priorities may fail for an adapter; its traffic is still saved.
            data.SaveTraffic();
        }
        _ruleEngine.SaveRules(AppConstants.RulesFilePath);
        FilterManager.SyncFilters(null);
    }

    public static void RequestRestart()
    {
        // Only one restart can run at a time; requests made while one is running are dropped.
        if (Interlocked.CompareExchange(ref _restartRequested, 1, 0) != 0)
            return;

        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                StopBalancing(false);
                Thread.Sleep(1000);
                InitBalancing();
            }
            catch (Exception ex)
            {
                ex.Report();
                // The restart is tried once more after a failure. The flag is cleared afterwards
                // whatever the outcome.
                try
                {
                    Thread.Sleep(10);
                    StopBalancing(false);
                    Thread.Sleep(1000);
                    InitBalancing();
                }
                catch (Exception ex2)
                {
                    ex2.Report();
                }
            }

            _restartRequested = 0;
        });
    }

    #region Network priorities

    /// <summary>
    /// Sets network priorities auto configuration settings for specified network adapter.
    /// </summary>
    public static void SetPrioritiesFileSettings(int adapterId, NetworkPrioritiesFileSettings settings)
    {
        AdapterBalancer adapter = FindMonitor(adapterId);
        if (adapter != null)
        {
            adapter.PrioritiesFileSettings = settings;
        }
    }


    /// <summary>
    /// Gets network priorities auto configuration settings for specified network adapter.
    /// </summary>
    public static NetworkPrioritiesFileSettings GetPrioritiesFileSettings(int adapterId)
    {
        AdapterBalancer adapter = FindMonitor(adapterId);
        if (adapter != null)
        {
            return adapter.PrioritiesFileSettings;
        }

        return null;
    }


    /// <summary>
    /// Gets ot sets application priorities
    /// </summary>
    public static AppPriority[] AppPriorities
    {
        // Priorities are merged across adapters, with duplicates removed by
        // AppPriority.EqualityComparer.
        get => _managedAdapters.SelectMany(p => p.AppPriorities).Distinct(new AppPriority.EqualityComparer()).ToArray();

        set
        {
            foreach (var adapter in _managedAdapters)
            {
                adapter.AppPriorities = value;
            }
        }
    }


    /// <summary>
    /// Reload network priorities
    /// </summary>
    /// <param name="adapter"></param>
    /// <param name="fileName"></param>
    public static void ApplyPriorityPreset(int? adapter, string fileName)
    {
        if (adapter.HasValue)
        {
            var nAdapter = FindMonitor(adapter.Value);
            if (nAdapter != null)
            {
                nAdapter.LoadPriorities(fileName, true);
            }
        }
        else
        {
            foreach (var networkAdapter in _managedAdapters)
            {
                networkAdapter.LoadPriorities(fileName, true);
            }
        }
    }

    /// <summary>
    /// Reload global rule file
    /// </summary>
    /// <param name="fileName"></param>
    public static void AddRule(string fileName)
    {
        _ruleEngine.LoadRules(fileName, true);
    }


    /// <summary>
    /// Save global rule file
    /// </summary>
    /// <param name="fileName"></param>
    public static void SetRuleSet(string fileName)
    {
        _ruleEngine.SaveRules(fileName);
    }

    #endregion

    #region [  Internet filters  ]

    /// <summary>
    /// Loads the traffic filters from the specified file.
    /// </summary>
    /// <param name="fileName"></param>
    public static void SetFiltersFile(string fileName)
    {
        FilterManager.LoadFiltersFile(_ndisHandle, fileName, true);
    }

    public static void LoadFilters(string fileName)
    {
        FilterManager.SyncFilters(fileName);
    }

    public static void SetAdapterProcesses(NetworkAdapter adapter, long[] ids)
    {
        foreach (var monitor in GetMonitorsFor(adapter))
        {
            monitor.SetByteMonitorIds(ids);
        }
    }

    public static void ResetAdapterState(NetworkAdapter adapter)
    {
        foreach (var monitor in GetMonitorsFor(adapter))
        {
            monitor.ResetByteMonitor();
        }
    }

    /// <summary>
    /// Gets the traffic filters list.
    /// </summary>
    /// <returns></returns>
    public static TrafficFilter[] GetTrafficFilters()
    {
        return FilterManager.GetTrafficFilters(_ndisHandle);
    }

    /// <summary>
    /// Sets the new traffic filters. 
    /// <para>Note that each filter in that filter has a unique id.
    /// So, if you want to set filter's wait action, send exactly the same filter, but with requested wait action.</para>
    /// </summary>
    /// <param name="filters">The traffic filters.</param>
    public static void SetTrafficFilters(TrafficFilter[] filters)
    {
        FilterManager.SetTrafficFilters(filters, _ndisHandle);
    }

    /// <summary>
    /// Activates or deactivates the traffic filters.
    /// </summary>
    /// <param name="value">if set to <c>true</c> filters will be activated.</param>
    public static void SetFilteringEnabled(bool value)
    {
        FilterManager.SetTrafficFiltersActive(value);
        FilterManager.UpdateFilters(_ndisHandle);
    }

    /// <summary>
    /// Gets the traffic filters statistics.
    /// </summary>
    public static FilterStats[] GetFilterStats()
    {
        return FilterManager.GetFilterStats(_ndisHandle);
    }

    #endregion

    /// <summary>
    /// Resets rules, filters, priorities and settings to their defaults.
    /// </summary>
    public static void ResetToDefaults()
    {
        // Rules and filters are cleared before the settings are reset, and afterwards every
        // adapter is monitored again.
        TrafficRules = new TrafficRule[0];
        SetFilteringEnabled(false);
        AdapterPriorityHelper.ClearPriority(null);
        PriorityScheduler.Reset();
        CoreSettings.ResetSettings();

        foreach (NetworkAdapter adapter in NetworkAdapter.AllAdapters)
        {
            SetAdapterMonitoring(adapter.Id, true);
        }

        BlockListManager.Clear();
    }

    public static void DisableRules(Guid[] ids)
    {
        _ruleEngine.ResetCounters(ids);
    }
}
