/*
 * Abstract, member-less Event base from which both IP change events derive.
 */
namespace Events.Other
{
    public abstract class IpEvent : Event
    {
    }
}
