/*
 * Defines Event payloads that carry data about a machine: an admin command's result, DirectX
 * diagnostic text, hardware details, per-drive space, and an application icon with its hash. Each
 * adds only data properties to the Event base, which supplies identity and timing.
 */
using System;
using Events.Api;
using BrateNix.NetBalancer.Core.Utils;

namespace Events
{
    public class AdminCommandResultEvent : Event
    {
        public int ResultId { get; set; }
        public String Message { get; set; }
        public String Command { get; set; }
    }

    public class DxDiagEvent : Event
    {
        public string DxDiagInfo { get; set; }
    }

    public class HardwareInfoEvent : Event
    {
        public Events.Hardware.HardwareInfo Info { get; set; }
    }

    public class HddsInfoEvent : Event
    {
        public HddInfo[] Drives { get; set; }

        /// <summary>
        /// Drives starts as an empty array rather than null, so an event built without drive data
        /// enumerates as zero drives.
        /// </summary>
        public HddsInfoEvent()
        {
            Drives = new HddInfo[] {};
        }
    }


    public class HddInfo
    {
        public string HddName { get; set; }
        public ulong TotalBytes { get; set; }
        public ulong FreeBytes { get; set; }
    }


    public class IconInfoEvent : Event
    {
        public String IconHash { get; set; }
        public byte[] IconBytes { get; set; }
    }
}
