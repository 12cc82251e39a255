using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using BrateNix.NetBalancer.Core.Filters;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Rules;
using Xunit;

namespace NetBalancer.Tests
{
    /// <summary>
    /// xUnit builds one Host for the whole class and runs its tests one at a time, so they share
    /// one service and its settings.
    /// </summary>
    public class NbcmdTests : IClassFixture<NbcmdTests.Host>
    {
        /// <summary>
        /// Static so the fixture and every Run share one home.
        /// </summary>
        private static readonly string Home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// The service, started by `nbcmd start` through the net stand-in, with a registry of its own
        /// (Mono keeps it under HOME), and the stand-in servers that the settings point at.
        /// </summary>
        public sealed class Host : IDisposable
        {
            public readonly string Reports = Path.Combine(Home, "reports");
            private readonly HttpListener servers;

            public Host()
            {
                Directory.CreateDirectory(Home);
                servers = StandInServers.Start("http://localhost:8090/", Reports, "9.12.4.0");
                // The store commands need a running service.
                WaitForService(true);
                Run("store", "ActivationServer", "http://localhost:8090");
                Run("store", "ReportServer", "http://localhost:8090");
                Run("store", "UpdateServer", "http://localhost:8090");
            }

            public void Dispose()
            {
                Run("stop");
                servers.Stop();
            }
        }

        private readonly Host host;

        public NbcmdTests(Host host)
        {
            this.host = host;
        }

