using System;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using BrateNix.NetBalancer.DeskBand.Ipc;
using Events;
using LinqBridge;
using Programmability;
using Xunit;

namespace NetBalancer.Tests
{
    public class PartsTests
    {
        [Fact]
        public void EveryEventGetsItsOwnId()
        {
            var first = new AppServersChangedEvent();
            var second = new BlockListsEvent();
            Assert.NotEqual(Guid.Empty, first.Id);
            Assert.NotEqual(first.Id, second.Id);
            // bytes 8..12 are this machine and process, the same for both
            Assert.Equal(first.Id.ToByteArray().Skip(8).Take(5), second.Id.ToByteArray().Skip(8).Take(5));
        }

        [Fact]
        public void PrioritiesOfOneTypeCompareByValue()
        {
            // PriorityInfo compares and hashes by value.
            var a = new PriorityInfo { DownloadLimit = 5, UploadDropRate = 0.5m };
            var b = new PriorityInfo { DownloadLimit = 5, UploadDropRate = 0.5m };
            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.NotEqual(a, new PriorityInfo { DownloadLimit = 6, UploadDropRate = 0.5m });
            // Equal values of a different type are not equal.
            Assert.NotEqual<PriorityInfo>(a, new AppPriorityInfo { DownloadLimit = 5, UploadDropRate = 0.5m });
        }

        [Fact]
        public void LocalizedTextReadsIdsAndFallsBack()
        {
            string file = Path.GetTempFileName();
            // Lines are an id and text; "//" starts a comment, even after text, and blank lines
            // are skipped. Escaped \r\n becomes a newline, and an id alone gives "".
            File.WriteAllText(file, "// header\n1234 Hello {0} // note\n\n567 Two\\r\\nlines\n4321\n");
            LocalizedText.LoadFromFile(file);
            Assert.Equal("Hello you", LocalizedText.Localize("fallback {0}", 1234, "you"));
            Assert.Equal("Two" + Environment.NewLine + "lines", LocalizedText.LocalizeById(567, "x"));
            Assert.Equal("", LocalizedText.Localize("x", 4321));
            // An unknown id falls back to the given text, formatted with the arguments.
            Assert.Equal("fallback you", LocalizedText.Localize("fallback {0}", 9999, "you"));
        }

        private class Listener : ILocalizationListener
        {
            public int Changes;
            public void OnLanguageChanged() { Changes++; }
            public void Reset() { }
        }

        [Fact]
        public void LanguageChangeReachesRegisteredListeners()
        {
            var kept = new Listener();
            var removed = new Listener();
            LocalizationManager.AddListener(kept);
            LocalizationManager.AddListener(removed);
            LocalizationManager.RemoveListener(removed);
            // Sets Language and calls only listeners still registered.
            LocalizationManager.NotifyListeners("German");
            Assert.Equal("German", LocalizationManager.Language);
            // The language and listeners are static, so they are restored for other tests.
            LocalizationManager.Language = "English";
            LocalizationManager.RemoveListener(kept);
            Assert.Equal(1, kept.Changes);
            Assert.Equal(0, removed.Changes);
        }

        [Fact]
        public void EvenMoreLinqExceptsAndFinds()
        {
            int[] items = { 1, 2, 3, 2 };
            // Except removes every equal item, ExceptIndex only the item at that index.
            Assert.Equal(new[] { 1, 3 }, items.Except(2).ToArray());
            Assert.Equal(new[] { 2, 2 }, items.Except(x => x % 2 == 1).ToArray());
            Assert.Equal(new[] { 1, 3, 2 }, items.ExceptIndex(1).ToArray());
            Assert.Equal(2, items.IndexOf(3));
            Assert.Equal(-1, items.IndexOf(x => x > 5));
            Assert.Throws<ArgumentNullException>(() => ((int[])null).Except(1));
        }

        [Fact]
        public void ScriptedRuleTreatsPacketsByCountry()
        {
            var program = new Program();
            // UK traffic is high priority inbound and limited to 100000 outbound; other countries
            // get no priority.
            Priority high = program.ProgrammaticRule(new Packet { country = "UK", incoming = true }, new Context()).Item1;
            Priority limited = program.ProgrammaticRule(new Packet { country = "UK" }, new Context()).Item1;
            Assert.True(high.isHigh);
            Assert.True(limited.isLimited);
            Assert.Equal(100000UL, limited.trafficLimit);
            Assert.Null(program.ProgrammaticRule(new Packet { country = "US" }, new Context()).Item1);
            // BitTorrent matches only outside the UK.
            Assert.True(program.RuleScriptCondition(new Packet { appProto = "BitTorrent", country = "US" }, new Context()));
            Assert.False(program.RuleScriptCondition(new Packet { appProto = "BitTorrent", country = "UK" }, new Context()));
        }

        [Fact]
        public void DeskLinkHandsOutEachInfoOnceAndChecksThePassword()
        {
            var link = new DeskLink();
            // Reset, so the first acquire hands out the shared instance and the second gets null.
            InfoHolder.Instance.WasRead = false;
            Assert.Same(InfoHolder.Instance, link.AcquireInfo());
            Assert.Null(link.AcquireInfo());

            InfoHolder.Instance.PasswordHash = 42;
            HashGate.ExpectedHash = "secret".GetHashCode();
            Assert.True(link.HasPassword());
            // Neither call is checked for an effect; passing means only that no exception escapes.
            link.StopServiceIfAuthorized("wrong");
            link.StopServiceIfAuthorized();
            // A hash of 0 means no password; reset for other users of the singleton.
            InfoHolder.Instance.PasswordHash = 0;
            Assert.False(link.HasPassword());
        }

        [Fact]
        public void InstallerRegistersTheAutomaticLocalSystemService()
        {
            var installer = new NetBalancerServiceInstaller();
            var service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal("NetBalancerService", service.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
        }
    }
}
