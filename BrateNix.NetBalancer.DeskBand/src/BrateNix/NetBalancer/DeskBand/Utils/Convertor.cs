using System;
using System.Globalization;

namespace BrateNix.NetBalancer.DeskBand.Utils
{
    /// <summary>
    /// Traffic as the band shows it: "number unit".
    /// </summary>
    public static class Convertor
    {
        /// <summary>
        /// The units the band's rates can be shown in (setting BandTrafficUnits); the first is the default.
        /// </summary>
        public static readonly string[] trafficUnits = { "Bytes", "Bits" };

        /// <summary>
        /// A rate in the unit the band is set to, or, for an amount, in bytes; without decimals the
        /// number is rounded.
        /// </summary>
        public static string ToReadable(this ulong bytes, bool decimals = true, bool amount = false)
        {
            var bits = !amount && BandSM.Get("BandTrafficUnits", trafficUnits[0], true) == trafficUnits[1];
            var parts = ByteFormatter.ToFileSystemString(bytes, bits).Split(' ');
            if (!decimals)
                parts[0] = Math.Round(double.Parse(parts[0], CultureInfo.CurrentCulture)).ToString(CultureInfo.CurrentCulture);
            return parts[0] + " " + parts[1];
        }
    }
}
