using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using BrateNix.NetBalancer.DeskBand;
using BrateNix.NetBalancer.DeskBand.Ipc;
using BrateNix.NetBalancer.DeskBand.Utils;
using Xunit;
using static NetBalancer.Tests.FormDriver;

namespace NetBalancer.Tests
{
    /// <summary>
    /// The desk band in a plain window, as the BandHost example puts it, against the running service.
    /// </summary>
    public class DeskBandTests : IClassFixture<DeskBandTests.Service>
    {
        /// <summary>The service with the tests' registry, where the band keeps its choices beside the service's</summary>
        public sealed class Service : ServiceTests.RunningService
        {
            public Service() : base(Environment.GetEnvironmentVariable("HOME"))
            {
            }
        }

        public DeskBandTests(Service service)
        {
            // xUnit makes a new instance for each test, so every test connects afresh.
            ServiceTests.Connect();
        }

        internal static DeskBand ShowBand(Form host)
        {
            var band = new DeskBand(true) { Dock = DockStyle.Fill };
            host.Controls.Add(band);
            host.Show();
            return band;
        }

        // the band's thread hands work to the window's thread: messages are pumped while waiting
        internal static void Wait(Func<bool> condition)
        {
            // Up to 100 rounds of 100 ms, about 10 seconds. The final assert makes a timeout fail
            // the test.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>An item of the menu that a right-click on the band opens</summary>
        internal static ToolStripItem Item(DeskBand band, string text)
        {
            // A right-click gives the band a new menu, so the wait below looks for a menu other
            // than this one.
            var shown = band.ContextMenuStrip;
            Point center = band.PointToScreen(new Point(band.Width / 2, band.Height / 2)), below = band.PointToScreen(new Point(band.Width / 2, band.Height + 40));
            // the mouse leaves the band again, so that its traffic window doesn't pop up in later tests
            using (var click = Process.Start("xdotool", $"mousemove {center.X} {center.Y} sleep 0.5 click 3 mousemove {below.X} {below.Y}"))
                Wait(() => click.HasExited && band.ContextMenuStrip != shown && band.ContextMenuStrip.Visible);
            var menu = band.ContextMenuStrip;
            menu.Close();
            // Top-level items and one level of their submenus are searched. No match gives null,
            // which the offline test relies on.
            return menu.Items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(i.DropDownItems.OfType<ToolStripItem>()))
                .FirstOrDefault(i => i.Text == text);
        }

        [Fact]
        public void BandShowsTheServicesTrafficAndBlocksAllTraffic()
        {
            // The first frame counts as upload and the second as download, each by its length in
            // bytes.
            var frames = new[] { EngineTests.Frame(true, 6, 50000, 443, 100), EngineTests.Frame(false, 6, 50000, 443, 1000) };
            var controller = IpcClient.GetController();
            // The frames reach the service as a capture file through this setting.
            controller.SetSetting("DriverPcapFile", EngineTests.Pcap(frames));
            controller.SetAdapterState(IpcClient.GetAdapters().First().Id, true);
            using (var host = new Form())
            {
                var band = ShowBand(host);
                var popup = Field<BandForm>(band, "bandForm");
                // The holder stays null until the popup has first been filled.
                Wait(() => Field<InfoHolder>(popup, "holder")?.TotalDown == (ulong)frames[1].Length);
                Assert.Equal((ulong)frames[0].Length, Field<InfoHolder>(band, "holder").TotalUp);
                Assert.True(Field<int>(popup, "processes") > 0);

                Item(band, "Block all traffic").PerformClick();
                // Blocking shows as IpcClient.Enabled being true, and the menu then offers the
                // reverse choice.
                Wait(() => IpcClient.Enabled && Item(band, "Un-block traffic") != null);
                Item(band, "Un-block traffic").PerformClick();
                Wait(() => !IpcClient.Enabled);
            }
        }

