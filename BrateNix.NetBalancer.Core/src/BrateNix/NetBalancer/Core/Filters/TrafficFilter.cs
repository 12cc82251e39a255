using System;

namespace BrateNix.NetBalancer.Core.Filters
{
    /// <summary>
    /// A filter loaded into the driver's filter table; the fields are those of Events.FilterInfo.
    /// Direction and Action take the driver's values.
    /// </summary>
    [Serializable]
    public class TrafficFilter
    {
        public TrafficFilter()
        {
            Id = Guid.NewGuid();
            Enabled = true;
        }

        public Guid Id { get; set; }
        public int? Adapter { get; set; }
        public uint Direction { get; set; }
        public uint Action { get; set; }
        public EthernetFilter EthernetFilter { get; set; }
        public NetworkFilter NetworkFilter { get; set; }
        public TransportFilter TransportFilter { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        /// <summary>The tray's global hotkey that turns the filter on and off.</summary>
        public string Hotkey { get; set; }
        public int[] Time { get; set; }
        public bool[] DayWeek { get; set; }
        public bool[] DayMonth { get; set; }
        public bool[] Month { get; set; }
    }

    [Serializable]
    public class EthernetFilter
    {
        public byte[] SourceMac { get; set; }
        public byte[] DestinationMac { get; set; }
        public ushort? Protocol { get; set; }
    }

    [Serializable]
    public class NetworkFilter
    {
        public string SourceAddress { get; set; }
        public string SourceMask { get; set; }
        public string DestAddress { get; set; }
        public string DestMask { get; set; }
        public byte? Protocol { get; set; }
    }

    /// <summary>
    /// Port ranges are pairs: low, high.
    /// </summary>
    [Serializable]
    public class TransportFilter
    {
        public ushort[] SrcPortRange { get; set; }
        public ushort[] DestPortRange { get; set; }
    }

    /// <summary>
    /// How many packets and bytes a filter has taken.
    /// </summary>
    [Serializable]
    public class FilterStats
    {
        public Guid Id { get; set; }
        public ulong Packets { get; set; }
        public ulong Bytes { get; set; }
    }
}
