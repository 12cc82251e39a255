/*
 * Data contracts for a monitoring and traffic-shaping protocol: Event subclasses grouped by topic
 * (monitors, adapters, connections, traffic data, filters, IPs, loads, processes, rules,
 * priorities, service, settings, sync), a Reply hierarchy split into OkReply and NotOkReply
 * branches, and EventsReport, which wraps an array of Event with sender identity and time. Almost
 * every type is plain auto-properties. Logic lives in a few constructors that seed defaults, and
 * in PriorityInfo's value equality and hash code. Receivers tell many messages apart by runtime
 * type alone, because many subclasses add no fields.
 */
using System;
using System.Reflection;

namespace Events
{
    #region Monitors
    /// <summary>
    /// Root of the start/stop monitor family. Start subclasses for connections, processes,
    /// priorities, rules and filters carry arrays of those items. Every Stop subclass is empty, so
    /// the type alone says which monitor ends.
    /// </summary>
    public class MonitorEvent : Event
    {
    }
    
    /// <summary>
    /// The Urls, Icons and CpuLoads start variants add no fields, so their type is the whole
    /// message.
    /// </summary>
    public class MonitorStartEvent : MonitorEvent
    {
    }

    public class MonitorStopEvent : MonitorEvent
    {
    }

    public class MonitorStartConnectionEvent : MonitorStartEvent
    {
        /// <summary>
        /// No constructor sets this array, so it is null until assigned; readers should check
        /// before iterating.
        /// </summary>
        public ConnectionInfo[] Connections { get; set; }
    }

    public class MonitorStopConnectionEvent : MonitorStopEvent
    {
    }

    public class MonitorStartProcessEvent : MonitorStartEvent
    {
        public ProcessInfo[] Processes { get; set; }
    }

    public class MonitorStopProcessEvent : MonitorStopEvent
    {
    }

    public class MonitorStartPriorityEvent : MonitorStartEvent
    {
        /// <summary>
        /// DefaultPriority is the fallback. Each entry in Priorities is an AppPriorityInfo, which
        /// adds an optional adapter and an executable path to the inherited PriorityInfo fields.
        /// </summary>
        public PriorityInfo DefaultPriority { get; set; }
        public AppPriorityInfo[] Priorities { get; set; }
    }

    public class MonitorStopPriorityEvent : MonitorStopEvent
    {
    }

    public class MonitorStartRulesEvent : MonitorStartEvent
    {
        public RuleInfo[] Rules { get; set; }
    }

    public class MonitorStopRulesEvent : MonitorStopEvent
    {
    }

    public class MonitorStartFiltersEvent : MonitorStartEvent
    {
        public FilterInfo[] Filters { get; set; }
    }

    public class MonitorStopFiltersEvent : MonitorStopEvent
    {
    }

    public class MonitorStartUrlsEvent : MonitorStartEvent
    {
    }

    public class MonitorStopUrlsEvent : MonitorStopEvent
    {
    }

    public class MonitorStartIconsEvent : MonitorStartEvent
    {
    }

    public class MonitorStopIconsEvent : MonitorStopEvent
    {
    }

    public class MonitorStartCpuLoadsEvent : MonitorStartEvent
    {
    }

    public class MonitorStopCpuLoadsEvent : MonitorStopEvent
    {
    }
    #endregion Monitors

    #region Network adapter
    /// <summary>
    /// Carries the full set of adapters as one array, not one event per adapter.
    /// </summary>
    public class NetworkAdapterEvent : Event
    {
        public NetworkAdapterInfo[] NetworkAdapters { get; set; }
    }

    /// <summary>
    /// ID is a signed int while Order is unsigned. The nested GroupRole and
    /// NetworkPrioritiesFileSettings objects stay null unless assigned, so readers must check them
    /// before use.
    /// </summary>
    public class NetworkAdapterInfo
    {
        public int ID { get; set; }
        public uint Order { get; set; }
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string Mac { get; set; }
        public string Mode { get; set; }
        /// <summary>
        /// Stored as ushort, so any MTU above 65535 cannot be represented.
        /// </summary>
        public ushort Mtu { get; set; }
        public bool IsMonitored { get; set; }
        public string GroupName { get; set; }
        public bool AcceptPrioritiesFromGroup { get; set; }
        public bool SendPrioritiesToGroup { get; set; }
        public int SendPrioritiesToGroupInterval { get; set; }
        public GroupRoleInfo GroupRole { get; set; }
        public string GroupServer { get; set; }
        public NetworkPrioritiesFileSettingsInfo NetworkPrioritiesFileSettings { get; set; }
        public string Ssid { get; set; }
        public int GroupRefresh { get; set; }
    }

