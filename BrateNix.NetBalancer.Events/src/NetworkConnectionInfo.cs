/*
 * Struct holding a connection's Guid id, protocol, pid, and its local and remote address bytes
 * with 32-bit ports.
 */
using System;

namespace Events
{
    public struct NetworkConnectionInfo
    {
        public Guid ConnectionId { get; set; }
        public NetworkProtocol Protocol { get; set; }
        public int Pid { get; set; }
        public byte[] LocalAddress { get; set; }
        public Int32 LocalPort { get; set; }
        public byte[] RemoteAddress { get; set; }
        public Int32 RemotePort { get; set; }
    }
}
