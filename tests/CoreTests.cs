using System;
using System.IO;
using System.Linq;
using System.Net;
using BrateNix.NetBalancer.Core.Exceptions;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Rules;
using BrateNix.NetBalancer.Core.Utils;
using BrateNix.NetBalancer.Core.Utils.TrafficHistory;
using Events;
using Xunit;

namespace NetBalancer.Tests
{
    public class CoreTests
    {
        private static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
        }

        [Theory]
        [InlineData(".xml")]
        [InlineData(".xml.zip")]
        [InlineData(".json")]
        [InlineData(".json.zip")]
        public void RulesAndPrioritiesFilesSaveAndLoadAgain(string extension)
        {
            var rule = new TrafficRule { Name = "web", RemotePort = "80,443", Protocol = 6, ProcessName = "Browser.exe" };
            rule.Priority.DownloadPriority = PacketPriority.Limited;
            rule.Priority.DownloadLimit = 1000;
            var priority = new AppPriority { ProcessName = "/usr/bin/app", Priority = new Priority { UploadPriority = PacketPriority.Low } };
            string rules = TempFile(extension), priorities = TempFile(extension);

            DataStorer.SaveToFile(new[] { rule }, rules);
            DataStorer.SaveToFile(new[] { priority }, priorities);
            var loadedRule = DataStorer.Load(rules, (TrafficRule[])null, true).Single();
            var loadedPriority = DataStorer.Load(priorities, (AppPriority[])null, true).Single();

            Assert.Equal(rule.Id, loadedRule.Id);
            Assert.Equal("80,443", loadedRule.RemotePort);
            Assert.Equal("browser.exe", loadedRule.processNameLower);
            Assert.Equal(1000UL, loadedRule.Priority.DownloadLimit);
            Assert.Equal(PacketPriority.Limited, loadedRule.Priority.DownloadPriority);
            Assert.Equal("/usr/bin/app", loadedPriority.Key);
            Assert.Equal(PacketPriority.Low, loadedPriority.Priority.UploadPriority);
            Assert.Throws<ApplicationException>(() => DataStorer.Load(TempFile(extension), (TrafficRule[])null, true));
            // a damaged file, asked for without throwing, gives the default
            File.WriteAllText(rules, "damaged");
            Assert.Null(DataStorer.Load(rules, (TrafficRule[])null, false));
        }

        private static PacketState Packet(ushort protocol = 6, ushort remotePort = 443, string remote = "10.1.2.3", string process = "/opt/Browser.exe")
        {
            return new PacketState(pid: 42, path: process, cmd: process + " --flag", usr: "me")
            {
                Protocol = protocol,
                LocalPort = 50000,
                RemotePort = remotePort,
                LocalAddress = IPAddress.Parse("192.168.1.5"),
                RemoteAddress = IPAddress.Parse(remote)
            };
        }

        [Fact]
        public void RuleMatchesOnlyThePacketsItNames()
        {
            var rule = new TrafficRule { RemotePort = "80,400-500", Protocol = 6, RemoteIp = "10.0.0.0/8", ProcessName = "browser", LocalPort = "1024-" };
            Assert.True(rule.MatchesRule(Packet()));
            Assert.False(rule.MatchesRule(Packet(remotePort: 22)));
            Assert.False(rule.MatchesRule(Packet(protocol: 17)));
            Assert.False(rule.MatchesRule(Packet(remote: "11.1.2.3")));
            Assert.False(rule.MatchesRule(Packet(process: "/opt/mail.exe")));
            Assert.False(new TrafficRule { AdapterId = 2 }.MatchesRule(Packet(), adapterId: 3));
            Assert.False(new TrafficRule { RemotePort = "x" }.MatchesRule(Packet()));
        }

        [Fact]
        public void RuleScheduleTakesTimeDaysAndMonths()
        {
            var now = DateTime.Now;
            var allDay = new TrafficRule { Time = new[] { 0, 1439 } };
            var days = new bool[7];
            days[(int)now.DayOfWeek] = true;
            var months = new bool[12];
            Assert.True(allDay.MatchesRule(Packet()));
            Assert.True(new TrafficRule { DayWeek = days }.MatchesRule(Packet()));
            Assert.False(new TrafficRule { Month = months }.MatchesRule(Packet()));
            var minute = now.Hour * 60 + now.Minute;
            // an interval (over midnight, but at its ends) that leaves out just the current minute
            Assert.False(new TrafficRule { Time = new[] { (minute + 1) % 1440, (minute + 1439) % 1440 } }.MatchesRule(Packet()));
        }