    /// <summary>
    /// Has the same shape as the priority-file options in SettingsInfo but no defaults of its own:
    /// a new instance has a null path, loading off and an interval of 0.
    /// </summary>
    public class NetworkPrioritiesFileSettingsInfo
    {
        public string NetworkPrioritiesFile { get; set; }
        public bool IsLoadPrioritiesFromFile { get; set; }
        public int LoadPrioritiesInterval { get; set; }
    }
    #endregion Network adapter

    #region Reply
    /// <summary>
    /// Subclasses signal the outcome by type. Some add one number or exception text; Message and
    /// Commands are shared by all.
    /// </summary>
    public abstract class Reply
    {
        public string Message { get; set; }
        public Command[] Commands { get; set; }

        protected Reply()
        {
            // Seeds an empty array so code looping over Commands works on a fresh reply without a
            // null check, though a caller or serializer can still set it to null.
            Commands = new Command[0];
        }
    }

    public class NotOkReply : Reply
    {
        /// <summary>
        /// Leaves Message null; the overload below is the only constructor here that fills it.
        /// </summary>
        public NotOkReply()
        {
        }

        public NotOkReply(string message)
        {
            Message = message;
        }
    }

    public class NotActivatedReply : NotOkReply
    {
        /// <summary>
        /// Declares only a parameterless constructor, so unlike NotOkReply it cannot take a message
        /// at construction; set Message through the property instead.
        /// </summary>
        public NotActivatedReply()
        {
        }
    }

    public class NotAuthReply : NotOkReply
    {
        /// <summary>
        /// Same as NotActivatedReply: no message constructor, so Message starts null.
        /// </summary>
        public NotAuthReply()
        {
        }
    }

    public class UserBanned : NotOkReply
    {
        /// <summary>
        /// Parameterless only; Message starts null.
        /// </summary>
        public UserBanned()
        {
        }
    }

    public class TooManyElementsReply : NotOkReply
    {
        /// <summary>
        /// Same property name as on MaxElementsChanged. This one arrives on the failure branch,
        /// that one on the success branch.
        /// </summary>
        public int MaxEventsAllowed { get; set; }
    }

    public class TooFrequentlyReportingReply : NotOkReply
    {
        /// <summary>
        /// The limit travels as an int; its unit is not fixed by this type.
        /// </summary>
        public int IntervalNotLessThat { get; set; }
    }

    public class ExceptionReply : NotOkReply
    {
        /// <summary>
        /// The exception crosses the wire as two strings, so the receiver gets text and never an
        /// exception object it could rethrow.
        /// </summary>
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
    }

    /// <summary>
    /// Adds nothing to ExceptionReply, so only the runtime type marks the error as serious.
    /// </summary>
    public class SeriousErrorReply : ExceptionReply
    {
    }
    #endregion Reply

    #region Ping
    public class PingEvent : Event
    {
        /// <summary>
        /// A count reported with each ping; a new PingEvent starts it at 0.
        /// </summary>
        public int QueuedEventCount { get; set; }
    }
    #endregion Ping

    /// <summary>
    /// Identifies an executable by the 64-bit value in ExeNameCrc, not by name. Its PriorityInfo is
    /// also marked Serializable, so the pair can go through runtime serialization together.
    /// </summary>
    [Serializable]
    public class PredefinedPriority
    {
        public long ExeNameCrc { get; set; }
        public PriorityInfo Priority { get; set; }
    }

    public class PriorityChangedEvent : Event
    {
        /// <summary>
        /// A non-nullable int here, whereas AppPriorityInfo.AdapterId is nullable; this event
        /// always names one adapter.
        /// </summary>
        public int AdapterId { get; set; }
        public PriorityInfo DefaultPriority { get; set; }
        public AppPriorityInfo[] Priorities { get; set; }
    }

    public class RamInfoEvent : Event
    {
        /// <summary>
        /// Both counts are ulong; a new instance reports 0 for each.
        /// </summary>
        public ulong TotalPhysicalMemory { get; set; }
        public ulong AvailablePhysicalMemory { get; set; }
    }

    #region Reply
    public class OkReply : Reply
    {
    }

    public class MaxElementsChanged : OkReply
    {
        /// <summary>
        /// Success-side counterpart of TooManyElementsReply's MaxEventsAllowed.
        /// </summary>
        public int MaxEventsAllowed { get; set; }
    }

    #region Ping
    /// <summary>
    /// No fields; the type alone acknowledges a ping.
    /// </summary>
    public class PingReply : OkReply
    {
    }
    #endregion Ping

