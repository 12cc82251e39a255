using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrateNix.NetBalancer.Core.Utils.TrafficHistory;
using sb.UIControls;
using Xunit;

namespace NetBalancer.Tests
{
    public class UIControlsTests
    {
        [Fact]
        public void EachBindingNoticesAChangeAndItsUndo()
        {
            var check = new CheckBox();
            var radio = new RadioButton();
            var text = new TextBox { Text = "x" };
            var list = new ListBox();
            list.Items.AddRange(new object[] { "a", "b" });
            list.SelectedIndex = 0;
            var combo = new ComboBox();
            combo.Items.AddRange(new object[] { "a", "b" });
            combo.SelectedIndex = 0;
            var number = new NumericUpDown();
            var track = new TrackBar();
            var link = new LinkLabel();
            // Each binding has a change that makes it differ from its saved value, and an undo
            // that restores it.
            var cases = new (ControlBinding Binding, Action Change, Action Undo)[]
            {
                (new CheckBoxBinding(check), () => check.Checked = true, () => check.Checked = false),
                (new RadioButtonBinding(radio), () => radio.Checked = true, () => radio.Checked = false),
                (new TextBoxBinding(text), () => text.Text = "y", () => text.Text = "x"),
                (new ListBoxBinding(list), () => list.SelectedIndex = 1, () => list.SelectedIndex = 0),
                (new ComboBoxBinding(combo), () => combo.SelectedIndex = 1, () => combo.SelectedIndex = 0),
                (new NumericUpDownBinding(number), () => number.Value = 5, () => number.Value = 0),
                (new TrackBarBinding(track), () => track.Value = 3, () => track.Value = 0),
                // a link label's change is its click (which picks another colour)
                (new LinkLabelBinding(link),
                    () => { link.LinkColor = Color.Red; FormDriver.Call(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null)); },
                    () => { link.LinkColor = Color.Blue; FormDriver.Call(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null)); })
            };
            // Set before the loop, so the link label's saved value is blue, the same colour its
            // undo puts back.
            link.LinkColor = Color.Blue;
            foreach (var c in cases)
            {
                var told = 0;
                // Saved before subscribing and changing, so HasSameValue compares against the
                // starting value.
                c.Binding.SaveValue();
                c.Binding.Subscribe();
                c.Binding.StateChanged += (sender, args) => told++;
                c.Change();
                Assert.False(c.Binding.HasSameValue(), c.Binding.GetType().Name);
                c.Undo();
                Assert.True(c.Binding.HasSameValue(), c.Binding.GetType().Name);
                // Both the change and its undo must raise StateChanged, so at least 2.
                Assert.True(told >= 2, c.Binding.GetType().Name);
            }
        }

        [Fact]
        public void ChartDrawsDownloadAndUploadEachFromItsOwnSeries()
        {
            var history = new TrafficStorer2<string>(100);
            history.Record(new[] { new TrafficItem<string> { ID = "a", In = 2048, Out = 1024 } });
            var chart = new TrafficChart();
            chart.SetData(history.GetSnapshot(TimeUnit.Second, 1));
            Assert.Equal(new[] { "Download", "Upload" }, chart.GraphPane.CurveList.Select(c => c.Label.Text));
            // Values are drawn in units of 1024: In 2048 gives 2.0 for Download, and Out 1024
            // gives 1.0 for Upload.
            Assert.Equal(2.0, chart.GraphPane.CurveList[0].Points[0].Y);
            Assert.Equal(1.0, chart.GraphPane.CurveList[1].Points[0].Y);
        }

        [Fact]
        public void SvgLinkLabelDrawsItsImageInItsPadding()
        {
            using (var form = new Form())
            {
                var link = new SvgLinkLabel { Text = "Traffic", Size = new Size(150, 30), Padding = new Padding(24, 0, 0, 0) };
                link.SvgMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\"><circle cx=\"8\" cy=\"8\" r=\"7\" fill=\"black\"/></svg>";
                form.Controls.Add(link);
                form.Show();
                // 10 × 50 ms of pumping lets the form paint before the screen is read.
                for (var i = 0; i < 10; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                // what the screen shows at the circle's middle, centred in the left padding
                using (var shown = new Bitmap(1, 1))
                {
                    using (var screen = Graphics.FromImage(shown))
                        screen.CopyFromScreen(link.PointToScreen(new Point(11, 15)), Point.Empty, new Size(1, 1));
                    // Any drawn pixel differs from the background colour.
                    Assert.NotEqual(link.BackColor.ToArgb(), shown.GetPixel(0, 0).ToArgb());
                }
            }
        }

        [Fact]
        public void PortListListsTheKnownPorts()
        {
            var ports = new PortListControl().Controls.OfType<ListBox>().Single().Items.Cast<string>().ToList();
            Assert.Contains("443 HTTPS", ports);
            Assert.Contains("53 DNS", ports);
        }
    }
}
