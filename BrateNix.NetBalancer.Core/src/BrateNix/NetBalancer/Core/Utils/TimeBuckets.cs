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
    public static bool IsSameMinute(DateTime a, DateTime b)
    {
        return IsSameHour(a, b) && a.Minute == b.Minute;
    }

    /// <summary>Same hour</summary>
    public static bool IsSameHour(DateTime a, DateTime b)
    {
        return IsSameDay(a, b) && a.Hour == b.Hour;
    }

    /// <summary>Same day</summary>
    public static bool IsSameDay(DateTime a, DateTime b)
    {
        return a.Date == b.Date;
    }

    /// <summary>Same month</summary>
    public static bool IsSameMonth(DateTime a, DateTime b)
    {
        return a.Year == b.Year && a.Month == b.Month;
    }

    /// <summary>The start of the minute</summary>
    public static DateTime GetMinuteStart(DateTime time)
    {
        return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
    }

    /// <summary>The start of the hour</summary>
    public static DateTime GetHourStart(DateTime time)
    {
        return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);
    }
}
