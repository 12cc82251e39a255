using System;

/// <summary>
/// Compares and truncates times to the periods of the traffic history.
/// </summary>
public static class TimeBuckets
{
    /// <summary>The start of the second</summary>
    public static DateTime GetBucketStart(DateTime time)
    {
        return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
    }

    /// <summary>Same minute</summary>
    public static bool bxi(DateTime a, DateTime b)
    {
        return bxj(a, b) && a.Minute == b.Minute;
    }

    /// <summary>Same hour</summary>
    public static bool bxj(DateTime a, DateTime b)
    {
        return bxk(a, b) && a.Hour == b.Hour;
    }

    /// <summary>Same day</summary>
    public static bool bxk(DateTime a, DateTime b)
    {
        return a.Date == b.Date;
    }

    /// <summary>Same month</summary>
    public static bool bxl(DateTime a, DateTime b)
    {
        return a.Year == b.Year && a.Month == b.Month;
    }

    /// <summary>The start of the minute</summary>
    public static DateTime bxm(DateTime time)
    {
        return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
    }

    /// <summary>The start of the hour</summary>
    public static DateTime bxo(DateTime time)
    {
        return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);
    }
}
