/*
 * Abstract Event base with no members, from which the Adapter*Event classes derive.
 */
namespace Events.Other
{
    public abstract class AdapterEvent : Event
    {
    }
}