    #endregion Reply

    #region Connection
    /// <summary>
    /// Abstract, so only the opened and closed variants can be created.
    /// </summary>
    public abstract class ConnectionEvent : Event
    {
    }

    public class ConnectionOpenedEvent : ConnectionEvent
    {
        public ConnectionInfo Connection { get; set; }
    }

    public class ConnectionClosedEvent : ConnectionEvent
    {
        /// <summary>
        /// Identifies the closed connection by Guid alone; the full record travels only in
        /// ConnectionInfo.
        /// </summary>
        public Guid ConnectionId { get; set; }
    }

    /// <summary>
    /// Holds two process identifiers: ProcessId is a Guid and Pid is the long numeric id. Addresses
    /// are byte arrays whose length this type does not fix.
    /// </summary>
    public class ConnectionInfo
    {
        // Unique Id of connection
        public Guid Id { get; set; }

        // Connection protocol
        public NetworkProtocol Protocol { get; set; }

        // Unique Id of process
        public Guid ProcessId { get; set; }

        // pid of process
        public long Pid { get; set; }

        // Local and Remote addresses and ports
        public byte[] LocalAddress { get; set; }
        /// <summary>
        /// Ports are int, although valid port numbers fit in 0 to 65535; nothing here checks the
        /// range.
        /// </summary>
        public int LocalPort { get; set; }
        public byte[] RemoteAddress { get; set; }
        public int RemotePort { get; set; }

        // Connection state
        public State State { get; set; }
    }
    #endregion Connection

    #region Report
    [Obfuscation]
    public class EventsReport
    {
        /// <summary>
        /// Carries the sender's identity. Events is typed as the base Event, so each element can be
        /// any Event subclass in this file, and a serializer must keep each element's concrete type
        /// to round-trip it.
        /// </summary>
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public string PasswordHash2 { get; set; }
        public Guid MachineId { get; set; }
        public string MachineName { get; set; }
        public int AppVersion { get; set; }
        public Event[] Events { get; set; }
        public DateTime UtcTime { get; set; }

        /// <summary>
        /// Same flag name as on SyncSettingsEvent, but carried on the report itself.
        /// </summary>
        public bool IsReportingIcons { get; set; }
    }
    #endregion Report

    #region Data
    /// <summary>
    /// Abstract base for traffic data. FilterDataEvent below derives from Event directly, so code
    /// that selects DataEvent instances will not see filter data.
    /// </summary>
    public abstract class DataEvent : Event
    {
    }

    /// <summary>
    /// Not abstract and adds no fields; its subclasses each carry one per-adapter record.
    /// </summary>
    public class AdapterDataEvent : DataEvent
    {
    }

    /// <summary>
    /// Connection, path, protocol and pid events each carry a single record, while the rule and
    /// filter data events carry arrays.
    /// </summary>
    public class ConnectionDataEvent : AdapterDataEvent
    {
        public ConnectionData Data { get; set; }
    }
    
    public class RuleDataEvent : DataEvent
    {
        public RuleData[] Data { get; set; }
    }
    
    /// <summary>
    /// Derives from Event, not DataEvent, unlike the other data events.
    /// </summary>
    public class FilterDataEvent : Event
    {
        public FilterData[] Data { get; set; }
    }

    public class PathDataEvent : AdapterDataEvent
    {
        public PathData Data { get; set; }
    }

    public class ProtocolDataEvent : AdapterDataEvent
    {
        public ProtocolData Data { get; set; }
    }

    public class PidDataEvent : AdapterDataEvent
    {
        public PidData Data { get; set; }
    }

    /// <summary>
    /// Base for per-adapter and per-rule traffic records. Counters are ulong, so they cannot go
    /// negative, and a new instance starts at 0.
    /// </summary>
    public class DataInfo
    {
        // Packets Information
        public ulong Downloaded { get; set; }

        public ulong Uploaded { get; set; }

        // Resolution in seconds
        public uint TimeResolution { get; set; }
    }

    /// <summary>
    /// Adds the adapter id to DataInfo; RuleData skips this level and has no adapter.
    /// </summary>
    public class AdapterData : DataInfo
    {
        // Adapter Id
        public int AdapterId { get; set; }
    }

    public class PathData : AdapterData
    {
        // Process Path
        public string Path { get; set; }

        /// <summary>
        /// String form, the same as ProcessInfo.IconHash, so the two can be compared directly.
        /// </summary>
        public string IconHash { get; set; }
    }

