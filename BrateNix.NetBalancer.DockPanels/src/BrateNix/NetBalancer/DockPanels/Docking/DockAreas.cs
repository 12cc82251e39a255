/*
 * Each member is a separate power of two, so allowed placements combine with bitwise OR; for
 * example, DockLeft | Document gives 34.
 */
using System;
using BrateNix.NetBalancer.DockPanels.Docking;
using System.ComponentModel;
using System.Drawing.Design;

namespace BrateNix.NetBalancer.DockPanels.Docking
{
    [Serializable, Editor(typeof(DockAreasEditor), typeof(UITypeEditor)), Flags]
    public enum DockAreas
    {
        Float = 1,
        DockLeft = 2,
        DockRight = 4,
        DockTop = 8,
        DockBottom = 16,
        Document = 32
    }
}
