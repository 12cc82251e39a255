/*
 * Describes one memory module's SPD data: its type, size, bandwidth text, maker and part
 * identifiers, a week and a year, and a list of timing tables. Each table holds one frequency with
 * its timings and voltage.
 */
namespace Events.Hardware
{
    public class SpdInfo
    {
        public class TimingTable
        {
            public int Frequency { get; set; }
            public int CasLatency { get; set; }
            public int RasToCas { get; set; }
            public int RasPrecharge { get; set; }
            public int TRas { get; set; }
            public int TRC { get; set; }
            public int CommandRate { get; set; }
            public float Voltage { get; set; }
        }

        public SpdInfo()
        {
            // An empty array rather than null, so TimingTables can be enumerated on a new
            // instance.
            TimingTables = new TimingTable[0];
        }

        public string MemoryType { get; set; }
        public int ModuleSize { get; set; }
        public string MaxBandwidth { get; set; }
        public string Manufaturer { get; set; }
        public string PartNumber { get; set; }
        public string SerialNumber { get; set; }
        public int Week { get; set; }
        public int Year { get; set; }
        public TimingTable[] TimingTables { get; set; }
    }
}
