/*
 * An Event describing the operating system, processor, CPU speed and framework versions. The
 * constructor gives NetFramework an empty array and leaves the strings null until they are
 * assigned.
 */
namespace Events
{
    public class NetFrameworkInfo
    {
        public string Version { get; set; }
    }

    public class SystemInfoEvent : Event
    {
        public string OsName { get; set; }
        public string OsVersion { get; set; }
        public int OsBits { get; set; }
        public string Processor { get; set; }
        public NetFrameworkInfo[] NetFramework { get; set; }
        public uint CpuMhz { get; set; }
        /// <summary>
        /// A framework version held as an int, while CurrentFramework holds its framework as a
        /// string.
        /// </summary>
        public int AppRunOnFrameworkVersion { get; set; }
        public string CurrentFramework { get; set; }

        public SystemInfoEvent()
        {
            NetFramework = new NetFrameworkInfo[0];
        }
    }
}
