/*
 * An Event carrying downloaded and uploaded totals as unsigned 64-bit counts.
 */
namespace Events
{
    public class TotalTrafficEvent : Event
    {
        public ulong Downloaded { get; set; }
        public ulong Uploaded { get; set; }
    }
}
