using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrateNix.NetBalancer.Core.Filters;
using BrateNix.NetBalancer.Core.Rules;
using Xunit;

namespace NetBalancer.Tests
{
    /// <summary>
    /// The tray's hotkeys against the running service, joined as the tray program joins them.
    /// </summary>
    public class TrayTests : IClassFixture<ServiceTests.RunningService>
    {
        /// <summary>
        /// Shared by every test in the class; the hotkey handlers show their balloons on this icon.
        /// </summary>
        private static readonly NotifyIcon Icon = new NotifyIcon { Icon = ImageLoader.GetTrayIcon() };
        private static readonly TrayNotifier Notifier = new TrayNotifier(Icon);

        /// <summary>
        /// xUnit builds this class anew for every test, while the service fixture is made once. The
        /// hotkeys are set and registered again each time.
        /// </summary>
        public TrayTests(ServiceTests.RunningService service)
        {
            ServiceTests.Connect();
            var settings = IpcClient.Settings;
            settings.BalancingToggleHotkey = "Ctrl+Alt+B";
            settings.BlockTrafficHotkey = "Ctrl+Alt+K";
            IpcClient.GetController().Settings = settings;
            HotkeyManager.CheckForNewHotkeys(Notifier);
        }

        /// <summary>Presses the keys on the display, as a user would, and waits until the hotkey's action is done</summary>
        private static void Press(string keys, Func<bool> done)
        {
            // xdotool sends the keys to the X display, so a display must be running.
            using (var xdotool = System.Diagnostics.Process.Start("xdotool", "key " + keys))
                xdotool.WaitForExit();
            // DoEvents pumps the message loop, so the hotkey reaches its handler. Up to 50 × 100
            // ms = 5 s.
            for (var i = 0; i < 50 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        [Fact]
        public void BalancingHotkeyTogglesBalancingAndSaysSo()
        {
            Press("ctrl+alt+b", () => Icon.BalloonTipText == "Balancing was disabled with Ctrl+Alt+B");
            Assert.False(IpcClient.BalancingEnabled);
            Assert.Equal("Balancing disabled", Icon.BalloonTipTitle);
            // The second press restores balancing, since every test in the class shares one
            // service.
            Press("ctrl+alt+b", () => IpcClient.BalancingEnabled);
        }

        [Fact]
        public void BlockingHotkeyTogglesTheBlockingOfAllTraffic()
        {
            Press("ctrl+alt+k", () => Icon.BalloonTipText == "All traffic blocked with Ctrl+Alt+K");
            Assert.True(IpcClient.Enabled);
            // Restores the unblocked state for the other tests.
            Press("ctrl+alt+k", () => !IpcClient.Enabled);
        }

        [Fact]
        public void FilterHotkeyTogglesItsFilterWhileRulesStayBehindTheLicenceGate()
        {
            var controller = IpcClient.GetController();
            controller.TrafficFilters = new[] { new TrafficFilter { Name = "games", Hotkey = "Ctrl+Alt+G" } };
            // Registers the filter's hotkey, which was added after the constructor ran.
            HotkeyManager.CheckForNewHotkeys(Notifier);
            Press("ctrl+alt+g", () => Icon.BalloonTipText == "Filter 'games' disabled by global hotkey");
            Assert.False(controller.TrafficFilters.Single().Enabled);

            // unlicensed, the rules can't be read back: no rule hotkey is registered
            controller.TrafficRules = new[] { new TrafficRule { Name = "web", Hotkey = "Ctrl+Alt+W" } };
            HotkeyManager.CheckForNewHotkeys(Notifier);
            Assert.False(HotkeyNative.Press("Ctrl+Alt+W"));
            // Cleared so later tests on the same service start with no rules or filters.
            controller.TrafficRules = new TrafficRule[0];
            controller.TrafficFilters = new TrafficFilter[0];
        }

        [Fact]
        public void PingMonitorReportsARoundTripToThisMachine()
        {
            var ping = new PingMonitor();
            ping.Start("localhost");
            // -1 means no reply yet. Wait up to 5 s for the first one.
            for (var i = 0; i < 50 && ping.LatestRoundtrip() == -1; i++)
                Thread.Sleep(100);
            Assert.InRange(ping.LatestRoundtrip(), 0, 1000);
            Assert.Equal(0, ping.Jitter());
        }
    }
}
