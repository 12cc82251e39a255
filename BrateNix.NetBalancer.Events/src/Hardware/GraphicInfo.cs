/*
 * Holds one graphics card's identity, memory, bus, temperature, fan and driver details, and a list
 * of performance levels. Each level pairs its current core, shader and memory figures with the
 * matching stock figures. The constructor sets only PerformanceLevels, so the strings stay null
 * and the numbers zero until they are assigned.
 */
using System;

namespace Events.Hardware
{
    public class GraphicInfo
    {
        public class PerformanceLevel
        {
            public string Name { get; set; }
            public float Core { get; set; }
            public float Shaders { get; set; }
            public float Memory { get; set; }

            /// <summary>
            /// Each Stock value sits beside the current value of the same name within one level, so
            /// both can be read from one entry.
            /// </summary>
            public float StockCore { get; set; }
            public float StockShaders { get; set; }
            public float StockMemory { get; set; }
        }

        public GraphicInfo()
        {
            // An empty array rather than null, so a new instance can be enumerated without a null
            // check.
            PerformanceLevels = new PerformanceLevel[0];
        }

        public string Name { get; set; }
        public string CodeName { get; set; }
        public string Technology { get; set; }
        public int MemorySize { get; set; }
        public string MemoryType { get; set; }
        public int BusWidth { get; set; }
        public PerformanceLevel[] PerformanceLevels { get; set; }
        public int CurrentPerformanceLevel { get; set; }
        public float CoreTemp { get; set; }
        public float ShadersTemp { get; set; }
        public float MemoryTemp { get; set; }
        public int FanSpeed { get; set; }
        public int FanPwm { get; set; }
        public string DriverVersion { get; set; }
        public string DirectXVersion { get; set; }
        public int BusType { get; set; }
        public int MultiVpu { get; set; }
    }
}    
