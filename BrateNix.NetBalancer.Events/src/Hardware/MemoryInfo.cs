/*
 * Describes the installed memory by type, channels, size, frequency and timings. DramFrequency and
 * CasLatency are floats, while the other timings are whole numbers.
 */
using System;

namespace Events.Hardware
{
    public class MemoryInfo
    {
        public string Type { get; set; }
        public int Channels { get; set; }
        public int Size { get; set; }
        public float DramFrequency { get; set; }
        public float CasLatency { get; set; }
        public int RasToCasDelay { get; set; }
        public int RasPrecharge { get; set; }
        public int CycleTime { get; set; }
        public int CommandRate { get; set; }
        public int RowToColumn { get; set; }
    }
}
