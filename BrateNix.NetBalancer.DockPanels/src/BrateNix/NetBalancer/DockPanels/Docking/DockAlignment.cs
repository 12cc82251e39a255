/*
 * Names the four edges a docked item can align against.
 */
using BrateNix.NetBalancer.DockPanels.Docking;
using System.Windows.Forms;

namespace BrateNix.NetBalancer.DockPanels.Docking
{
    public enum DockAlignment
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
