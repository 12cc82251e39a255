/*
 * Describes processors through three parts: a manufacturer enum, per-core speed, multiplier and
 * temperature sensor, and a ProcessorInfo holding identification, family and model fields, caches,
 * cores and feature flags. The constructor fills Caches and Cores with empty arrays. Instructions
 * is not set there and starts null. LogoName is the only computed member.
 */
using System;

namespace Events.Hardware
{
    public enum ProcessorManufacturer
    {
        /// <summary>
        /// Unknown is zero, so a new ProcessorInfo reports Unknown until Manufacturer is assigned.
        /// </summary>
        Unknown = 0,
        Intel,
        Amd,
        Cyrix,
        Via,
        Transmeta
    }

    public class ProcessorCore
    {
        public int Number { get; set; }
        public float Speed { get; set; }
        public float Multiplier { get; set; }
        public HardwareSensor TempSensor { get; set; }
    }

    public class ProcessorInfo
    {
        public ProcessorInfo()
        {
            Caches = new CacheInfo[0];
            Cores = new ProcessorCore[0];
        }

        public uint ID { get; set; }
        public string LogoName
        {
            get
            {
                // Computed again on every read from the current ID through ProcessorLogo and
                // lowercased with the invariant culture, so the result does not depend on the
                // current locale; nothing is cached.
                return ProcessorLogo.GetLogoName(ID).ToLowerInvariant();
            }
        }
        public string Name { get; set; }
        public string CodeName { get; set; }
        public string Package { get; set; }
        public float Technology { get; set; }
        public string TechnologyUnit { get; set; }
        public float CoreVoltage { get; set; }
        public string Specification { get; set; }
        public int Family { get; set; }
        public int Model { get; set; }
        public int Stepping { get; set; }
        public int ExtFamily { get; set; }
        public int ExtModel { get; set; }
        public string Revision { get; set; }
        public string[] Instructions { get; set; }
        public ProcessorCore[] Cores { get; set; }
        public float BusSpeed { get; set; }
        public float QpiLink { get; set; }
        public int MaxCacheLevel { get; set; }
        public CacheInfo[] Caches { get; set; }
        public int Threads { get; set; }
        public bool HTSupported { get; set; }
        public bool HTEnabled { get; set; }
        public bool VTSupported { get; set; }
        public bool VTEnabled { get; set; }
        public int StockClockFrequency { get; set; }
        public int StockBusFrequency { get; set; }
        public ProcessorManufacturer Manufacturer { get; set; }
    }
}
