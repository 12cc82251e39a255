/*
 * Holds the settings that decide which kinds of data get reported, how often and how many, which
 * servers and credentials are used, and which remote commands are accepted. SyncInfoEvent carries
 * one such settings object as an Event. The constructor turns on every report flag except loopback
 * connections, turns on every accept-command flag, and sets three numeric limits.
 */
using System;

namespace Events
{
    /// <summary>
    /// Marked Serializable, so serializers that honour the attribute can copy this type's
    /// auto-property backing fields.
    /// </summary>
    [Serializable]
    public class SyncSettingsInfo
    {
        public SyncSettingsInfo()
        {
            ReportIcons = true;
            ReportUrls = true;
            ReportFilters = true;
            ReportFiltersTraf = true;
            ReportRules = true;
            ReportRulesTraf = true;
            ReportPriorities = true;
            ReportCpuLoads = true;
            ReportProcesses = true;
            ReportProcessTrafByPid = true;
            ReportConnections = true;
            ReportConnectionsTraffic = true;
            // Loopback connections are the only report type left off by default.
            ReportLoopbackConnections = false;
            ReportProtocolsTraf = true;
            ReportSystemInfo = true;
            ReportInternalIp = true;
            ReportExternalIp = true;
            ReportSysEventLog = true;

            // ReportTimeout gets no default here and stays 0, while AppServers, Username and both
            // password hashes stay null.
            EventsReportingFrequency = 180;
            MaxEvents = 1000000;
            TimeResolution = 10;

            ChangeIdWhenMachineNameChanges = true;

            AcceptConsoleCommands = true;
            AcceptAdminCommands = true;
            AcceptShutdownCommands = true;
            AcceptPasswordChangesCommand = true;
            AcceptAutomaticUpdatesCommand = true;
        }

        /// <summary>
        /// The constructor does not set Enabled, so a new instance starts disabled even though most
        /// report flags start true.
        /// </summary>
        public bool Enabled { get; set; }
        public bool ReportIcons { get; set; }
        public bool ReportUrls { get; set; }
        public bool ReportFilters { get; set; }
        public bool ReportFiltersTraf { get; set; }
        public bool ReportRules { get; set; }
        public bool ReportRulesTraf { get; set; }
        public bool ReportPriorities { get; set; }
        public bool ReportCpuLoads { get; set; }
        public bool ReportProcesses { get; set; }
        public bool ReportProcessTrafByPid { get; set; }
        public bool ReportConnections { get; set; }
        public bool ReportConnectionsTraffic { get; set; }
        public bool ReportLoopbackConnections { get; set; }
        public bool ReportProtocolsTraf { get; set; }
        public bool ReportSystemInfo { get; set; }
        public bool ReportInternalIp { get; set; }
        public bool ReportExternalIp { get; set; }
        public bool ReportSysEventLog { get; set; }
        public bool ChangeIdWhenMachineNameChanges { get; set; }

        public int MaxEvents { get; set; }
        public int EventsReportingFrequency { get; set; }
        /// <summary>
        /// Unlike the other numeric settings, this one is unsigned and cannot hold a negative
        /// value.
        /// </summary>
        public uint TimeResolution { get; set; }
        public int ReportTimeout { get; set; }

        public string[] AppServers { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// These hold hashes rather than plain passwords; ValidateUserEvent carries the same
        /// username and two-hash shape.
        /// </summary>
        public string PasswordHash { get; set; }
        public string PasswordHash2 { get; set; }

        public bool AcceptConsoleCommands { get; set; }
        public bool AcceptAdminCommands { get; set; }
        public bool AcceptShutdownCommands { get; set; }
        public bool AcceptPasswordChangesCommand { get; set; }
        public bool AcceptAutomaticUpdatesCommand { get; set; }
    }

    /// <summary>
    /// Wraps one SyncSettingsInfo; Info is not set by default and starts null.
    /// </summary>
    public class SyncInfoEvent : Event
    {
        public SyncSettingsInfo Info { get; set; }
    }
}
