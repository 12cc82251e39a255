using System;
using System.Windows.Forms;

namespace BrateNix.NetBalancer.Tray
{
    /// <summary>
    /// The tray program: its icon, its messages, and the global hotkeys of the service's settings, rules
    /// and filters, checked again every few seconds.
    /// </summary>
    static class Program
    {
        [STAThread]
        private static void Main()
        {
            IpcClient.Connect();
            using (var icon = new NotifyIcon { Icon = ImageLoader.GetTrayIcon(), Text = "NetBalancer", Visible = true })
            {
                var notifier = new TrayNotifier(icon);
                var timer = new Timer { Interval = 5000 };
                timer.Tick += (sender, args) => HotkeyManager.CheckForNewHotkeys(notifier);
                HotkeyManager.CheckForNewHotkeys(notifier);
                timer.Start();
                Application.Run();
            }
        }
    }
}