        [Fact]
        public void MenuChoicesAreSavedAndReadAfterARestart()
        {
            // the service saves the key that holds them meanwhile, and reads them there
            var chosen = false;
            var saves = System.Threading.Tasks.Task.Run(() =>
            {
                for (; !chosen; Thread.Sleep(100)) IpcClient.GetController().SaveSettingsAsync();
            });
            using (var host = new Form())
            {
                var band = ShowBand(host);
                Wait(() => Field<bool>(band, "isConnected"));
                var decimals = ((ToolStripMenuItem)Item(band, "Show decimals")).Checked;
                Item(band, "Show decimals").PerformClick();
                Item(band, "Reverse down/up").PerformClick();
                Item(band, "Bits").PerformClick();
                Item(band, "None").PerformClick();
            }

            chosen = true;
            saves.Wait();
            IpcClient.GetController().SetSetting("LevelSeverity", 50);
            // After "None" was chosen, the stored value replaces the default "Slim".
            Assert.Equal("None", IpcClient.GetController().GetSetting("BandArrows", "Slim"));
            // The band's cache is dropped so that the new band reads its choices from the service.
            BandSM.ResetCache();
            using (var host = new Form())
            {
                var band = ShowBand(host);
                Wait(() => Field<bool>(band, "isConnected"));
                Assert.True(((ToolStripMenuItem)Item(band, "Bits")).Checked);
                Assert.True(((ToolStripMenuItem)Item(band, "None")).Checked);
                // With "Bits" chosen, 1024 bytes is 8192 bits, which reads as 8 Kbit at 1024 per
                // K.
                Assert.Equal("8 Kbit", Convertor.ToReadable(1024));
                Assert.Equal("1 KB", Convertor.ToReadable(1024, true, true));
                // Every choice is put back, with the toggles clicked a second time, so the next
                // run starts from the same state.
                Item(band, "Bytes").PerformClick();
                Item(band, "Slim").PerformClick();
                Item(band, "Reverse down/up").PerformClick();
                Item(band, "Show decimals").PerformClick();
            }
        }
    }

    public class DeskBandStopTests : IClassFixture<DeskBandTests.Service>
    {
        private readonly DeskBandTests.Service service;

        public DeskBandStopTests(DeskBandTests.Service service)
        {
            this.service = service;
            ServiceTests.Connect();
        }

        /// <summary>"Exit and stop service..." with the password typed into the window that asks for it; what the window says then</summary>
        private static string StopWith(DeskBand band, string password)
        {
            string said = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // The password window is answered from a timer, because the click below does not
            // return while that window is open.
            timer.Tick += delegate
            {
                var form = Application.OpenForms.OfType<PasswordForm>().FirstOrDefault();
                if (form == null) return;
                form.Controls.OfType<TextBox>().Single().Text = password;
                ((Button)form.AcceptButton).PerformClick();
                said = form.Controls.OfType<Label>().Single().Text;
                form.Close();
            };
            timer.Start();
            DeskBandTests.Item(band, "Exit and stop service...").PerformClick();
            timer.Stop();
            return said;
        }

        [Fact]
        public void TheBandStopsTheServiceWithItsPasswordOnly()
        {
            IpcClient.ChangePassword(null, "secret");
            var settings = IpcClient.Settings;
            // This value is checked after the restart to show that the stop saved it.
            settings.LevelSeverity = 44;
            IpcClient.GetController().Settings = settings;
            try
            {
                using (var host = new Form())
                {
                    var band = DeskBandTests.ShowBand(host);
                    DeskBandTests.Wait(() => DeskClient.GetLink().IsPasswordProtected());
                    Assert.Equal("The password is incorrect.", StopWith(band, "wrong"));
                    // Stopping without the password is refused, and balancing goes on.
                    Assert.Throws<SecurityException>(() => DeskClient.GetLink().StopService(null));
                    Assert.True(IpcClient.BalancingEnabled);

                    // A right password leaves the window's message empty.
                    Assert.Equal("", StopWith(band, "secret"));
                    Assert.True(service.Ended(20000));
                }
            }
            finally
            {
                // started again, the service has what its stop saved; no password is left to the tests after
                using (service.Ended(0) ? new DeskBandTests.Service() : null)
                {
                    ServiceTests.Connect();
                    Assert.Equal(44, IpcClient.Settings.LevelSeverity);
                    IpcClient.ChangePassword("secret", null);
                }
            }
        }
    }

    public class DeskBandOfflineTests
    {
        [Fact]
        public void WithoutTheServiceTheBandOffersToStartIt()
        {
            using (var host = new Form())
            {
                var band = DeskBandTests.ShowBand(host);
                // This gives the band time to find that no service answers.
                Thread.Sleep(1500);
                Assert.False(Field<bool>(band, "isConnected"));
                Assert.NotNull(DeskBandTests.Item(band, "Start service..."));
                Assert.Null(DeskBandTests.Item(band, "Block all traffic"));
            }
        }
    }
}
