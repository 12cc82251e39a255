// Stand-in for Explorer's taskbar, which loads the desk band through COM and hosts it. This example does
// that part and no more: it puts the band into a plain window; hovering the band pops up its traffic
// window, right-clicking opens its menu.
using System.Drawing;
using System.Windows.Forms;
using BrateNix.NetBalancer.DeskBand;

internal static class BandHost
{
    [System.STAThread]
    private static void Main()
    {
        var taskbar = new Form { Text = "NetBalancer", ClientSize = new Size(120, 40) };
        taskbar.Controls.Add(new DeskBand(true) { Dock = DockStyle.Fill });
        Application.Run(taskbar);
    }
}
