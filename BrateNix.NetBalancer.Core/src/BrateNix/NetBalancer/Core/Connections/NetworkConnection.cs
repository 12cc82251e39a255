using System;
using System.Net;
using BrateNix.NetBalancer.Core.Processes;

namespace BrateNix.NetBalancer.Core.Connections
{
    /// <summary>
    /// A TCP or UDP connection the packet engine sees, with the process that owns it.
    /// </summary>
    [Serializable]
    public class NetworkConnection
    {
        public Guid Id { get; set; }

        public ushort Protocol { get; set; }

        public IPAddress LocalAddress { get; set; }

        public ushort LocalPort { get; set; }

        public IPAddress RemoteAddress { get; set; }

        public ushort RemotePort { get; set; }

        public int AdapterId { get; set; }

        public MibTcpState State { get; set; }

        /// <summary>The connection a virtual connection counts its traffic under</summary>
        public NetworkConnection Parent { get; set; }

        public ProcessInfo Process { get; set; }

        public Country Country { get; set; }

        public bool IsBlocked { get; set; }

        public DateTime StartedAt { get; set; }

        /// <summary>Engine time (TimeKeeper) of the last packet</summary>
        public long LastActivity { get; set; }
    }

    /// <summary>
    /// The states of a TCP connection as the system's TCP table gives them, and Virtual for a
    /// connection the engine made up for traffic of another.
    /// </summary>
    public enum MibTcpState
    {
        Closed = 1,
        Listen = 2,
        SynSent = 3,
        SynReceived = 4,
        Established = 5,
        FinWait1 = 6,
        FinWait2 = 7,
        CloseWait = 8,
        Closing = 9,
        LastAck = 10,
        TimeWait = 11,
        DeleteTcb = 12,
        Virtual = 100
    }

    /// <summary>
    /// Names the connection an event is about.
    /// </summary>
    [Serializable]
    public class ProcessEventArgs : EventArgs
    {
        public NetworkConnection Item { get; set; }
    }
}
