/*
 * Gathers one hardware snapshot of processors, mainboard, memory, SPD modules, graphics cards and
 * sensor monitors. The constructor gives each collection an empty array and each single object a
 * new instance, so none of them starts null.
 */
using System;

namespace Events.Hardware
{
    public class HardwareInfo
    {
        public HardwareInfo()
        {
            Processors = new ProcessorInfo[0];
            Mainboard = new MainboardInfo();
            Memory = new MemoryInfo();
            Spds = new SpdInfo[0];
            GraphicCards = new GraphicInfo[0];
            Monitors = new HardwareMonitor[0];
        }

        public ProcessorInfo[] Processors { get; set; }
        public MainboardInfo Mainboard { get; set; }
        public MemoryInfo Memory { get; set; }
        public SpdInfo[] Spds { get; set; }
        public GraphicInfo[] GraphicCards { get; set; }
        public HardwareMonitor[] Monitors { get; set; }
        public int SdkVersion { get; set; }
    }
}
