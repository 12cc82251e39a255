/*
 * An Event wrapping one UrlInfo: a time, a URL, a protocol number, local and remote endpoints, a
 * blocked flag and the process involved, identified by a Guid, a path, a pid and an icon hash.
 */
using System;

namespace Events
{
    public class UrlEvent : Event
    {
        public UrlInfo Info { get; set; }
    }

    public class UrlInfo
    {
        public DateTime Time { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// A raw ushort rather than the NetworkProtocol enum.
        /// </summary>
        public ushort Protocol { get; set; }
        public string LocalIp { get; set; }
        public string RemoteIp { get; set; }
        public ushort LocalPort { get; set; }
        public ushort RemotePort { get; set; }
        public bool Blocked { get; set; }
        public UrlProcess Process { get; set; }
    }

    public class UrlProcess
    {
        public Guid Id { get; set; }
        public string Path { get; set; }
        public long Pid { get; set; }
        public string IconHash { get; set; }
    }
}
