using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrateNix.NetBalancer.Core.Utils;
using Events;
using System.Security;
using System.Threading;
using BrateNix.NetBalancer.DeskBand.Ipc;
using Xunit;

namespace NetBalancer.Tests
{
    /// <summary>
    /// These tests start a real service process and drive it over IPC, as the client programs do.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Runs the service program under mono-service, as the README says, until disposed; disposing
        /// stops it with SIGTERM, which runs OnStop.
        /// </summary>
        internal static readonly string EventLog = "local:" + Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// The parameterless constructor lets xUnit build this as a class fixture. Each fixture
        /// then owns one service process for the whole test class.
        /// </summary>
        public class RunningService : IDisposable
        {
            private readonly Process process;

            /// <summary>
            /// A fresh random folder per instance, so each run starts with an empty registry.
            /// </summary>
            public RunningService() : this(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()))
            {
            }

            protected RunningService(string home)
            {
                var exe = typeof(NetBalancerService).Assembly.Location;
                // The lock file gets a random name too, so one run's leftover lock never blocks
                // the next. -d: makes the assembly's folder the working directory.
                var info = new ProcessStartInfo("mono-service", "--debug -l:" + Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + " -d:" + Path.GetDirectoryName(exe) + " \"" + exe + "\"")
                {
                    // Must be false, or .NET refuses to apply EnvironmentVariables when starting
                    // the process.
                    UseShellExecute = false
                };
                // Makes Mono ignore case and slash differences in file paths.
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                // Mono keeps an event log only where it is told to
                info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = EventLog;
                // a registry of its own (Mono keeps it under HOME), apart from the tests' in-process engine
                info.EnvironmentVariables["HOME"] = home;
                process = Process.Start(info);
            }

            public bool Stop()
            {
                // Returns false when the service hasn't ended within 20 s of SIGTERM.
                Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                return process.WaitForExit(20000);
            }

            public bool Ended(int milliseconds)
            {
                return process.WaitForExit(milliseconds);
            }

