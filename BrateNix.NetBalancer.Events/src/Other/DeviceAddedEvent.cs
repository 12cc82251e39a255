/*
 * DeviceEvent subtype with no members, so receivers tell it apart only by type.
 */
namespace Events.Other
{
    public class DeviceAddedEvent : DeviceEvent
    {
    }
}
