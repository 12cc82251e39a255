using System.Windows.Forms;

/// <summary>
/// Shows the tray's messages as balloon tips of its notify icon.
/// </summary>
class TrayNotifier
{
    private readonly NotifyIcon icon;

    public TrayNotifier(NotifyIcon icon)
    {
        this.icon = icon;
    }

    public void ShowToolTip(string caption, string message, ToolTipIcon tipIcon = ToolTipIcon.Info)
    {
        icon.BalloonTipTitle = caption;
        icon.BalloonTipText = message;
        icon.BalloonTipIcon = tipIcon;
        icon.ShowBalloonTip(3000);
    }
}