    public class PidData : AdapterData
    {
        // Process pid
        public long Pid { get; set; }
    }

    public class ProtocolData : AdapterData
    {
        // Transport protocol
        public ushort Protocol { get; set; }
    }

    /// <summary>
    /// The only data record with its own timestamp; the others carry just a resolution.
    /// </summary>
    public class ConnectionData : AdapterData
    {
        // Time of event
        public DateTime Time { get; set; }

        // Connection Id
        public Guid ConnId { get; set; }

        // Process Id
        public Guid ProcId { get; set; }
    }

    /// <summary>
    /// Does not inherit DataInfo: it counts packets and bytes with no download/upload split.
    /// </summary>
    public class FilterData
    {
        // Packets Information
        public ulong Packets { get; set; }

        public ulong Bytes { get; set; }

        // Filter Id
        public Guid FilterId { get; set; }

        // Resolution in seconds
        public uint TimeResolution { get; set; }
    }

    /// <summary>
    /// Inherits the download/upload split and resolution but no adapter id.
    /// </summary>
    public class RuleData : DataInfo
    {
        // Rule Id
        public Guid RuleId { get; set; }
    }
    #endregion Data

    #region Filter
    public class FiltersChangedEvent : Event
    {
        /// <summary>
        /// Sends the whole filter list as one array.
        /// </summary>
        public FilterInfo[] Filters { get; set; }
    }

    /// <summary>
    /// A null Adapter means no adapter is given. Direction and Action are raw uint codes. The
    /// nested ethernet, network and transport filters are each null unless set.
    /// </summary>
    public class FilterInfo
    {
        public Guid Id { get; set; }
        public int? Adapter { get; set; }
        public uint Direction { get; set; }
        public uint Action { get; set; }
        public EthernetFilterInfo EthernetFilter { get; set; }
        public NetworkFilterInfo NetworkFilter { get; set; }
        public TransportFilterInfo TransportFilter { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Same four schedule arrays as RuleInfo. Nothing here fixes their lengths, so senders and
        /// readers must agree on them.
        /// </summary>
        public int[] Time { get; set; }
        public bool[] DayWeek { get; set; }
        public bool[] DayMonth { get; set; }
        public bool[] Month { get; set; }
    }

    public class EthernetFilterInfo
    {
        /// <summary>
        /// MAC addresses are raw bytes, while NetworkFilterInfo holds IP addresses as strings.
        /// </summary>
        public byte[] SourceMac { get; set; }
        public byte[] DestinationMac { get; set; }
        /// <summary>
        /// Nullable, so null is distinct from protocol value 0.
        /// </summary>
        public ushort? Protocol { get; set; }
    }

    public class NetworkFilterInfo
    {
        /// <summary>
        /// Addresses and masks are strings that must be parsed before matching; ConnectionInfo
        /// holds its addresses as bytes.
        /// </summary>
        public string SourceAddress { get; set; }
        public string SourceMask { get; set; }
        public string DestAddress { get; set; }
        public string DestMask { get; set; }
        public byte? Protocol { get; set; }
    }

    public class TransportFilterInfo
    {
        /// <summary>
        /// Each range is a ushort array whose length the type does not enforce.
        /// </summary>
        public ushort[] SrcPortRange { get; set; }
        public ushort[] DestPortRange { get; set; }
    }
    #endregion Filter

    #region Ips
    public abstract class IpEvent : Event
    {
    }

    /// <summary>
    /// Marked obsolete, with a single IPv4 string; InternalIpChangedEvent carries arrays for both
    /// address families.
    /// </summary>
    [Obsolete]
    public class ExternalIpChangedEvent : IpEvent
    {
        public string IpV4 { get; set; }
    }

    public class InternalIpChangedEvent : IpEvent
    {
        public string[] IpV4 { get; set; }
        public string[] IpV6 { get; set; }

        public InternalIpChangedEvent()
        {
            // Both properties share one empty array instance. That is harmless because a
            // zero-length array holds nothing to change, and assigning either property later does
            // not touch the other.
            IpV4 = IpV6 = new string[0];
        }
    }
    #endregion Ips


    #region Loads
    public abstract class LoadEvent : Event
    {
    }

    /// <summary>
    /// Load is a double; its range is not constrained here.
    /// </summary>
    public class CpuLoadEvent : LoadEvent
    {
        public double Load { get; set; }
    }

    public class ProcessCpuLoadEvent : LoadEvent
    {
        /// <summary>
        /// One LoadData per process sample, each with its own time.
        /// </summary>
        public LoadData[] Loads { get; set; }
    }

