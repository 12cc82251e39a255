/*
 * Carries a batch of system event log entries, each with a write time, a source and a message; the
 * array starts null.
 */
using System;

namespace Events
{
    public class SysEventLogData
    {
        public DateTime TimeWritten { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
    }

    public class SysEventLogEvent : Event
    {
        public SysEventLogData[] SysEventLog { get; set; }
    }
}