            public void Dispose()
            {
                // A process that has already ended is left alone. One that ignores SIGTERM for 20
                // s is killed, and OnStop then doesn't run.
                if (!process.HasExited && !Stop())
                    process.Kill();
            }
        }

        private static bool connected;

        /// <summary>
        /// IpcClient.Connect runs once per test process; later calls only wait for the service. It
        /// tries for up to 100 × 200 ms = 20 s, and reading Settings throws until the service
        /// answers. After the last try it returns without error.
        /// </summary>
        internal static void Connect()
        {
            if (!connected)
                IpcClient.Connect();
            connected = true;
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    IpcClient.Settings.ToString();
                    return;
                }
                catch (Exception)
                {
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void ClientsReadAndChangeTheRunningServiceOverIpc()
        {
            using (var service = new RunningService())
            {
                Connect();
                Assert.NotEmpty(IpcClient.GetAdapters());
                Assert.True(IpcClient.BalancingEnabled);
                IpcClient.GetController().BalancingEnabled = false;
                Assert.False(IpcClient.BalancingEnabled);
                IpcClient.GetController().BalancingEnabled = true;
                // A link fetched directly, bypassing IpcClient: an unknown controller id must be
                // refused.
                var link = (IpcLink)Activator.GetObject(typeof(IpcLink), "ipc://NetBalancer/IPCLink");
                Assert.Throws<SecurityException>(() => link.GetController(12345));

                ConnectDesk();
                InfoHolder holder = null;
                // Up to 50 × 100 ms = 5 s for the desk band holder to be filled in.
                for (var i = 0; i < 50 && holder?.WindowsServerName == null; i++)
                {
                    holder = DeskClient.GetLink().GetHolder(null);
                    Thread.Sleep(100);
                }
                Assert.Equal(AppConstants.ServiceName, holder.WindowsServerName);

                // Stopped inside the using, so Dispose finds the process ended and does nothing
                // more.
                Assert.True(service.Stop());
            }
        }

        private static void ConnectDesk()
        {
            // Unregistering first lets a second test register the desk client again.
            if (DeskClient.IsInited) DeskClient.Unregister();
            DeskClient.Init("Test");
        }

        // GetSyncState tells each change once, so a condition is asked once a round
        private static void Wait(Func<bool> condition)
        {
            // The condition is checked once before any sleep. It is then rechecked every 200 ms,
            // 100 times at most (20 s). On failure the message lists every sync reply so far.
            var met = condition();
            for (var i = 0; i < 100 && !met; i++)
            {
                Thread.Sleep(200);
                met = condition();
            }
            Assert.True(met, string.Join(" | ", IpcClient.GetSyncItems().Select(i => i.Reply)));
        }

        private static readonly string RelayFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        // what the relay was sent, from the reports it keeps in its folder
        private static Event[] Reported()
        {
            // Reads every report file each time, so results build up over the whole test, across
            // both relays.
            return Directory.GetFiles(RelayFolder, "*.report").SelectMany(f => File.ReadAllText(f).FromJson<EventsReport>().Events).ToArray();
        }

        // a command for the relay to send, dropped into its folder
        private static void Drop(Command command)
        {
            // A fresh Guid name per command, so two drops never overwrite each other.
            File.WriteAllText(Path.Combine(RelayFolder, Guid.NewGuid() + ".command"), command.ToJson());
        }

        [Fact]
        public void SyncReportsToTheRelayAndRunsTheCommandsItsSettingsAccept()
        {
            // The relay starts before the service, so the service's first sync finds it listening.
            var relay = new StandInRelay("http://localhost:8091/", RelayFolder);
            using (var service = new RunningService())
            {
                Connect();
                var sync = IpcClient.SyncSettings;
                // the first server doesn't answer: the reports go to the next
                sync.Info.AppServers = new[] { "localhost:8099", "localhost:8091" };
                sync.Info.Enabled = true;
                // the external address is looked up at the relay
                IpcClient.GetController().SetSetting("ExternalIpServer", "http://localhost:8091/");
                sync.AlertWhenSyncIsOffline = true;
                IpcClient.PollInterval = 1;
                IpcClient.GetController().SyncSettings = sync;

                Wait(() => Reported().Length > 0);
                Assert.Equal(IpcClient.MachineId, Reported().First().MachineId);
                // the first reports carry the system, the addresses, the icons of the running programs, ...
                Wait(() => Reported().Any(e => e is CpuLoadEvent));
                var kinds = Reported().Select(e => e.GetType()).ToArray();
                Assert.Contains(typeof(PingEvent), kinds);
                Assert.Contains(typeof(SystemInfoEvent), kinds);
                Assert.Contains(typeof(InternalIpChangedEvent), kinds);
                Assert.Contains(typeof(CpuLoadEvent), kinds);
                Assert.Contains(typeof(MonitorStartProcessEvent), kinds);
                Wait(() => IpcClient.GetSyncItems().Any(i => i.Reply == "OkReply"));
                // the desk band is told of each sync: 0 answered OK, 2 not answered
                ConnectDesk();
                Wait(() => DeskClient.GetLink().GetHolder(null).LastSyncResults?.Contains(0) == true);
                Wait(() => Reported().OfType<ExternalIpChangedEvent>().Any(e => System.Net.IPAddress.IsLoopback(System.Net.IPAddress.Parse(e.IpV4))));
                Wait(() => Reported().Any(e => e is IconInfoEvent));
                // Set in this process before writing, so the entry goes to the same event log the
                // service reads.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", EventLog);
                System.Diagnostics.EventLog.WriteEntry("NetBalancer tests", "written while syncing");
                Wait(() => Reported().OfType<SysEventLogEvent>().Any(e => e.SysEventLog.Any(l => l.Message == "written while syncing")));
                Drop(new IconRequestCommand { ExecutablePath = typeof(NetBalancerService).Assembly.Location });
                Wait(() => Reported().OfType<AdminCommandResultEvent>().Any(e => e.Command == "IconRequestCommand" && e.Message == "Done."));

                Drop(new ChangeDefaultPriorityCommand { DefaultPriority = new PriorityInfo { DownloadPriority = PacketPriorityInfo.Limited, DownloadLimit = 777 } });
                Wait(() => IpcClient.Settings.DefaultPriority.DownloadLimit == 777);
                Drop(new SetFiltersCommand { Filters = new[] { new FilterInfo { Name = "from-relay", Enabled = true } } });
                Wait(() => IpcClient.GetController().TrafficFilters.Any(f => f.Name == "from-relay"));
                Drop(new AddEditFilters { FilterData = new[] { new FilterInfo { Id = Guid.NewGuid(), Name = "added", Enabled = true } } });
                Wait(() => IpcClient.GetController().TrafficFilters.Select(f => f.Name).OrderBy(n => n).SequenceEqual(new[] { "added", "from-relay" }));
                // rules are taken in too; without a licence their first reading is refused
                Drop(new SetRulesCommand { Rules = new[] { new RuleInfo { Name = "from-relay", RemotePort = "80" } } });
                Wait(() => Reported().OfType<AdminCommandResultEvent>().Any(e => e.Command == "SetRulesCommand"));
                Assert.Throws<BrateNix.NetBalancer.Core.Exceptions.ProOnlyException>(() => IpcClient.GetController().TrafficRules);

                sync.Info.AcceptAdminCommands = false;
                sync.Info.ReportProcesses = false;
                IpcClient.GetController().SyncSettings = sync;
                Drop(new ChangeDefaultPriorityCommand { DefaultPriority = new PriorityInfo { DownloadLimit = 888 } });
                Wait(() => Reported().OfType<AdminCommandResultEvent>().Any(e => e.Message == "Refused by the sync settings."));
                // The refused command must leave the earlier 777 in place.
                Assert.Equal(777UL, IpcClient.Settings.DefaultPriority.DownloadLimit);
                // Turning ReportProcesses off is expected to report the monitoring stop.
                Wait(() => Reported().OfType<MonitorStopProcessEvent>().Any());
                // the relay is told what the settings are now
                Wait(() => Reported().OfType<SyncSettingsEvent>().Any(e => e.IsSyncEnabled && !e.AcceptsCommands && !e.IsReportingProcesses && e.IsReportingConnections));

                // traffic through a balanced adapter is reported per connection, process and protocol
                var frames = new[] { EngineTests.Frame(true, 6, 50000, 443, 100), EngineTests.Frame(false, 6, 50000, 443, 1000) };
                IpcClient.GetController().SetSetting("DriverPcapFile", EngineTests.Pcap(frames));
                IpcClient.GetController().SetAdapterState(IpcClient.GetAdapters().First().Id, true);
                // the two frames' traffic may come in two reports
                Wait(() => Reported().OfType<ConnectionDataEvent>().Aggregate(0UL, (sum, e) => sum + e.Data.Downloaded + e.Data.Uploaded) >= (ulong)frames.Sum(f => f.Length));
                var events = Reported().ToArray();
                // An exact match: no traffic beyond the two frames may be counted.
                Assert.Equal((ulong)frames.Sum(f => f.Length), events.OfType<ConnectionDataEvent>().Aggregate(0UL, (sum, e) => sum + e.Data.Downloaded + e.Data.Uploaded));
                Assert.Contains(events, e => e is ConnectionOpenedEvent);
                Assert.Contains(events, e => e is ProtocolDataEvent && ((ProtocolDataEvent)e).Data.Protocol == 6);
                // Balancing is switched off again before the offline and online checks.
                IpcClient.GetController().SetAdapterState(IpcClient.GetAdapters().First().Id, false);

                // the state goes offline when the relay stops answering, and online when it is back
                Wait(() => IpcClient.GetSyncState().MachineState == SyncMachineState.WentOnline);
                relay.Stop();
                Wait(() => IpcClient.GetSyncState().MachineState == SyncMachineState.WentOffline);
                Wait(() => DeskClient.GetLink().GetHolder(null).LastSyncResults.Contains(2));
                // Same address and folder, so reports from before the outage still count.
                relay = new StandInRelay("http://localhost:8091/", RelayFolder);
                Wait(() => IpcClient.GetSyncState().MachineState == SyncMachineState.WentOnline);

                // from two servers to one (the second answers): the next reports go to it
                var changed = DateTime.Now;
                sync.Info.AppServers = new[] { "localhost:8091" };
                IpcClient.GetController().SyncSettings = sync;
                Wait(() => IpcClient.GetSyncItems().Any(i => i.Time > changed && i.Reply == "OkReply"));
                // Every item after the change must be OK, so no attempt may still go to the
                // dropped server.
                Assert.All(IpcClient.GetSyncItems().Where(i => i.Time > changed), i => Assert.Equal("OkReply", i.Reply));

                sync.Info.Enabled = false;
                IpcClient.GetController().SyncSettings = sync;
                relay.Stop();
                Assert.True(service.Stop());
            }
        }
    }
}