    /// <summary>
    /// Disk and memory load events carry no fields of their own.
    /// </summary>
    public class DiskLoadEvent : LoadEvent
    {
    }

    public class MemoryLoadEvent : LoadEvent
    {
    }

    public class LoadData
    {
        /// <summary>
        /// Guid process id plus numeric Pid, the same pairing as in ConnectionInfo.
        /// </summary>
        public Guid ProcessId { get; set; }

        public long Pid { get; set; }

        public double Load { get; set; }

        public DateTime Time { get; set; }
    }
    #endregion Loads


    #region Process
    public abstract class ProcessEvent : Event
    {
        /// <summary>
        /// Shared by ProcessStarted and ProcessExited, which add nothing, so the event's type says
        /// which transition happened.
        /// </summary>
        public ProcessInfo Process { get; set; }
    }

    public class ProcessStarted : ProcessEvent
    {
    }

    public class ProcessExited : ProcessEvent
    {
    }

    /// <summary>
    /// Id is the Guid, but ProcessId here is the long numeric id. In ConnectionInfo and LoadData, a
    /// property named ProcessId is the Guid and Pid is the number.
    /// </summary>
    public class ProcessInfo
    {
        public Guid Id { get; set; }
        public string CommandLine { get; set; }
        public DateTime StartedAt { get; set; }

        // process id
        public long ProcessId { get; set; }

        public string Path { get; set; }

        public string ExeName { get; set; }

        public string IconHash { get; set; }

        public VersionInfo Version { get; set; }

        /// <summary>
        /// Numeric like ProcessId, with no parent Guid.
        /// </summary>
        public long ParentPid { get; set; }

        // Process owner
        public string User { get; set; }
    }

