using System;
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
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        internal static ToolStripItem Item(DeskBand band, string text)
        {
            var menu = (ContextMenuStrip)Call(band, "CreateMenu", band.Handle);
            return menu.Items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(i.DropDownItems.OfType<ToolStripItem>()))
                .FirstOrDefault(i => i.Text == text);
        }

        [Fact]
        public void BandShowsTheServicesTrafficAndBlocksAllTraffic()
        {
            var frames = new[] { EngineTests.Frame(true, 6, 50000, 443, 100), EngineTests.Frame(false, 6, 50000, 443, 1000) };
            var controller = IpcClient.GetController();
            controller.SetSetting("DriverPcapFile", EngineTests.Pcap(frames));
            controller.SetAdapterState(IpcClient.GetAdapters().First().Id, true);
            using (var host = new Form())
            {
                var band = ShowBand(host);
                var popup = Field<BandForm>(band, "bandForm");
                Wait(() => Field<InfoHolder>(popup, "holder")?.TotalDown == (ulong)frames[1].Length);
                Assert.Equal((ulong)frames[0].Length, Field<InfoHolder>(band, "holder").TotalUp);
                Assert.True(Field<int>(popup, "processes") > 0);

                Item(band, "Block all traffic").PerformClick();
                Wait(() => IpcClient.Enabled && Item(band, "Un-block traffic") != null);
                Item(band, "Un-block traffic").PerformClick();
                Wait(() => !IpcClient.Enabled);
            }
        }

        [Fact]
        public void MenuChoicesAreSavedAndReadAfterARestart()
        {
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

            // the service saves the key that holds them, and reads them there
            IpcClient.GetController().SetSetting("LevelSeverity", 50);
            Assert.Equal("None", IpcClient.GetController().GetSetting("BandArrows", "Slim"));
            BandSM.ResetCache();
            using (var host = new Form())
            {
                var band = ShowBand(host);
                Wait(() => Field<bool>(band, "isConnected"));
                Assert.True(((ToolStripMenuItem)Item(band, "Bits")).Checked);
                Assert.True(((ToolStripMenuItem)Item(band, "None")).Checked);
                Assert.Equal("8 Kbit", Convertor.ToReadable(1024));
                Assert.Equal("1 KB", Convertor.ToReadable(1024, true, true));
                Item(band, "Bytes").PerformClick();
                Item(band, "Slim").PerformClick();
                Item(band, "Reverse down/up").PerformClick();
                Item(band, "Show decimals").PerformClick();
            }
        }

        [Fact]
        public void StoppingTheServiceFromTheBandRefusesAWrongPassword()
        {
            IpcClient.ChangePassword(null, "secret");
            try
            {
                using (var host = new Form())
                {
                    var band = ShowBand(host);
                    Wait(() => DeskClient.GetLink().IsPasswordProtected());
                    string refusal = null;
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += delegate
                    {
                        var form = Application.OpenForms.OfType<PasswordForm>().FirstOrDefault();
                        if (form == null) return;
                        form.Controls.OfType<TextBox>().Single().Text = "wrong";
                        ((Button)form.AcceptButton).PerformClick();
                        refusal = form.Controls.OfType<Label>().Single().Text;
                        form.Close();
                    };
                    timer.Start();
                    Call(band, "StopService", null, EventArgs.Empty);
                    timer.Stop();
                    Assert.Equal("The password is incorrect.", refusal);
                    Assert.Throws<SecurityException>(() => DeskClient.GetLink().StopService(null));
                    Assert.True(IpcClient.BalancingEnabled);
                }
            }
            finally
            {
                IpcClient.ChangePassword("secret", null);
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
                Thread.Sleep(1500);
                Assert.False(Field<bool>(band, "isConnected"));
                Assert.NotNull(DeskBandTests.Item(band, "Start service..."));
                Assert.Null(DeskBandTests.Item(band, "Block all traffic"));
            }
        }
    }
}
