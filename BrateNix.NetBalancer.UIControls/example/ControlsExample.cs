// An example of the UI controls at work, as a settings dialog would put them: the Apply button follows
// the bindings (a change enables it, its undo disables it again), the chart shows a minute of traffic
// history, the port list lists the known ports, and the SVG link label draws its image.
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrateNix.NetBalancer.Core.Utils.TrafficHistory;
using sb.UIControls;

internal static class ControlsExample
{
    [STAThread]
    private static void Main()
    {
        var form = new Form { Text = "Settings", ClientSize = new Size(800, 500) };
        var decimals = new CheckBox { Text = "Show decimals", Checked = true, Location = new Point(10, 10) };
        var server = new TextBox { Text = "localhost", Location = new Point(10, 40) };
        var apply = new Button { Text = "Apply", Enabled = false, Location = new Point(10, 70) };
        var bindings = new ControlBinding[] { new CheckBoxBinding(decimals), new TextBoxBinding(server) };
        foreach (var binding in bindings)
        {
            binding.SaveValue();
            binding.Subscribe();
            binding.StateChanged += (sender, args) => apply.Enabled = bindings.Any(b => !b.HasSameValue());
        }

        var history = new TrafficStorer2<string>(100);
        var random = new Random();
        for (var i = 0; i < 5; i++)
        {
            history.Record(new[] { new TrafficItem<string> { ID = @"C:\Apps\browser.exe", In = (ulong)random.Next(100000), Out = (ulong)random.Next(20000) } });
            Thread.Sleep(1000);
        }
        var chart = new TrafficChart { Location = new Point(200, 10), Size = new Size(590, 300) };
        chart.SetData(history.GetSnapshot(TimeUnit.Second, 60));

        var ports = new PortListControl { Location = new Point(10, 320), Size = new Size(180, 170) };
        var link = new SvgLinkLabel
        {
            Text = "Traffic",
            Location = new Point(10, 110),
            Size = new Size(150, 30),
            Padding = new Padding(24, 0, 0, 0),
            SvgMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\"><circle cx=\"8\" cy=\"8\" r=\"7\" fill=\"black\"/></svg>"
        };
        form.Controls.AddRange(new Control[] { decimals, server, apply, chart, ports, link });
        Application.Run(form);
    }
}
