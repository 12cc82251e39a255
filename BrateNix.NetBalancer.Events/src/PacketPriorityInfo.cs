/*
 * The three priority levels are exactly the non-negative values; every other outcome is negative.
 */
namespace Events
{
    public enum PacketPriorityInfo
    {
        Custom = -6,
        Dropped = -5,
        Delayed = -4,
        Limited = -3,
        Ignored = -2,
        Blocked = -1,
        High = 0,
        Normal = 1,
        Low = 2,
    }
}
