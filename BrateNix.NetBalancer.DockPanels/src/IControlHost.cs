/*
 * Exposes the Windows Forms control behind a host.
 */
using System.Windows.Forms;

internal interface IControlHost
{
    Control HostControl { get; }
}