        private static string Run(params string[] args)
        {
            var dir = AppContext.BaseDirectory;
            // Each argument is quoted, so one with spaces, or an empty one, arrives as a single
            // argument.
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(dir, "nbcmd.exe") }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["HOME"] = Home;
            // Mono maps file paths case-insensitively.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["SERVICE_DIR"] = dir;
            // The stubs come first on PATH (":"-separated), ahead of the system's commands.
            info.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(dir, "../../../../stubs")) + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(info))
            {
                // Output is read before WaitForExit; waiting first could hang on a full pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static void WaitForService(bool start)
        {
            if (start)
                Run("start");
            // Polls up to 100 × 200 ms and returns quietly if the service never reports running.
            for (var i = 0; i < 100 && !Run("status").Contains("Is service running: True"); i++)
                Thread.Sleep(200);
        }

        [Fact]
        public void UnknownCommandListsTheCommandsAndMissingArgumentIsNamed()
        {
            Assert.StartsWith("Commands: status, register, activate, build, au,", Run("nosuch"));
            Assert.StartsWith("Commands:", Run());
            Assert.Equal("A parameter is missing.", Run("flush").Trim());
            Assert.Equal("Interval 1 should be smaller then interval 2", Run("aggregation", "7", "60", "3", "3600").Trim());
        }

        [Fact]
        public void EverySetCommandIsSeenByTheNextPrint()
        {
            // Each case is a set command, the print command that shows it, and the text expected.
            // Order matters: the second limits case overrides the first.
            var cases = new[]
            {
                new[] { "dpi false", "performance", "DPI enabled: False" },
                new[] { "telemetry true", "settings", "Telemetry enabled: True" },
                new[] { "virtual true", "settings", "Virtual connections enabled: True" },
                new[] { "flush 20", "database", "Disk flushes interval: 20 seconds" },
                new[] { "aggregation 2 60 9 3600", "database", "Aggregation 2 interval: 9 days" },
                new[] { "pruning 30", "database", "Data pruning age: 30 days" },
                new[] { "resolution 0", "database", "Traffic initial resolution: 1 seconds" },
                new[] { "db false", "database", "Enabled: False" },
                new[] { "monitor 1 true", "adapters", "\": True" },
                new[] { "severity 40 3", "settings", "Severity multiplier: 3" },
                new[] { "eventlog true", "settings", "Log error to system event log: True" },
                new[] { "balancing false", "settings", "Balancing enabled: False" },
                new[] { "priority-file true 5 /tmp/p.xml", "files", "File full name: /tmp/p.xml" },
                new[] { "rules-file true 6 /tmp/r.xml", "files", "Load interval, minutes: 6" },
                new[] { "latency 9", "performance", "Prefered latency: 9 ms" },
                new[] { "detection accurate", "performance", "Traffic detection: accurate" },
                new[] { "limits true false 1000 2000", "bandwidth", "System traffic download limit: 1000" },
                new[] { "limits true false 3000", "bandwidth", "System traffic download limit: 3000" },
                new[] { "recalculate false 30", "bandwidth", "Recalculate bandwidth every: 30 minutes" },
                new[] { "ack true", "priorities", "High priority for ACK packets: True" },
                new[] { "default limited delayed 500 60 0 7", "priorities", "Upload delay: 60" }
            };
            foreach (var c in cases)
            {
                // Split on spaces, so these values must hold none.
                Run(c[0].Split(' '));
                Assert.Contains(c[2], Run(c[1]));
            }
            // The default command's 500 is its download limit.
            Assert.Contains("Download limit: 500", Run("priorities"));
            Assert.Contains("[Sync]", Run("settings"));
            // the database settings are kept in the database that every run of the service shares
            foreach (var c in new[] { "balancing true", "dpi true", "telemetry false", "virtual false", "flush 10", "resolution 1", "db true", "aggregation 7 60 30 3600" })
                Run(c.Split(' '));
        }

        [Fact]
        public void ReloadCommandsReadTheFilesAndTheLicenceGateHolds()
        {
            string priorities = Path.Combine(Home, "p.xml"), rules = Path.Combine(Home, "r.xml"), filters = Path.Combine(Home, "f.xml");
            DataStorer.SaveToFile(new[] { new AppPriority { ProcessName = "/usr/bin/fromfile", Priority = new Priority() } }, priorities);
            DataStorer.SaveToFile(new[] { new TrafficRule { Name = "rule-from-file", RemotePort = "80" } }, rules);
            DataStorer.SaveToFile(new[] { new TrafficFilter { Name = "filter-from-file" } }, filters);
            // Adapter 1 is monitored before the reloads.
            Run("monitor", "1", "true");
            // without a licence (or trial) the service refuses priorities and rules: the files are
            // read, the priorities refused at once, the rules on their first reading, which drops them
            Assert.Equal("Error: Priorities need a licensed version.", Run("reload-priorities", priorities).Trim());
            // Empty output means the command succeeded.
            Assert.Equal("", Run("reload-rules", rules));
            Run("filters-file", "true", "5", filters);
            Assert.Equal("", Run("reload-filters"));
            Assert.Equal("Error: Rules need a licensed version.", Run("report", "with rules", "", "", "false").Trim());

            Assert.Equal("Report sent.", Run("report", "after reload", "", "", "false").Trim());
            // Single needs report texts that are unique across all tests sharing Reports.
            var report = Directory.GetFiles(host.Reports).Select(File.ReadAllText).Single(r => r.Contains("after reload"));
            Assert.Contains("\"Name\": \"filter-from-file\"", report);
            Assert.Contains("\"FiltersFile\": \"" + filters, report);
            Assert.DoesNotContain("rule-from-file", report);

            Assert.Contains("need a licensed version", Run("app", "firefox", "limited", "normal", "500"));
        }

        [Fact]
        public void MaintenanceCommandsReachTheServiceAndTheStandIns()
        {
            Assert.Contains("Is product activated: False", Run("status"));
            // The test process and the service must compute the same machine ID.
            Assert.Equal(BrateNix.Licensing.SerialsManager.GetMachineID().ToString(), Run("build").Trim());
            Assert.Equal("The registration code is not valid.", Run("register", "bob", "WRONG-CODE").Trim());
            Assert.Equal("", Run("activate"));
            // the update server has this version: nothing to download
            Assert.Equal("Checking for new version...\nThe application is already the newest version, exiting.", Run("au").Trim());

            Assert.Equal("Report sent.", Run("report", "it broke", "me@example.com").Trim());
            var report = Directory.GetFiles(host.Reports).Select(File.ReadAllText).Single(r => r.Contains("it broke"));
            Assert.Contains("me@example.com", report);
            Assert.Contains("\"BalancingEnabled\"", report);

            // what the service is told is kept across a stop, in the registry and in the database
            Run("severity", "33", "6");
            Run("pruning", "33");
            // Stopping and starting again checks that the settings survive a restart.
            Run("stop");
            Assert.Contains("Is service running: False", Run("status"));
            WaitForService(true);
            Assert.Contains("Is service running: True", Run("status"));
            Assert.Contains("Level severity: 33", Run("settings"));
            Assert.Contains("Data pruning age: 33 days", Run("database"));
        }
    }
}
