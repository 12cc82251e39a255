using System;

/// <summary>
/// Sizes as people read them: "512 B", "1.5 KB", "20 MB"; with bits, "12 Kbit".
/// </summary>
public static class ByteFormatter
{
    private static readonly string[] ByteUnits = { "B", "KB", "MB", "GB", "TB" };
    private static readonly string[] BitUnits = { "bit", "Kbit", "Mbit", "Gbit", "Tbit" };

    public static string ToFileSystemString(ulong bytes, bool bits)
    {
        double value = bits ? bytes * 8d : bytes;
        var units = bits ? BitUnits : ByteUnits;
        var unit = 0;
        while (value >= 1024 && unit < units.Length - 1)
        {
            value /= 1024;
            unit++;
        }
        return string.Format("{0:0.#} {1}", value, units[unit]);
    }
}

/// <summary>
/// The two sizes of file icons.
/// </summary>
public enum IconSize
{
    SmallIcon,
    LargeIcon
}
