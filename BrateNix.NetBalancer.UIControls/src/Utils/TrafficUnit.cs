using System;
using System.Drawing;
using System.Xml.Serialization;

namespace BrateNix.NetBalancer
{
    /// <summary>
    /// The unit traffic is shown in.
    /// </summary>
    public enum TrafficUnit
    {
        Bytes,
        KBytes,
        MBytes,
        Bits,
        KBits,
        MBits
    }

    /// <summary>
    /// Traffic in the unit of the setting TrafficUnits.
    /// </summary>
    public static class TrafficUnits
    {
        private static readonly string[] Names = { "B", "KB", "MB", "bit", "Kbit", "Mbit" };

        private static TrafficUnit Current => RegistrySettings.GetValue("TrafficUnits", TrafficUnit.KBytes);

        public static string Name(TrafficUnit unit) => Names[(int)unit];

        /// <summary>An amount of bytes, readable: in bits when the unit is one of bits.</summary>
        public static string Format(long bytes) => ByteFormatter.ToFileSystemString((ulong)Math.Max(bytes, 0), Current >= TrafficUnit.Bits);

        /// <summary>An amount of bytes in the unit.</summary>
        public static double ToUnit(double bytes) =>
            (Current >= TrafficUnit.Bits ? bytes * 8 : bytes) / Math.Pow(1024, (int)Current % 3);
    }

    /// <summary>
    /// A Color as XmlSerializer writes and reads it: its ARGB value.
    /// </summary>
    public class XmlColor
    {
        [XmlAttribute]
        public int Argb { get; set; }

        public static implicit operator Color(XmlColor color) => Color.FromArgb(color.Argb);

        public static implicit operator XmlColor(Color color) => new XmlColor { Argb = color.ToArgb() };
    }
}
