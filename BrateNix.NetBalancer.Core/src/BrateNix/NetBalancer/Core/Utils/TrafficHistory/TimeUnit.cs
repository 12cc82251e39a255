namespace BrateNix.NetBalancer.Core.Utils.TrafficHistory
{
    /// <summary>
    /// The periods of the traffic history, finest first; the values are those of
    /// Events.ConditionTimeUnit.
    /// </summary>
    public enum TimeUnit
    {
        Second = 0,
        Minute,
        Hour,
        Day,
        Month
    }
}
