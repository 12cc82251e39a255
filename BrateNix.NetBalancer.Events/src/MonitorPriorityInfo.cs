/*
 * Struct pairing an integer adapter id with an array of PriorityInfo entries.
 */
namespace Events
{
    public struct MonitorPriorityInfo
    {
        public int Adapterid { get; set; }

        public PriorityInfo[] ProcessPriorities { get; set; }
    }
}
