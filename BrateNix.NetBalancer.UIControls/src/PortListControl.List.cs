using System.Linq;
using System.Windows.Forms;

public partial class PortListControl
{
    /// <summary>
    /// The known ports, "port information" a line.
    /// </summary>
    private readonly ListBox ports = new ListBox { Dock = DockStyle.Fill };

    public PortListControl()
    {
        ports.Items.AddRange(ReadKnownPorts().Select(p => (object)(p.Port + " " + p.PortInformation)).ToArray());
        Controls.Add(ports);
    }
}
