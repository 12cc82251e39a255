using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Connections;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Utils;
using Events;

/// <summary>
/// The cloud sync engine: while sync is on, the waiting events go as an EventsReport (JSON over HTTP)
/// to the relay that SyncSettings names, every PollInterval seconds; the reply is kept in the history,
/// and the commands it carries run where the Accept* settings allow.
/// </summary>
public static class PacketTracker
{
    private static readonly ConcurrentQueue<Event> Events = new ConcurrentQueue<Event>();
    private static readonly List<SyncItem> History = new List<SyncItem>();
    private static long trackedPackets, droppedPackets;

    public static bool IsEnabled { get; private set; }

    public static bool ReportingEnabled
    {
        get { return IsEnabled && CoreSettings.SyncSettings.Info.Enabled; }
    }

    public static DateTime LastEventTime { get; private set; }

    private static readonly AutoResetEvent ReportRequested = new AutoResetEvent(false);
    private static Thread reporter;
    private static DateTime lastReport;

    public static void Enable(bool reportNow)
    {
        IsEnabled = true;
        lock (History)
        {
            if (reporter == null)
            {
                reporter = new Thread(ReportLoop) { IsBackground = true, Name = "Sync" };
                reporter.Start();
            }
        }
        if (reportNow)
            ReportRequested.Set();
    }

    private static void ReportLoop()
    {
        while (true)
        {
            ReportRequested.WaitOne(TimeSpan.FromSeconds(Math.Max(1, ConfigStore.PollInterval)));
            var paused = CoreSettings.SyncSettings.PausedUntil;
            if (!ReportingEnabled || (paused.HasValue && paused > DateTime.UtcNow))
                continue;
            try
            {
                Report();
            }
            catch (Exception ex)
            {
                ErrorReporter2.Report(ex);
            }
        }
    }