    /// <summary>
    /// Serializable, so it can be stored alongside PriorityInfo-style records.
    /// </summary>
    [Serializable]
    public class VersionInfo
    {
        public string FileName { get; set; }
        public string CompanyName { get; set; }
        public string FileDescription { get; set; }
        public string FileVersion { get; set; }
        public string InternalName { get; set; }
        public string LegalCopyright { get; set; }
        public string OriginalFilename { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string Comments { get; set; }
        public string LegalTrademarks { get; set; }
        public string PrivateBuild { get; set; }
        public string SpecialBuild { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// These four File and four Product integers hold version parts apart from the FileVersion
        /// and ProductVersion strings; nothing here keeps the two forms in step.
        /// </summary>
        public int FileMajor { get; set; }
        public int FileMinor { get; set; }
        public int FileBuild { get; set; }
        public int FilePrivate { get; set; }
        public int ProductMajor { get; set; }
        public int ProductMinor { get; set; }
        public int ProductBuild { get; set; }
        public int ProductPrivate { get; set; }
    }

    #endregion Process


    #region Rule
    public class RulesChanged : Event
    {
        /// <summary>
        /// Full rule list, in the same shape as MonitorStartRulesEvent.Rules.
        /// </summary>
        public RuleInfo[] Rules { get; set; }
    }

    public class RuleInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null means no adapter is given, as with FilterInfo.Adapter.
        /// </summary>
        public int? AdapterId { get; set; }
        public string ProcessName { get; set; }
        public string CommandLine { get; set; }
        /// <summary>
        /// Pid and FilterId are strings, although Pid elsewhere is long and FilterInfo.Id is a
        /// Guid, so comparing them needs conversion.
        /// </summary>
        public string Pid { get; set; }
        public string FilterId { get; set; }
        public string LocalIp { get; set; }
        public string LocalPort { get; set; }
        public string RemoteIp { get; set; }
        public string RemotePort { get; set; }
        public byte? Protocol { get; set; }
        public PriorityInfo Priority { get; set; }
        /// <summary>
        /// Protocol and Dscp are nullable bytes, so null is distinct from 0.
        /// </summary>
        public byte? Dscp { get; set; }
        public int[] Time { get; set; }
        public bool[] DayWeek { get; set; }
        public bool[] DayMonth { get; set; }
        public bool[] Month { get; set; }
        public RuleCondition Condition { get; set; }
        public string Url { get; set; }
        public bool Enabled { get; set; }
        public string Ssid { get; set; }
        public string User { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// Guid references, so each entry must match an id defined elsewhere.
        /// </summary>
        public Guid[] BlockLists { get; set; }
    }

    /// <summary>
    /// Quantity is read with Unit and Time with TimeUnit; MoreThan picks the direction of the
    /// comparison.
    /// </summary>
    public class RuleCondition
    {
        public bool Enabled { get; set; }
        public bool MoreThan { get; set; }
        public ulong Quantity { get; set; }
        public ConditionTrafficUnit Unit { get; set; }
        /// <summary>
        /// Nullable, giving a third state distinct from true and false.
        /// </summary>
        public bool? Sent { get; set; }
        public int Time { get; set; }
        public ConditionTimeUnit TimeUnit { get; set; }
    }
    #endregion Rule

    #region Priority
    /// <summary>
    /// Serializable and compared by value through the overrides below, so two separately built
    /// instances with equal fields count as equal.
    /// </summary>
    [Serializable]
    public class PriorityInfo
    {
        public PacketPriorityInfo DownloadPriority { get; set; }
        public PacketPriorityInfo UploadPriority { get; set; }
        public ulong DownloadLimit { get; set; }
        public ulong UploadLimit { get; set; }
        public ulong DownloadPacketLimit { get; set; }
        public ulong UploadPacketLimit { get; set; }
        public uint DownloadDelay { get; set; }
        public uint UploadDelay { get; set; }
        public uint DownloadDelayJitter { get; set; }
        public uint UploadDelayJitter { get; set; }
        public Decimal DownloadDropRate { get; set; }
        public Decimal UploadDropRate { get; set; }
        public bool PerConnectionLimits { get; set; }

        /// <summary>
        /// Null gives false and the same reference gives true. Anything else must have exactly the
        /// same runtime type, so a PriorityInfo never equals an AppPriorityInfo even with matching
        /// fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((PriorityInfo) obj);
        }

        private bool Equals(PriorityInfo other)
        {
            // Compares the listed fields one by one; AppPriorityInfo adds no override, so its
            // AdapterId and ExecutablePath play no part.
            return DownloadPriority == other.DownloadPriority
                && UploadPriority == other.UploadPriority && DownloadLimit == other.DownloadLimit 
                && UploadLimit == other.UploadLimit && DownloadDelay == other.DownloadDelay 
                && UploadDelay == other.UploadDelay && DownloadDelayJitter == other.DownloadDelayJitter
                && UploadDelayJitter == other.UploadDelayJitter && DownloadDropRate.Equals(other.DownloadDropRate)
                && UploadDropRate.Equals(other.UploadDropRate) && PerConnectionLimits.Equals(other.PerConnectionLimits);
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply wrap on overflow instead of throwing.
            unchecked
            {
                // Each step multiplies the running value by 397 and XORs in the next field. For
                // example, if the priorities cast to 2 and 3, the second step gives 2*397 ^ 3 =
                // 794 ^ 3 = 793.
                var hashCode = (int) DownloadPriority;
                hashCode = (hashCode*397) ^ (int) UploadPriority;
                hashCode = (hashCode*397) ^ DownloadLimit.GetHashCode();
                hashCode = (hashCode*397) ^ UploadLimit.GetHashCode();
                // Casting a uint above int.MaxValue wraps to a negative int here rather than
                // failing, and it still hashes deterministically.
                hashCode = (hashCode*397) ^ (int) DownloadDelay;
                hashCode = (hashCode*397) ^ (int) UploadDelay;
                hashCode = (hashCode*397) ^ (int) DownloadDelayJitter;
                hashCode = (hashCode*397) ^ (int) UploadDelayJitter;
                // Decimal's own hash treats values like 1.0 and 1.00 alike, matching decimal
                // Equals, so equal drop rates hash the same.
                hashCode = (hashCode*397) ^ DownloadDropRate.GetHashCode();
                hashCode = (hashCode*397) ^ UploadDropRate.GetHashCode();
                hashCode = (hashCode*397) ^ PerConnectionLimits.GetHashCode();
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Inherits equality and hashing as-is, so two entries with equal priority fields are equal
    /// whatever their adapter or path.
    /// </summary>
    public class AppPriorityInfo : PriorityInfo
    {
        public int? AdapterId { get; set; }
        public string ExecutablePath { get; set; }
    }
    #endregion Priority


    #region Service

    /// <summary>
    /// Abstract; started and stopped subclasses add no fields.
    /// </summary>
    public abstract class ServiceEvent : Event
    {
    }

    public class ServiceStartedEvent : ServiceEvent
    {
    }

    public class ServiceStoppedEvent : ServiceEvent
    {
    }
    #endregion Service

    #region Settings
    public class SettingsEvent : Event
    {
        /// <summary>
        /// Null unless assigned; SettingsInfo's own constructor fills defaults only when an
        /// instance is created.
        /// </summary>
        public SettingsInfo Settings { get; set; }
    }

    /// <summary>
    /// Serializable and holds a PriorityInfo, which is also Serializable, so the whole settings
    /// graph can be serialized.
    /// </summary>
    [Serializable]
    public class SettingsInfo
    {
        public SettingsInfo()
	    {
	        // Only priorities, limits and the per-connection flag are set. Delays, jitter, drop
	        // rates and packet limits stay 0.
	        var dprio = new PriorityInfo
	                        {
	                            DownloadPriority = PacketPriorityInfo.Normal,
	                            UploadPriority = PacketPriorityInfo.Normal,
	                            DownloadLimit = 30000,
	                            UploadLimit = 30000,
	                            PerConnectionLimits = false
	                        };
            DefaultPriority = dprio;
            LevelSeverity = 50;
            SeverityMultiplier = 1;
            LimitDownloadTraffic = false;
            DownloadTrafficLimit = 100000;
            LimitUploadTraffic = false;
            UploadTrafficLimit = 100000;
            HighPriorityForAck = false;
            CountIgnoredProcessesTraffic = false;
            CheckBandwidth = true;
            BandwidthRecalculate = true;
            BandwidthRecalculateInterval = 3600000;
            BandwidthRecalculationLimit = 0.8f;
            // Integer division: 100000000/8 = 12500000, assigned to both manual values.
            BandwidthManualDownValue = BandwidthManualUpValue = 100000000/8;
            LimitMultipleInstancesAsOne = false;
            RulesFirst = true;
            UsePriorityFile = false;
            // Default paths and intervals for the priority and rules files; both stay unused while
            // UsePriorityFile and UseRulesFile are false.
            PriorityFile = @"c:\priorities.xml";
            PriorityFileInterval = 1;
            UseRulesFile = false;
            RulesFile = @"c:\rules.xml";
            RulesFileInterval = 5;
            PreferredLatency = 5;
            FastTrafficDetection = true;
            BalancingEnabled = true;
            // The service's database: on, written every 10 seconds; after 7 days traffic is kept
            // per minute, after 30 days per hour, and after a year it is removed.
            DpiEnabled = true;
            DbEnabled = true;
            DbFlushInterval = 10;
            // 7*86400 = 604800 and 30*86400 = 2592000 seconds; the prune age is 365*86400 =
            // 31536000, well within int range.
            DbAggregationAge1 = 7 * 86400;
            DbAggregationResolution1 = 60;
            DbAggregationAge2 = 30 * 86400;
            DbAggregationResolution2 = 3600;
            DbPruneAge = 365 * 86400;
            // Buckets of 1 second by default.
            TrafficResolution = 1;
	    }

        /// <summary>
        /// Not set in the constructor, so it starts false.
        /// </summary>
        public bool LogErrorsToSystemEventsLog { get; set; }
        public bool LimitMultipleInstancesAsOne { get; set; }
        public bool CountIgnoredProcessesTraffic { get; set; }
        public bool CheckBandwidth { get; set; }
        public float BandwidthRecalculationLimit { get; set; }
        public bool BandwidthRecalculate { get; set; }
        public int BandwidthRecalculateInterval { get; set; }
        public ulong BandwidthManualUpValue { get; set; }
        public ulong BandwidthManualDownValue { get; set; }
        public int LevelSeverity { get; set; }
        public int SeverityMultiplier { get; set; }
        public bool LimitDownloadTraffic { get; set; }
        public ulong DownloadTrafficLimit { get; set; }
        public bool LimitUploadTraffic { get; set; }
        public ulong UploadTrafficLimit { get; set; }
        public bool HighPriorityForAck { get; set; }
        public ushort PreferredLatency { get; set; }
        public PriorityInfo DefaultPriority { get; set; }
        public bool FastTrafficDetection { get; set; }
        public bool RulesFirst { get; set; }
        public bool UsePriorityFile { get; set; }
        public string PriorityFile { get; set; }
        public int PriorityFileInterval { get; set; }
        public bool UseRulesFile { get; set; }
        public string RulesFile { get; set; }
        public int RulesFileInterval { get; set; }
        /// <summary>
        /// Unlike the priority and rules files, the constructor sets no filters-file defaults: the
        /// flag is false, the path null and the interval 0.
        /// </summary>
        public bool UseFiltersFile { get; set; }
        public string FiltersFile { get; set; }
        public int FiltersFileInterval { get; set; }
        public bool BalancingEnabled { get; set; }

        /// <summary>The tray's global hotkeys that toggle balancing and the blocking of all traffic.</summary>
        public string BalancingToggleHotkey { get; set; }

        /// <summary>
        /// Both hotkeys start null, since the constructor leaves them unset.
        /// </summary>
        public string BlockTrafficHotkey { get; set; }
        public bool DpiEnabled { get; set; }
        /// <summary>
        /// Virtual connections and telemetry are not set in the constructor, so both start false.
        /// </summary>
        public bool VirtualConnectionsEnabled { get; set; }
        public bool TelemetryEnabled { get; set; }
        public bool DbEnabled { get; set; }
        /// <summary>Seconds between database writes</summary>
        public int DbFlushInterval { get; set; }
        /// <summary>Ages in seconds, resolutions in seconds</summary>
        public int DbAggregationAge1 { get; set; }
        public int DbAggregationResolution1 { get; set; }
        public int DbAggregationAge2 { get; set; }
        public int DbAggregationResolution2 { get; set; }
        public int DbPruneAge { get; set; }
        /// <summary>Seconds of traffic in one stored bucket</summary>
        public uint TrafficResolution { get; set; }
    }

    public class SoftwareInfoEvent : Event
    {
        /// <summary>
        /// Null unless assigned.
        /// </summary>
        public SoftwareInfo Info { get; set; }
    }

    /// <summary>
    /// Most fields are strings, even counts and flags such as SystemProcessorsCount and
    /// SystemIsDomain; only the two memory sizes are numeric and the install date is a DateTime.
    /// </summary>
    public class SoftwareInfo
    {
        public string SystemBootupState { get; set; }
        public string SystemDaylightInEffect { get; set; }
        public string SystemVendor { get; set; }
        public string SystemInfraredSupported { get; set; }
        public string SystemProcessorsCount { get; set; }
        public string SystemDomain { get; set; }
        public string SystemIsDomain { get; set; }
        public string SystemOwner { get; set; }
        public string SystemDescription { get; set; }
        public string SystemType { get; set; }

        public ulong MemoryInstalled { get; set; }
        public ulong MemoryCapacity { get; set; }

        public string ProcVersion { get; set; }
        public string ProcManufacturer { get; set; }
        public string ProcId { get; set; }
        public string ProcType { get; set; }
        public string ProcDesciption { get; set; }
        public string ProcStatus { get; set; }
        public string ProcExtClock { get; set; }
        public string ProcCurrentClockSpeed { get; set; }
        public string ProcName { get; set; }

        public string OsOrganization { get; set; }
        public string OsSerialNumber { get; set; }
        public string OsCsdNumber { get; set; }
        public string OsRegisteredUser { get; set; }
        /// <summary>
        /// A DateTime, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime OsInstallDate { get; set; }
        public string OsDirectory { get; set; }
        public string OsCodeSet { get; set; }
        public string OsSystemDirectory { get; set; }
        public string OsSuiteMask { get; set; }
        public string OsBuildNumber { get; set; }
        public string OsVersion { get; set; }
        public string OsName { get; set; }
    }
    #endregion Settings

    #region SyncSettings
    /// <summary>
    /// Its Obsolete message names SyncInfoEvent as the replacement. Every reporting switch is a
    /// bool that starts false.
    /// </summary>
    [Obsolete("Use SyncInfoEvent instead")]
    public class SyncSettingsEvent : Event
    {
        public bool IsSyncEnabled { get; set; }
        public bool AcceptsCommands { get; set; }

        public bool IsReportingConnections { get; set; }
        public bool IsReportingLoopbackConnection { get; set; }
        public bool IsReportingProcesses { get; set; }
        public bool IsReportingIcons { get; set; }
        public bool IsReportingPriorities { get; set; }
        public bool IsReportingRules { get; set; }
        public bool IsReportingFilters { get; set; }
        public bool IsReportingUrls { get; set; }
        public bool IsReportingCpuLoadPerProcess { get; set; }

        public bool IsReportingSystemInfo { get; set; }
        public bool IsReportingInternalIp { get; set; }
        public bool IsReportingExternalIp { get; set; }

        /// <summary>
        /// Traffic switches are separate from the matching item switches above, so items can be
        /// reported without their traffic.
        /// </summary>
        public bool IsReportingConnectionsTraffic { get; set; }
        public bool IsReportingProcessesTraffic { get; set; }
        public bool IsReportingRulesTraffic { get; set; }
        public bool IsReportingFiltersTraffic { get; set; }
        public bool IsReportingProtocolsTraffic { get; set; }

        public bool IsReportingSysEventLog { get; set; }

        /// <summary>
        /// Starts false like the other switches on this event.
        /// </summary>
        public bool AlertWhenSyncIsOffline { get; set; }
    }
    #endregion SyncSettings
}
