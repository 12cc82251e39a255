namespace BrateNix.NetBalancer.Core.Priorities
{
    /// <summary>
    /// How a packet is treated; the values are those of Events.PacketPriorityInfo.
    /// </summary>
    public enum PacketPriority
    {
        Custom = -6,
        Dropped = -5,
        Delayed = -4,
        Limited = -3,
        Ignored = -2,
        Blocked = -1,
        High = 0,
        Normal = 1,
        Low = 2
    }
}
