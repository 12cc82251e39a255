using System;
using System.Xml.Serialization;
using BrateNix.NetBalancer.Core.Priorities;
using Newtonsoft.Json;

namespace BrateNix.NetBalancer.Core.Rules
{
    /// <summary>
    /// A traffic rule: which packets it takes (an empty field takes any) and the priority it gives
    /// them; the fields are those of Events.RuleInfo.
    /// </summary>
    [Serializable]
    public class TrafficRule
    {
        private string processName;

        // Parsed address ranges of LocalIp and RemoteIp, kept by RuleMatcher
        [XmlIgnore, JsonIgnore, NonSerialized]
        public IpRange[] localRangeCache;

        [XmlIgnore, JsonIgnore, NonSerialized]
        public IpRange[] remoteRangeCache;

        [XmlIgnore, JsonIgnore]
        public string processNameLower;

        public TrafficRule()
        {
            Id = Guid.NewGuid();
            Enabled = true;
            Priority = new Priority();
            Condition = new TrafficRuleCondition();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        /// <summary>The tray's global hotkey that turns the rule on and off.</summary>
        public string Hotkey { get; set; }
        public int? AdapterId { get; set; }
        public string Ssid { get; set; }

        public string ProcessName
        {
            get { return processName; }
            set
            {
                processName = value;
                processNameLower = string.IsNullOrEmpty(value) ? null : value.ToLowerInvariant();
            }
        }

        public string CommandLine { get; set; }
        public string Pid { get; set; }
        public string FilterId { get; set; }
        public string LocalIp { get; set; }
        public string LocalPort { get; set; }
        public string RemoteIp { get; set; }
        public string RemotePort { get; set; }

        /// <summary>RemoteIp holds host names, not addresses</summary>
        public bool IsDns { get; set; }

        public byte? Protocol { get; set; }

        /// <summary>Application protocols as the packet engine detects them</summary>
        public ushort[] AppProtocols { get; set; }

        public Priority Priority { get; set; }
        public byte? Dscp { get; set; }
        public int[] Time { get; set; }
        public bool[] DayWeek { get; set; }
        public bool[] DayMonth { get; set; }
        public bool[] Month { get; set; }
        public TrafficRuleCondition Condition { get; set; }
        public string Url { get; set; }
        public string User { get; set; }
        public string CountryCode { get; set; }
        public Guid[] BlockLists { get; set; }

        [XmlIgnore]
        public ulong Packets { get; set; }

        [XmlIgnore]
        public DateTime? LastActiveAt { get; set; }
    }

    /// <summary>
    /// The units of a rule condition's quantity; the values are those of Events.ConditionTrafficUnit.
    /// </summary>
    public enum TrafficUnit
    {
        Byte = 0,
        KB,
        MB,
        GB,
        TB,
        Bit,
        Kbit,
        Mbit,
        Gbit,
        Tbit
    }
}
