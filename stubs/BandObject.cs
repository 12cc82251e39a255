// Stand-in for the shell's desk band base class. Explorer loads a band through COM and hosts it in the
// taskbar (IDeskBand, IObjectWithSite, IPersistStream and its registration); that host is not rebuilt
// here. This is a plain UserControl with the members DeskBand uses, so that any Form can host the band.
using System;
using System.Windows.Forms;

namespace BrateNix.NetBalancer.DeskBand
{
    public class BandObject : UserControl
    {
        /// <summary>Set by a host that runs the band outside Explorer.</summary>
        protected bool debug;

        protected static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }
}
