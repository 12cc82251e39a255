/*
 * Names four ways documents can be presented: three docking styles and system MDI.
 */
using BrateNix.NetBalancer.DockPanels.Docking;

namespace BrateNix.NetBalancer.DockPanels.Docking
{
    public enum DocumentStyle
    {
        DockingMdi,
        DockingWindow,
        DockingSdi,
        SystemMdi
    }
}
