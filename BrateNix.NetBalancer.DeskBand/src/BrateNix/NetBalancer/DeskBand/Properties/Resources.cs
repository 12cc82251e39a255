using System.Drawing;

namespace BrateNix.NetBalancer.DeskBand.Properties
{
    /// <summary>
    /// The band's images. Their files are not in the tree: each is a blank placeholder of its size.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap down => new Bitmap(9, 12);
        internal static Bitmap up => new Bitmap(9, 12);
        internal static Bitmap downSlim => new Bitmap(7, 12);
        internal static Bitmap upSlim => new Bitmap(7, 12);
        internal static Bitmap vpn => new Bitmap(16, 16);
        internal static Bitmap vpn_connecting => new Bitmap(16, 16);
        internal static Bitmap App => new Bitmap(16, 16);
        internal static Bitmap Exit => new Bitmap(16, 16);
        internal static Bitmap bg => new Bitmap(320, 251);
    }
}
