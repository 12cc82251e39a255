/*
 * Describes one hardware monitor by its name, type and two identifiers, together with the sensors
 * it lists, which start as an empty array.
 */
using System;

namespace Events.Hardware
{
    public enum MonitorType
    {
        /// <summary>
        /// Each member is one distinct bit, from 1 for Lpc up to 1 &lt;&lt; 9, which is 512.
        /// </summary>
        Lpc = 1 << 0x00,
        Cpu = 1 << 0x01,
        Hdd = 1 << 0x02,
        DisplayAdapter = 1 << 0x03,
        Psu = 1 << 0x04,
        Acpi = 1 << 0x05,
        Ram = 1 << 0x06,
        Chassis = 1 << 0x07,
        WaterCooler = 1 << 0x08,
        Batterry = 1 << 0x09
    }

    public class HardwareMonitor
    {
        public HardwareMonitor()
        {
            Sensors = new HardwareSensor[0];
        }

        public string Name { get; set; }
        public MonitorType Type { get; set; }
        public int ID { get; set; }
        public int InternalID { get; set; }
        public HardwareSensor[] Sensors { get; set; }
    }
}
