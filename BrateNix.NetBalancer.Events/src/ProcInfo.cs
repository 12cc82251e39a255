/*
 * Struct describing a process: creation date and Time timestamps, command line, executable path
 * and name, 64-bit id and icon hash.
 */
using System;

namespace Events
{
    public struct ProcInfo
    {
        public DateTime CreationDate { get; set; }
        public string CommandLine { get; set; }
        public string ExecutablePath { get; set; }
        public string ExeName { get; set; }
        public long ProcessId { get; set; }
        public DateTime Time { get; set; }
        public string IconHash { get; set; }
    }
}
