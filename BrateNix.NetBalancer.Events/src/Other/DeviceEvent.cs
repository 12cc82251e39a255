/*
 * Abstract Event base with no members, from which the Device*Event classes derive.
 */
namespace Events.Other
{
    public abstract class DeviceEvent : Event
    {
    }
}