        [Fact]
        public void BlockListLoadsFromAFileAndAnswersLookups()
        {
            string file = TempFile(".txt");
            File.WriteAllText(file, "# test list\nsome net:10.0.0.0-10.0.0.255\nother:172.16.5.1-172.16.5.9\n");
            var id = Guid.NewGuid();
            BlockListManager.AddBlockList(new BlockListInfo { Id = id, Name = "test", UrlFileName = file });
            BlockListManager.UpdateOutdatedLists();

            var list = BlockListManager.FindBlockList(id);
            Assert.True(list.Contains(IPAddress.Parse("10.0.0.7")));
            Assert.True(list.Contains(IPAddress.Parse("172.16.5.9")));
            Assert.False(list.Contains(IPAddress.Parse("172.16.5.10")));
            Assert.True(new TrafficRule { BlockLists = new[] { id } }.MatchesRule(Packet(remote: "10.0.0.200")));
            Assert.False(new TrafficRule { BlockLists = new[] { id } }.MatchesRule(Packet(remote: "10.0.1.200")));
            BlockListManager.RemoveBlockList(id);
        }

        [Fact]
        public void WithoutALicenceOrTrialRulesAndPrioritiesAreRefused()
        {
            Assert.False(LicenseValidator.IsLicensed());
            Assert.Equal(0, LicenseValidator.GetStatusCode());
            var engine = new RuleEngine { Rules = new[] { new TrafficRule() } };
            Assert.Throws<ProOnlyException>(() => engine.Rules);
            Assert.Empty(engine.Rules);
            var store = new AppPriorityStore(99);
            Assert.Throws<ProOnlyException>(() => store.AddPriority(new AppPriority { ProcessName = "a", Priority = new Priority() }));
            Assert.Empty(store.AppPriorities);
            Assert.Null(store.GetPriorityByKey("a"));
        }

        [Fact]
        public void CoreSettingsSaveToAndLoadFromTheRegistry()
        {
            SqlExecutor.Initialize(TempFile(".db"));
            CoreSettings.Settings.LimitDownloadTraffic = true;
            CoreSettings.Settings.DownloadTrafficLimit = 12345;
            CoreSettings.Settings.RulesFirst = false;
            CoreSettings.SaveSettings();
            RegistrySettings.ClearCache();
            CoreSettings.Settings = new SettingsInfo();
            Assert.False(CoreSettings.Settings.LimitDownloadTraffic);

            CoreSettings.LoadSettings();

            Assert.True(CoreSettings.Settings.LimitDownloadTraffic);
            Assert.Equal(12345UL, CoreSettings.Settings.DownloadTrafficLimit);
            Assert.False(CoreSettings.Settings.RulesFirst);
            CoreSettings.Settings = new SettingsInfo();
            CoreSettings.SaveSettings();
        }

        [Fact]
        public void EventsWaitingForTheRelayGoWithAReportWhenTheSchedulerSendsUsageInfo()
        {
            var folder = TempFile("");
            var relay = new StandInRelay("http://localhost:8092/", folder);
            ConfigStore.PollInterval = 1;
            CoreSettings.SyncSettings = new SyncSettings { Info = { Enabled = true, AppServers = new[] { "localhost:8092" } } };
            try
            {
                // a command's result queued between reports, and the scheduler's minute job run right after it
                PacketTracker.Send(new AdminCommandResultEvent { Command = "queued", Message = "Done." });
                PacketTracker.SendUsageInfo();
                var sent = false;
                for (var i = 0; i < 100 && !sent; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    sent = Directory.GetFiles(folder, "*.report").SelectMany(f => File.ReadAllText(f).FromJson<EventsReport>().Events)
                        .OfType<AdminCommandResultEvent>().Any(e => e.Command == "queued");
                }
                Assert.True(sent);
            }
            finally
            {
                CoreSettings.SyncSettings = new SyncSettings();
                ConfigStore.PollInterval = 60;
                relay.Stop();
            }
        }

        [Fact]
        public void TrafficHistoryRollsUpAndSaves()
        {
            var history = new TrafficStorer2<string>(100);
            history.Record(new[] { new TrafficItem<string> { ID = "a", In = 10, Out = 1 }, new TrafficItem<string> { ID = "b", In = 5 } });
            history.Record(new[] { new TrafficItem<string> { ID = "a", In = 20, Out = 2 } });

            Assert.Equal(22UL, history.GetTotal("a", null));
            Assert.Equal(33UL, history.SumPeriod("a", 1, TimeUnit.Minute, null));
            Assert.Equal(30UL, history.SumHistory("a", 1, TimeUnit.Minute, false));
            // the open minute and hour hold this minute's seconds too: they count once
            Assert.Equal(33UL, history.SumPeriod("a", 2, TimeUnit.Hour, null));
            Assert.Equal(33UL, history.SumHistory("a", 2, TimeUnit.Day, null));
            var seconds = history.GetSnapshot(TimeUnit.Second, 3);
            Assert.Equal(new[] { "a" }, seconds[0].Items.Select(i => i.ID));
            Assert.Null(seconds[2]);

            string file = TempFile(".xml.zip");
            history.Save(file);
            var loaded = TrafficStorer2<string>.Load(file, 100);
            Assert.Equal(33UL, loaded.SumHistory("a", 1, TimeUnit.Minute, null));
            Assert.Equal(5UL, loaded.SumHistory("b", 1, TimeUnit.Minute, null));
        }
    }
}
