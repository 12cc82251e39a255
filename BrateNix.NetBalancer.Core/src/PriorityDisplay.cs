using System;
using BrateNix.NetBalancer.Core.Priorities;

/// <summary>
///     Wrapper class to produce human readable strings from <see cref="PacketPriority" /> enumeration
/// </summary>
public class PriorityDisplay
{
    /// <summary>
    ///     Wraps given <see cref="PacketPriority" /> value
    /// </summary>
    public PriorityDisplay(PacketPriority priority)
    {
        wrappedPriority = priority;
    }

    /// <summary>
    ///     Gets wrapped priority value
    /// </summary>
    public PacketPriority Priority
    {
        get
        {
            return wrappedPriority;
        }
    }

    /// <summary>
    ///     Returns a string that represents the current object.
    /// </summary>
    public override string ToString()
    {
        // Every PacketPriority value needs a case here. A value with no case throws rather than
        // falling back to a generic label, unlike the private Priority.ToString helper, which
        // shows "Unknown".
        switch (Priority)
        {
            case PacketPriority.Custom:
                // Each label passes an English fallback plus a numeric resource id to Localizer.
                // The ids must match the ones used by Priority's private ToString, or the same
                // priority would read differently in the two places.
                return Localizer.Localize("Custom", 0x14B, new object[0]);
            case PacketPriority.Dropped:
                return Localizer.Localize("Dropped", 0x14A, new object[0]);
            case PacketPriority.Delayed:
                return Localizer.Localize("Delayed", 0x141, new object[0]);
            case PacketPriority.Limited:
                return Localizer.Localize("Limited", 0x13E, new object[0]);
            case PacketPriority.Ignored:
                return Localizer.Localize("Ignored", 0x13F, new object[0]);
            case PacketPriority.Blocked:
                return Localizer.Localize("Blocked", 0x140, new object[0]);
            case PacketPriority.High:
                return Localizer.Localize("High", 0x13D, new object[0]);
            case PacketPriority.Normal:
                return Localizer.Localize("Normal", 0x13C, new object[0]);
            case PacketPriority.Low:
                return Localizer.Localize("Low", 0x13B, new object[0]);
            default:
                throw new ApplicationException(string.Format("Priority {0} is not supported.", Priority));
        }
    }

    #region Private fields and constants

    /// <summary>
    ///     Wrapped priority value
    /// </summary>
    private readonly PacketPriority wrappedPriority;

    #endregion
}
