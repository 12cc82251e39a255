/*
 * Describes one sensor with a name, an index, a monitor ID, raw and float readings, minimum and
 * maximum values, and a type.
 */
using System;

namespace Events.Hardware
{
    public enum SensorType
    {
        /// <summary>
        /// Each value is a single bit, from 1 &lt;&lt; 8 (256) for Voltage up to 1 &lt;&lt; 19
        /// (524288) for Level. No member is zero, so a default SensorType matches none of them.
        /// </summary>
        Voltage = 1 << 0x08,
        Temperature = 1 << 0x09,
        Fan = 1 << 0x0A,
        Current = 1 << 0x0B,
        Power = 1 << 0x0C,
        FanPwm = 1 << 0x0D,
        PumpPwm = 1 << 0x0E,
        WaterLevel = 1 << 0x0F,
        Position = 1 << 0x10,
        Capacity = 1 << 0x11,
        CaseOpen = 1 << 0x12,
        Level = 1 << 0x13
    }

    public class HardwareSensor
    {
        public string Name { get; set; }
        public int SensorIndex { get; set; }
        public int MonitorID { get; set; }

        public int RawValue { get; set; }
        public float FloatValue { get; set; }

        public float MinValue { get; set; }
        public float MaxValue { get; set; }

        public SensorType Type { get; set; }
    }
}