    /// <summary>
    /// Sends the waiting events with a ping to the current relay. A relay that can't be reached gets
    /// the events again next time, from the next server.
    /// </summary>
    public static void Report()
    {
        lastReport = DateTime.UtcNow;
        var sync = CoreSettings.SyncSettings;
        try
        {
            Collect(sync.Info);
        }
        catch (Exception ex)
        {
            ErrorReporter2.Report(ex);
        }
        var events = new List<Event>();
        Event e;
        while (events.Count < sync.Info.MaxEvents && Events.TryDequeue(out e))
            events.Add(e);
        var report = new EventsReport
        {
            Username = sync.Info.Username,
            PasswordHash = sync.Info.PasswordHash,
            PasswordHash2 = sync.Info.PasswordHash2,
            MachineId = CoreSettings.MachineId,
            MachineName = Environment.MachineName,
            AppVersion = AppConstants.ApplicationVersionInt,
            Events = events.Concat(new[] { new PingEvent { QueuedEventCount = Events.Count, Time = DateTime.UtcNow, MachineId = CoreSettings.MachineId } }).ToArray(),
            UtcTime = DateTime.UtcNow
        };
        var body = report.ToJson();
        var item = new SyncItem { Time = DateTime.Now, EventsCount = report.Events.Length, ReportSize = body.Length, IsSync = true };
        Reply reply;
        try
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                reply = client.UploadString("http://" + SyncSettings.CurrentServerAddres + ":" + SyncSettings.CurrentServerPort + "/", body).FromJson<Reply>();
            }
        }
        catch (Exception ex)
        {
            events.ForEach(Events.Enqueue);
            SyncSettings.SwitchServer();
            item.Reply = ex.Message;
            AddHistory(item);
            return;
        }
        item.Reply = reply.GetType().Name + (reply.Message == null ? "" : ": " + reply.Message);
        AddHistory(item);

        if (reply is OkReply)
            ConfigStore.LastSyncTime = DateTime.UtcNow;
        if (reply is MaxElementsChanged)
            sync.Info.MaxEvents = ((MaxElementsChanged)reply).MaxEventsAllowed;
        if (reply is TooManyElementsReply)
            sync.Info.MaxEvents = ((TooManyElementsReply)reply).MaxEventsAllowed;
        if (reply is TooFrequentlyReportingReply)
            ConfigStore.PollInterval = Math.Max(ConfigStore.PollInterval, ((TooFrequentlyReportingReply)reply).IntervalNotLessThat);
        if (reply is TooManyElementsReply || reply is TooFrequentlyReportingReply)
            events.ForEach(Events.Enqueue);

        foreach (var command in reply.Commands)
        {
            string result;
            try
            {
                result = Execute(command, sync);
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            Send(new AdminCommandResultEvent { Command = command.GetType().Name, Message = result });
        }
    }

    private static bool systemInfoSent;
    // the events of one run of the service, until the relay asks for a new session
    private static Guid sessionId = Guid.NewGuid();
    private static string lastIps;
    private static string lastExternalIp;
    private static readonly HashSet<string> ReportedIcons = new HashSet<string>();
    private static DateTime lastEventLogEntry = DateTime.Now;
    private static Dictionary<Guid, NetworkConnection> lastConnections = new Dictionary<Guid, NetworkConnection>();
    private static System.Diagnostics.PerformanceCounter cpu;
    private static readonly HashSet<Guid> ReportedUrls = new HashSet<Guid>();

    /// <summary>
    /// Queues what the sync settings ask to report and that changed since the last report: the
    /// system once, the internal addresses, the kinds of data whose reporting started or stopped,
    /// the connections opened and closed, the CPU load.
    /// </summary>
    private static void Collect(SyncSettingsInfo info)
    {
        var connections = ConnectionManager.GetConnections();
        if (info.ReportSystemInfo && !systemInfoSent)
        {
            Send(new SystemInfoEvent
            {
                OsName = Environment.OSVersion.Platform.ToString(),
                OsVersion = Environment.OSVersion.VersionString,
                OsBits = Environment.Is64BitOperatingSystem ? 64 : 32,
                CurrentFramework = Environment.Version.ToString()
            });
            systemInfoSent = true;
        }

        if (info.ReportInternalIp)
        {
            var addresses = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address).ToArray();
            var ips = new InternalIpChangedEvent
            {
                IpV4 = addresses.Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(a => a.ToString()).ToArray(),
                IpV6 = addresses.Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6).Select(a => a.ToString()).ToArray()
            };
            var key = string.Join(",", ips.IpV4.Concat(ips.IpV6));
            if (key != lastIps)
                Send(ips);
            lastIps = key;
        }

        // the address this machine is seen under outside, from the lookup server of the setting ExternalIpServer
        var lookup = RegistrySettings.GetValue<string>("ExternalIpServer", null, false);
        if (info.ReportExternalIp && lookup != null)
            Guarded(() =>
            {
                string ip;
                using (var client = new WebClient())
                    ip = client.DownloadString(lookup).Trim();
                if (ip != lastExternalIp)
                    Send(new ExternalIpChangedEvent { IpV4 = ip });
                lastExternalIp = ip;
            });

        if (info.ReportIcons)
            foreach (var path in ProcessDefaults.GetRunningProcesses().Select(p => p.ExecutablePath).Where(p => !string.IsNullOrEmpty(p)).Distinct())
            {
                var icon = Icon(path);
                if (ReportedIcons.Add(icon.IconHash))
                    Send(icon);
            }

        if (info.ReportSysEventLog)
            Guarded(() =>
            {
                // the entries of the system's application log written since the last report
                var entries = new System.Diagnostics.EventLog("Application").Entries.Cast<System.Diagnostics.EventLogEntry>()
                    .Where(entry => entry.TimeWritten > lastEventLogEntry)
                    .Select(entry => new SysEventLogData { TimeWritten = entry.TimeWritten, Source = entry.Source, Message = entry.Message }).ToArray();
                if (entries.Length > 0)
                {
                    Send(new SysEventLogEvent { SysEventLog = entries });
                    lastEventLogEntry = entries.Max(entry => entry.TimeWritten);
                }
            });

        Announce("connections", info.ReportConnections, () => new MonitorStartConnectionEvent { Connections = connections.Select(ToInfo).ToArray() }, new MonitorStopConnectionEvent());
        Announce("processes", info.ReportProcesses, () => new MonitorStartProcessEvent
        {
            Processes = ProcessDefaults.GetRunningProcesses().Select(p => new Events.ProcessInfo { ProcessId = p.pid, Path = p.ExecutablePath, ExeName = System.IO.Path.GetFileName(p.ExecutablePath) }).ToArray()
        }, new MonitorStopProcessEvent());
        Announce("priorities", info.ReportPriorities, () => new MonitorStartPriorityEvent
        {
            DefaultPriority = CoreSettings.Settings.DefaultPriority,
            Priorities = AdaptersManager.AppPriorities.Select(p => p.Priority.ToAppPriorityInfo(null, p.ProcessName)).ToArray()
        }, new MonitorStopPriorityEvent());
        Announce("rules", info.ReportRules, () => new MonitorStartRulesEvent { Rules = (AdaptersManager.TrafficRules ?? new BrateNix.NetBalancer.Core.Rules.TrafficRule[0]).ToRuleInfos() }, new MonitorStopRulesEvent());
        Announce("filters", info.ReportFilters, () => new MonitorStartFiltersEvent { Filters = Reshape<FilterInfo[]>(AdaptersManager.GetTrafficFilters()) }, new MonitorStopFiltersEvent());
        Announce("urls", info.ReportUrls, () => new MonitorStartUrlsEvent(), new MonitorStopUrlsEvent());
        Announce("icons", info.ReportIcons, () => new MonitorStartIconsEvent(), new MonitorStopIconsEvent());
        Announce("loads", info.ReportCpuLoads, () => new MonitorStartCpuLoadsEvent(), new MonitorStopCpuLoadsEvent());

        if (info.ReportConnections)
        {
            var now = connections
                .Where(c => info.ReportLoopbackConnections || c.RemoteAddress == null || !IPAddress.IsLoopback(c.RemoteAddress))
                .GroupBy(c => c.Id).ToDictionary(g => g.Key, g => g.First());
            foreach (var c in now.Values.Where(c => !lastConnections.ContainsKey(c.Id)))
                Send(new ConnectionOpenedEvent { Connection = ToInfo(c) });
            foreach (var id in lastConnections.Keys.Where(id => !now.ContainsKey(id)))
                Send(new ConnectionClosedEvent { ConnectionId = id });
            lastConnections = now;
        }

        CollectTraffic(info, connections);

        if (info.ReportUrls)
            foreach (var c in connections)
            {
                string url;
                if (ConnectionManager.TryGetWebUrl(c.Id, out url) && ReportedUrls.Add(c.Id))
                    Send(new UrlEvent { Info = new UrlInfo
                    {
                        Time = DateTime.UtcNow, Url = url, Protocol = c.Protocol, Blocked = c.IsBlocked,
                        LocalIp = c.LocalAddress == null ? null : c.LocalAddress.ToString(), LocalPort = c.LocalPort,
                        RemoteIp = c.RemoteAddress == null ? null : c.RemoteAddress.ToString(), RemotePort = c.RemotePort,
                        Process = c.Process == null ? null : new UrlProcess { Pid = c.Process.pid, Path = c.Process.ExecutablePath }
                    } });
            }

        if (info.ReportCpuLoads)
            Guarded(() =>
            {
                if (cpu == null)
                    cpu = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total");
                Send(new CpuLoadEvent { Load = cpu.NextValue() });
            });
    }

    /// <summary>
    /// Collects one kind of data; where the platform or a server fails it, the others are still collected.
    /// </summary>
    private static void Guarded(Action collect)
    {
        try
        {
            collect();
        }
        catch (Exception ex)
        {
            ErrorReporter2.Report(ex);
        }
    }

    private static IconInfoEvent Icon(string path)
    {
        return new IconInfoEvent { IconHash = FileIconCache.GetIconHash(path), IconBytes = FileIconCache.GetIconBytes(path) };
    }

    private static Dictionary<string, ulong[]> lastTotals = new Dictionary<string, ulong[]>();

    /// <summary>
    /// Keeps the two totals under the key for the next report and gives what each grew by since the
    /// last one (all of it when it is new or was reset).
    /// </summary>
    private static ulong[] Delta(Dictionary<string, ulong[]> totals, string key, ulong first, ulong second)
    {
        var now = totals[key] = new[] { first, second };
        ulong[] before;
        lastTotals.TryGetValue(key, out before);
        return now.Select((value, i) => before != null && before[i] <= value ? value - before[i] : value).ToArray();
    }

    /// <summary>
    /// The traffic since the last report, per connection, process and protocol, and per rule and filter.
    /// </summary>
    private static void CollectTraffic(SyncSettingsInfo info, List<NetworkConnection> list)
    {
        var resolution = (uint)Math.Max(1, ConfigStore.PollInterval);
        var connections = list.GroupBy(c => c.Id).ToDictionary(g => g.Key, g => g.First());
        var totals = new Dictionary<string, ulong[]>();
        var deltas = new List<Tuple<int, NetworkConnection, ConnectionData>>();
        foreach (var adapter in BrateNix.NetBalancer.Core.Adapters.NetworkAdapter.AllAdapters)
        {
            var monitor = AdaptersManager.FindMonitor(adapter.Id);
            if (monitor == null)
                continue;
            foreach (var t in monitor.ConnectionMonitor.GetTotals())
            {
                var delta = Delta(totals, adapter.Id + "/" + t.Id, t.Incoming, t.Outgoing);
                var data = new ConnectionData
                {
                    AdapterId = adapter.Id, ConnId = t.Id, Time = DateTime.UtcNow, TimeResolution = resolution,
                    Downloaded = delta[0], Uploaded = delta[1]
                };
                NetworkConnection connection;
                connections.TryGetValue(t.Id, out connection);
                if (data.Downloaded + data.Uploaded > 0)
                    deltas.Add(Tuple.Create(adapter.Id, connection, data));
            }
        }

        if (info.ReportConnectionsTraffic)
            foreach (var d in deltas)
                Send(new ConnectionDataEvent { Data = d.Item3 });
        if (info.ReportProcessTrafByPid)
            foreach (var g in deltas.GroupBy(d => Tuple.Create(d.Item1, d.Item2 == null || d.Item2.Process == null ? 0L : d.Item2.Process.pid)))
                Send(new PidDataEvent { Data = new PidData
                {
                    AdapterId = g.Key.Item1, Pid = g.Key.Item2, TimeResolution = resolution,
                    Downloaded = (ulong)g.Sum(d => (decimal)d.Item3.Downloaded), Uploaded = (ulong)g.Sum(d => (decimal)d.Item3.Uploaded)
                } });
        if (info.ReportProtocolsTraf)
            foreach (var g in deltas.GroupBy(d => Tuple.Create(d.Item1, d.Item2 == null ? (ushort)0 : d.Item2.Protocol)))
                Send(new ProtocolDataEvent { Data = new ProtocolData
                {
                    AdapterId = g.Key.Item1, Protocol = g.Key.Item2, TimeResolution = resolution,
                    Downloaded = (ulong)g.Sum(d => (decimal)d.Item3.Downloaded), Uploaded = (ulong)g.Sum(d => (decimal)d.Item3.Uploaded)
                } });

        // the totals are kept whether reported or not, so a report switched on later starts from now
        var rules = AdaptersManager.GetAllConnectionTotals().Select(r =>
        {
            var delta = Delta(totals, "rule/" + r.Id, r.Incoming, r.Outgoing);
            return new RuleData { RuleId = r.Id, TimeResolution = resolution, Downloaded = delta[0], Uploaded = delta[1] };
        }).Where(r => r.Downloaded + r.Uploaded > 0).ToArray();
        if (info.ReportRulesTraf && rules.Length > 0)
            Send(new RuleDataEvent { Data = rules });

        var filters = AdaptersManager.GetFilterStats().Select(f =>
        {
            var delta = Delta(totals, "filter/" + f.Id, f.Packets, f.Bytes);
            return new FilterData { FilterId = f.Id, TimeResolution = resolution, Packets = delta[0], Bytes = delta[1] };
        }).Where(f => f.Packets > 0).ToArray();
        if (info.ReportFiltersTraf && filters.Length > 0)
            Send(new FilterDataEvent { Data = filters });
        lastTotals = totals;
    }

    private static readonly Dictionary<string, bool> Reporting = new Dictionary<string, bool>();

    /// <summary>
    /// Tells the relay when the reporting of a kind of data starts (with what there is now) or stops.
    /// </summary>
    private static void Announce(string kind, bool on, Func<MonitorStartEvent> start, MonitorStopEvent stop)
    {
        bool was;
        Reporting.TryGetValue(kind, out was);
        if (on == was)
            return;
        try
        {
            Send(on ? start() : stop);
            Reporting[kind] = on;
        }
        catch (Exception ex)
        {
            ErrorReporter2.Report(ex);
        }
    }

    /// <summary>
    /// A rule as the relay sends it; the reverse of RuleMatcher.ToRuleInfos.
    /// </summary>
    private static BrateNix.NetBalancer.Core.Rules.TrafficRule ToRule(RuleInfo p)
    {
        return new BrateNix.NetBalancer.Core.Rules.TrafficRule
        {
            Id = p.Id, Name = p.Name, Enabled = p.Enabled, AdapterId = p.AdapterId, Ssid = p.Ssid,
            ProcessName = p.ProcessName, CommandLine = p.CommandLine, Pid = p.Pid, FilterId = p.FilterId,
            LocalIp = p.LocalIp, LocalPort = p.LocalPort, RemoteIp = p.RemoteIp, RemotePort = p.RemotePort,
            Protocol = p.Protocol, Dscp = p.Dscp, Time = p.Time, DayWeek = p.DayWeek, DayMonth = p.DayMonth,
            Month = p.Month, Url = p.Url, User = p.User, CountryCode = p.CountryCode, BlockLists = p.BlockLists,
            Priority = p.Priority == null ? null : Priority.FromPriorityInfo(p.Priority),
            Condition = p.Condition == null ? new BrateNix.NetBalancer.Core.Rules.TrafficRuleCondition() : new BrateNix.NetBalancer.Core.Rules.TrafficRuleCondition
            {
                enabled = p.Condition.Enabled,
                moreThan = p.Condition.MoreThan,
                quantity = p.Condition.Quantity,
                sent = p.Condition.Sent,
                time = p.Condition.Time,
                timeUnit = (BrateNix.NetBalancer.Core.Utils.TrafficHistory.TimeUnit)p.Condition.TimeUnit,
                unit = (BrateNix.NetBalancer.Core.Rules.TrafficUnit)p.Condition.Unit
            }
        };
    }

    /// <summary>
    /// TrafficFilter has FilterInfo's fields: one is read as the other through JSON.
    /// </summary>
    private static T Reshape<T>(object value)
    {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value.ToJson(false));
    }

    private static ConnectionInfo ToInfo(NetworkConnection c)
    {
        return new ConnectionInfo
        {
            Id = c.Id,
            Protocol = (NetworkProtocol)((c.Protocol == 6 ? 0 : 1) + (c.LocalAddress != null && c.LocalAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? 2 : 0)),
            Pid = c.Process == null ? 0 : c.Process.pid,
            LocalAddress = c.LocalAddress == null ? null : c.LocalAddress.GetAddressBytes(),
            LocalPort = c.LocalPort,
            RemoteAddress = c.RemoteAddress == null ? null : c.RemoteAddress.GetAddressBytes(),
            RemotePort = c.RemotePort
        };
    }

    private static void AddHistory(SyncItem item)
    {
        lock (History)
            History.Add(item);
    }

    /// <summary>
    /// Runs one command of the relay; what it changes on this machine needs its Accept* setting.
    /// </summary>
    private static string Execute(Command command, SyncSettings sync)
    {
        const string refused = "Refused by the sync settings.";
        var controller = new IpcCommands();
        if (command is StopSyncCommand)
            sync.PauseReason = ((StopSyncCommand)command).Reason;
        if (command is StopSyncUntilCommand)
            sync.PausedUntil = ((StopSyncUntilCommand)command).Until;
        else if (command is StopSyncForCommand)
            sync.PausedUntil = DateTime.UtcNow.AddSeconds(((StopSyncForCommand)command).Period);
        else if (command is StopSyncCommand)
            sync.PausedUntil = DateTime.MaxValue;
        else if (command is ReportNowCommand || command is SyncNowCommand)
            ReportRequested.Set();
        else if (command is TemporaryFrequencyCommand)
            ConfigStore.PollInterval = ((TemporaryFrequencyCommand)command).Frequency;
        else if (command is ReportTimeoutCommand)
            sync.Info.ReportTimeout = ((ReportTimeoutCommand)command).NewTimeout;
        else if (command is ChangeAppServersAddressesCommand)
        {
            sync.Info.AppServers = ((ChangeAppServersAddressesCommand)command).Addresses;
            SyncSettings.ResetServerIndex();
        }
        else if (command is SyncSettingsCommand)
        {
            sync.Info = ((SyncSettingsCommand)command).Info;
            SyncSettings.ResetServerIndex();
        }
        else if (command is ChangeSyncPwdHash)
            sync.Info.PasswordHash = ((ChangeSyncPwdHash)command).NewHash;
        else if (command is RestartSyncCommand)
        {
            sync.PausedUntil = null;
            sync.PauseReason = null;
        }
        else if (command is UseNextAddressCommand)
            SyncSettings.SwitchServer(((UseNextAddressCommand)command).Address);
        else if (command is RefreshSessionCommand)
            sessionId = Guid.NewGuid();
        else if (command is SendCurrentSessionOnlyCommand)
        {
            // the waiting events of other sessions are dropped
            var current = ((SendCurrentSessionOnlyCommand)command).CurrentSessionId;
            var waiting = new List<Event>();
            Event e;
            while (Events.TryDequeue(out e))
                waiting.Add(e);
            waiting.Where(w => w.SessionId == current).ToList().ForEach(Events.Enqueue);
        }
        else if (command is CancelAllPendingCommands)
        {
            // each command runs as it comes: none is pending
        }
        else if (command is IconRequestCommand)
            Send(Icon(((IconRequestCommand)command).ExecutablePath));
        else if (command is RemoveActivationCommand)
            LicenseValidator.SaveRegistration(string.Empty, null, string.Empty);
        else if (command is ActivationCommand)
        {
            var activation = (ActivationCommand)command;
            if (!LicenseValidator.VerifySerial(activation.Name, activation.RegistrationCode, true))
                return "The registration code is not valid.";
        }
        else if (command is SetSettingsCommand || command is ChangeDefaultPriorityCommand || command is ChangePriorityCommand ||
                 command is ResetAllPrioritiesCommand || command is DataResolutionCommand || command is BlockListsCommand ||
                 command is SetFiltersCommand || command is SetFilters || command is AddEditFilters ||
                 command is SetRulesCommand || command is SetRules || command is AddEditRules ||
                 command is ResetPrioritiesCommand || command is ResetAllSettingsCommand || command is ExecuteAdminCmd)
        {
            if (!sync.Info.AcceptAdminCommands)
                return refused;
            if (command is SetSettingsCommand)
                CoreSettings.Settings = ((SetSettingsCommand)command).Settings;
            else if (command is ChangeDefaultPriorityCommand)
            {
                var settings = CoreSettings.Settings;
                settings.DefaultPriority = ((ChangeDefaultPriorityCommand)command).DefaultPriority;
                CoreSettings.Settings = settings;
            }
            else if (command is ChangePriorityCommand)
            {
                var info = ((ChangePriorityCommand)command).Priority;
                controller.SetPriority(new AppPriority { ProcessName = info.ExecutablePath, Priority = Priority.FromPriorityInfo(info) },
                    info.AdapterId.HasValue ? BrateNix.NetBalancer.Core.Adapters.NetworkAdapter.GetAdapterById(info.AdapterId.Value) : null);
            }
            else if (command is DataResolutionCommand)
            {
                var settings = CoreSettings.Settings;
                settings.TrafficResolution = ((DataResolutionCommand)command).TimeResolution;
                CoreSettings.Settings = settings;
            }
            else if (command is SetRulesCommand || command is SetRules || command is AddEditRules)
            {
                var rules = (command is SetRulesCommand ? ((SetRulesCommand)command).Rules
                    : command is SetRules ? ((SetRules)command).RuleData : ((AddEditRules)command).RuleData).Select(ToRule).ToArray();
                // added and edited rules replace those of the same Id
                if (command is AddEditRules)
                    rules = controller.TrafficRules.Where(r => rules.All(n => n.Id != r.Id)).Concat(rules).ToArray();
                controller.TrafficRules = rules;
            }
            else if (command is SetFiltersCommand || command is SetFilters || command is AddEditFilters)
            {
                var filters = Reshape<BrateNix.NetBalancer.Core.Filters.TrafficFilter[]>(command is SetFiltersCommand
                    ? ((SetFiltersCommand)command).Filters : command is SetFilters ? ((SetFilters)command).FilterData : ((AddEditFilters)command).FilterData);
                if (command is AddEditFilters)
                    filters = controller.TrafficFilters.Where(f => filters.All(n => n.Id != f.Id)).Concat(filters).ToArray();
                controller.TrafficFilters = filters;
            }
            else if (command is BlockListsCommand)
            {
                BlockListManager.Clear();
                foreach (var list in ((BlockListsCommand)command).Lists)
                    BlockListManager.AddBlockList(list);
            }
            else if (command is ResetPrioritiesCommand && ((ResetPrioritiesCommand)command).AdapterId.HasValue)
                controller.ClearAdapterPriorities(BrateNix.NetBalancer.Core.Adapters.NetworkAdapter.GetAdapterById(((ResetPrioritiesCommand)command).AdapterId.Value));
            else if (command is ResetAllSettingsCommand)
                CoreSettings.ResetSettings();
            else if (command is ExecuteAdminCmd)
                System.Diagnostics.Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nbcmd.exe"), ((ExecuteAdminCmd)command).Args);
            else
                controller.ResetPriorities();
        }
        else if (command is PasswordChangeCommand)
        {
            if (!sync.Info.AcceptPasswordChangesCommand)
                return refused;
            PasswordProtection.StorePassword(((PasswordChangeCommand)command).NewPassword);
        }
        else if (command is ShutdownCommand || command is RebootCommand || command is LockCommand)
        {
            if (!sync.Info.AcceptShutdownCommands)
                return refused;
            if (command is LockCommand)
                System.Diagnostics.Process.Start("rundll32.exe", "user32.dll,LockWorkStation");
            else
                System.Diagnostics.Process.Start("shutdown", command is RebootCommand ? "/r /t 0" : "/s /t 0");
        }
        else if (command is AutoUpdateDeskAppCommand)
        {
            if (!sync.Info.AcceptAutomaticUpdatesCommand)
                return refused;
            System.Diagnostics.Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nbcmd.exe"),
                "au 10" + (((AutoUpdateDeskAppCommand)command).Forced ? " force" : ""));
        }
        else if (command is ConsoleCommand || command is InstallerCommandBase)
        {
            if (!sync.Info.AcceptConsoleCommands)
                return refused;
            if (command is ConsoleCommand)
                System.Diagnostics.Process.Start(((ConsoleCommand)command).Executable, ((ConsoleCommand)command).Parameters);
            else if (command is UninstallAppCommand)
                System.Diagnostics.Process.Start("cmd.exe", "/c " + ((UninstallAppCommand)command).UninstallString);
            else
            {
                // the setup is fetched into the temporary folder and run with its arguments
                var install = (InstallAppCommand)command;
                var setup = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(new Uri(install.SetUpFileUrl).LocalPath));
                using (var client = new WebClient())
                    client.DownloadFile(install.SetUpFileUrl, setup);
                System.Diagnostics.Process.Start(setup, install.InstallationArguments);
            }
        }
        else
            return "Not supported.";
        return "Done.";
    }

    public static void Disable()
    {
        IsEnabled = false;
        Event dropped;
        while (Events.TryDequeue(out dropped))
        {
        }
    }

    /// <summary>Queues an event for the next report while sync is on</summary>
    public static void Send(Event e)
    {
        if (!IsEnabled)
            return;
        e.Time = DateTime.UtcNow;
        e.MachineId = CoreSettings.MachineId;
        e.SessionId = sessionId;
        Events.Enqueue(e);
        LastEventTime = DateTime.Now;
    }

    public static void Track(PacketState packet, bool dropped)
    {
        System.Threading.Interlocked.Increment(ref trackedPackets);
        if (dropped)
            System.Threading.Interlocked.Increment(ref droppedPackets);
    }

    public static void OnSyncSettingsChanged(SyncSettings oldSettings, SyncSettings newSettings)
    {
        if (newSettings == null)
            return;
        var info = newSettings.Info;
        Send(new SyncSettingsEvent
        {
            IsSyncEnabled = info.Enabled,
            AcceptsCommands = info.AcceptAdminCommands,
            IsReportingConnections = info.ReportConnections,
            IsReportingLoopbackConnection = info.ReportLoopbackConnections,
            IsReportingProcesses = info.ReportProcesses,
            IsReportingIcons = info.ReportIcons,
            IsReportingPriorities = info.ReportPriorities,
            IsReportingRules = info.ReportRules,
            IsReportingFilters = info.ReportFilters,
            IsReportingUrls = info.ReportUrls,
            IsReportingCpuLoadPerProcess = info.ReportCpuLoads,
            IsReportingSystemInfo = info.ReportSystemInfo,
            IsReportingInternalIp = info.ReportInternalIp,
            IsReportingExternalIp = info.ReportExternalIp,
            IsReportingConnectionsTraffic = info.ReportConnectionsTraffic,
            IsReportingProcessesTraffic = info.ReportProcessTrafByPid,
            IsReportingRulesTraffic = info.ReportRulesTraf,
            IsReportingFiltersTraffic = info.ReportFiltersTraf,
            IsReportingProtocolsTraffic = info.ReportProtocolsTraf,
            IsReportingSysEventLog = info.ReportSysEventLog,
            AlertWhenSyncIsOffline = newSettings.AlertWhenSyncIsOffline
        });
    }

    public static void SetUserData(string operation, string before, string after)
    {
        Send(new AdminCommandResultEvent { Command = operation, Message = before + " -> " + after });
    }

    public static SyncItem[] GetSyncHistory(int count)
    {
        lock (History)
            return History.AsEnumerable().Reverse().Take(count).ToArray();
    }

    public static SyncItem[] GetLastSyncs(int count)
    {
        lock (History)
            return History.Where(h => h.IsSync).Reverse().Take(count).ToArray();
    }

    public static SyncItem[] GetSyncItems(bool onlySyncs)
    {
        lock (History)
            return History.Where(h => !onlySyncs || h.IsSync).ToArray();
    }

    /// <summary>The kinds of events this machine reports</summary>
    public static string[] GetEventSources()
    {
        return Events.Select(e => e.GetType().Name).Distinct().ToArray();
    }

    /// <summary>
    /// Has the waiting events go to the relay with a report now, unless the last went less than
    /// PollInterval seconds ago: then the reporter sends them with its next.
    /// </summary>
    public static void SendUsageInfo()
    {
        if (lastReport < DateTime.UtcNow.AddSeconds(-ConfigStore.PollInterval))
            ReportRequested.Set();
    }

    /// <summary>Keeps the history of the last 30 days</summary>
    public static void PruneData()
    {
        lock (History)
            History.RemoveAll(h => h.Time < DateTime.Now.AddDays(-30));
    }

    public static void CleanupLogs()
    {
        PruneData();
    }

    public static void SaveAllSettings()
    {
        CoreSettings.SaveSettings();
    }

    public static void InitNameResolution()
    {
        HostNameResolver.StartWorker();
    }

    public static void Reboot()
    {
        Disable();
    }
}

/// <summary>
/// The state of reporting to the sync relay.
/// </summary>
public static class ConfigStore
{
    /// <summary>Seconds between reports</summary>
    public static int PollInterval = 60;

    public static DateTime? LastSyncTime;

    /// <summary>Whether the relay was last seen online; SyncSettings.ComputeSyncState keeps it</summary>
    public static bool SyncFailed;
}
