using System;
using System.Net;
using System.Runtime.InteropServices;
using PacketDotNet;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Connections;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Processes;
using BrateNix.NetBalancer.Core.Rules;

/// <summary>
/// Represents intercepted packet.
/// </summary>
public sealed partial class PacketState
{
    /// <summary>
    /// Offset of TCP payload in an Ethernet frame with IPv4 and TCP headers without options.
    /// </summary>
    private const int HttpDataOffset = 54;

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="PacketState"/> class.
    /// </summary>
    /// <param name="pid">The pid.</param>
    /// <param name="path">The path.</param>
    /// <param name="cmd">The command.</param>
    /// <param name="usr">The username.</param>
    /// <param name="dir">The direction: <value>true</value> if outgoing, <value>false</value> if incoming.</param>
    /// <param name="adapterIndex">The adapter index.</param>
    /// <param name="url">The URL.</param>
    /// <param name="connectionId">The connection identifier.</param>
    public PacketState(int pid = -1, string path = null, string cmd = null, string usr = null, bool dir = true, uint? adapterIndex = null, string url = null, Guid connectionId = default(Guid))
    {
        Process = new ProcessInfo { pid = pid, ExecutablePath = path, commandLine = cmd, user = usr };
        HasSyn = false;
        IsOutbound = dir;
        m_UnsafeBuffer = default(UnsafeIntermediateBuffer);
        if (adapterIndex.HasValue)
        {
            m_UnsafeBuffer.adapterIndex = adapterIndex.Value;
        }
        ConnectionManager.AddUrl(connectionId, url);
        Rule = null;
        EtherType = default(EthernetType);
        Protocol = default(ushort);
        Flags = default(ushort);
        ConnectionId = connectionId;
        Connection = null;
        LocalAddress = null;
        RemoteAddress = null;
    }

    #endregion

    /// <summary>
    /// Parse packet from raw buffer.
    /// </summary>
    /// <param name="packet">The packet.</param>
    /// <param name="adapter"></param>
    /// <param name="now"></param>
    public unsafe void HandlePacket(NativeAdapterApi.EthRequest packet, NetworkAdapter adapter, long now)
    {
        Rule = null;
        ConnectionId = Guid.Empty;
        Connection = null;
        RawPacket = packet;

        var ubuff = *(UnsafeIntermediateBuffer*)packet.Packet.Buffer;
        m_UnsafeBuffer = ubuff;
        IsOutbound = m_UnsafeBuffer.direction == 1;
        IsModified = false;

        try
        {
            // Unsafe parsing
            ParseUnsafe();

            if (Protocol == 6 || Protocol == 17)
            {
                long lastActivity;
                ConnectionId = ConnectionManager.FindConnection(this, adapter, now, out lastActivity, out Connection);
                Process = Connection == null ? ProcessDefaults.Unknown : Connection.Process ?? ProcessDefaults.Unknown;
            }
            else
            {
                Process = ProcessDefaults.Unknown;
            }

            if (Protocol == 6 && m_UnsafeBuffer.direction == 1 && m_UnsafeBuffer.length > 56 && !ConnectionManager.HasUrl(ConnectionId))
            {
                // Look for HTTP packets
                byte* data = &ubuff.ContainedFullIpPacket.dataBuffer;
                if (data[54] == 'G' && data[55] == 'E' && data[56] == 'T')
                {
                    string url = ParseHttpUrl(data, (int)m_UnsafeBuffer.length);
                    if (url != null)
                    {
                        ConnectionManager.AddUrl(ConnectionId, url);
                        HasHttpHost = true;
                    }
                    else
                    {
                        HasHttpHost = false;
                    }
                }
            }
            else
            {
                HasHttpHost = false;
            }
        }
        catch (Exception)
        {
            HasHttpHost = false;
        }
    }

    /// <summary>
    /// Gets packet data length.
    /// </summary>
    /// <value>
    /// The length.
    /// </value>
    public uint PacketLength
    {
        get { return m_UnsafeBuffer.length; }
    }

    /// <summary>
    /// Gets process identifier.
    /// </summary>
    /// <value>
    /// The process identifier.
    /// </value>
    public uint? ProcessId
    {
        get { return m_UnsafeBuffer.adapterIndex == uint.MaxValue ? (uint?)null : FilterManager.ToNullable(m_UnsafeBuffer.adapterIndex); }
    }

    private static readonly Random Rnd = new Random(DateTime.Now.Millisecond);

    /// <summary>
    /// Swaps byte order of unsigned short integer.
    /// </summary>
    /// <param name="value">The value.</param>
    private static ushort SwapShort(ushort value)
    {
        // Swap order in value 16-bits
        return (ushort)((value << 8) + (value >> 8));
    }

    /// <summary>
    /// Gets a value indicating whether this packet is outbound.
    /// </summary>
    /// <value>
    ///   <c>true</c> if outbound; otherwise, <c>false</c>.
    /// </value>
    public bool IsOutbound;

    /// <summary>
    /// Determines whether this packet has the TCP ACK flag.
    /// </summary>
    public bool HasAck;

    /// <summary>
    /// Determines whether this packet has the TCP SYN flag.
    /// </summary>
    public bool HasSyn;

    /// <summary>
    /// The local port.
    /// </summary>
    public ushort LocalPort;

    /// <summary>
    /// The remote port.
    /// </summary>
    public ushort RemotePort;

    /// <summary>
    /// The process owning this packet.
    /// </summary>
    public ProcessInfo Process;

    /// <summary>
    /// The connection this packet belongs to.
    /// </summary>
    public NetworkConnection Connection;

    /// <summary>
    /// The traffic rule applied to this packet.
    /// </summary>
    public TrafficRule Rule;

    /// <summary>
    /// The timestamp.
    /// </summary>
    public long Timestamp;

    /// <summary>
    /// The packet priority.
    /// </summary>
    public PacketPriority Priority;

    /// <summary>
    /// Indicates whether the packet was modified.
    /// </summary>
    public bool IsModified;

    /// <summary>
    /// The incoming bytes.
    /// </summary>
    public ulong IncomingBytes;

    /// <summary>
    /// The outgoing bytes.
    /// </summary>
    public ulong OutgoingBytes;

    /// <summary>
    /// Indicates whether the packet is flagged.
    /// </summary>
    public bool IsFlagged;

    /// <summary>
    /// The connection identifier.
    /// </summary>
    public Guid ConnectionId;

    /// <summary>
    /// Determines whether this packet has HTTP content.
    /// </summary>
    public bool HasHttpHost;

    private IPAddress localAddress;
    private IPAddress remoteAddress;

    /// <summary>
    /// The Ethernet type.
    /// </summary>
    public EthernetType EtherType;

    /// <summary>
    /// The IP protocol.
    /// </summary>
    public ushort Protocol;

    /// <summary>
    /// The flags.
    /// </summary>
    public ushort Flags;

    /// <summary>
    /// The local address
    /// </summary>
    public IPAddress LocalAddress
    {
        get { return localAddress; }
        set { localAddress = value; }
    }

    /// <summary>
    /// The remote address
    /// </summary>
    public IPAddress RemoteAddress
    {
        get { return remoteAddress; }
        set { remoteAddress = value; }
    }

    /// <summary>
    /// Offset of content buffer in packet struct.
    /// </summary>
    private static readonly int BufferOffset = Marshal.OffsetOf(typeof(NativeAdapterApi.IntermediateBuffer), "Buffer").ToInt32();

    /// <summary>
    /// Size of Ethernet header: 14 bytes
    /// </summary>
    private static readonly int EthOffset = Marshal.SizeOf(typeof(NativeAdapterApi.EtherHeader));

    /// <summary>
    /// Size of IP header.
    /// </summary>
    private static readonly unsafe int IpOffset = sizeof(NativeAdapterApi.IpHeader);

    /// <summary>
    /// Processes the packet and extract info from it.
    /// Should be carefull about unnecessary allocations for performance.
    /// </summary>
    private unsafe void ParseUnsafe()
    {
        try
        {
            // Fast parsing only for IPv4 packets
            var ethHdr = (NativeAdapterApi.EtherHeader*)(((byte*)RawPacket.Packet.Buffer) + BufferOffset);
            EtherType = (EthernetType)Swap(ethHdr->Protocol);
            if (EtherType != EthernetType.IPv4)
            {
                m_IpHeaderPtr = null;
                ParseUnsafeSlow();
                return;
            }

            m_IpHeaderPtr = (NativeAdapterApi.IpHeader*)(((byte*)ethHdr) + EthOffset);
            LocalAddress = IsOutbound ? new IPAddress(m_IpHeaderPtr->Src) : new IPAddress(m_IpHeaderPtr->Dest);
            RemoteAddress = IsOutbound ? new IPAddress(m_IpHeaderPtr->Dest) : new IPAddress(m_IpHeaderPtr->Src);
            Protocol = m_IpHeaderPtr->Protocol;

            switch (Protocol)
            {
                case (ushort)PacketDotNet.ProtocolType.Tcp:
                    var tcpHeaderPtr = (NativeAdapterApi.TcpHeader*)(((byte*)m_IpHeaderPtr) + ((m_IpHeaderPtr->IpLenVer & 0xF) * 4));
                    if (m_UnsafeBuffer.direction == 1)
                    {
                        LocalPort = Swap(tcpHeaderPtr->SrcPort);
                        RemotePort = Swap(tcpHeaderPtr->DstPort);
                    }
                    else
                    {
                        LocalPort = Swap(tcpHeaderPtr->DstPort);
                        RemotePort = Swap(tcpHeaderPtr->SrcPort);
                    }
                    HasAck = (tcpHeaderPtr->Flags & TcpAck) != 0;
                    HasSyn = (tcpHeaderPtr->Flags & TcpSyn) != 0;
                    break;
                case (ushort)PacketDotNet.ProtocolType.Udp:
                    var udpHeaderPtr = (NativeAdapterApi.UdpHeader*)(((byte*)m_IpHeaderPtr) + ((m_IpHeaderPtr->IpLenVer & 0xF) * 4));
                    if (m_UnsafeBuffer.direction == 1)
                    {
                        LocalPort = Swap(udpHeaderPtr->SrcPort);
                        RemotePort = Swap(udpHeaderPtr->DstPort);
                    }
                    else
                    {
                        LocalPort = Swap(udpHeaderPtr->DstPort);
                        RemotePort = Swap(udpHeaderPtr->SrcPort);
                    }
                    HasAck = false;
                    HasSyn = false;
                    break;
                default:
                    ParseUnsafeSlow();
                    break;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Slow non-optimized parsing
    /// </summary>
    private void ParseUnsafeSlow()
    {
        Protocol = default(ushort);
        LocalPort = 0;
        RemotePort = 0;
        HasAck = false;
        HasSyn = false;
        var packetStruct = (NativeAdapterApi.IntermediateBuffer)Marshal.PtrToStructure(RawPacket.Packet.Buffer, typeof(NativeAdapterApi.IntermediateBuffer));
        var ethPacket = Packet.ParsePacket(LinkLayers.Ethernet, System.Linq.Enumerable.ToArray(new ArraySegment<byte>(packetStruct.Buffer, 0, (int)m_UnsafeBuffer.length))) as EthernetPacket;
        if (ethPacket == null)
        {
            return;
        }
        var ipPacket = ethPacket.PayloadPacket as IPPacket;
        if (ipPacket == null)
        {
            return;
        }

        Protocol = (ushort)ipPacket.Protocol;

        if (IsOutbound)
        {
            LocalAddress = ipPacket.SourceAddress;
            RemoteAddress = ipPacket.DestinationAddress;
        }
        else
        {
            RemoteAddress = ipPacket.SourceAddress;
            LocalAddress = ipPacket.DestinationAddress;
        }

        var tcpPacket = ipPacket.PayloadPacket as TcpPacket;
        if (tcpPacket != null)
        {
            HasAck = tcpPacket.Acknowledgment;
            HasSyn = tcpPacket.Synchronize;
            LocalPort = IsOutbound ? tcpPacket.SourcePort : tcpPacket.DestinationPort;
            RemotePort = IsOutbound ? tcpPacket.DestinationPort : tcpPacket.SourcePort;
            return;
        }

        HasAck = false;
        HasSyn = false;

        var udpPacket = ipPacket.PayloadPacket as UdpPacket;
        if (udpPacket != null)
        {
            LocalPort = IsOutbound ? udpPacket.SourcePort : udpPacket.DestinationPort;
            RemotePort = IsOutbound ? udpPacket.DestinationPort : udpPacket.SourcePort;
        }
    }

    /// <summary>
    /// Parses HTTP URL.
    /// </summary>
    /// <param name="buff">The pointer to raw packet's data.</param>
    /// <returns></returns>
    private static unsafe string ParseHttpUrl(byte* buff)
    {
        return ParseHttpUrl(buff, 1509);
    }

    /// <summary>
    /// Parses HTTP URL within the given packet length.
    /// </summary>
    /// <param name="buff">The pointer to raw packet's data.</param>
    /// <param name="length">The packet length.</param>
    /// <returns></returns>
    private static unsafe string ParseHttpUrl(byte* buff, int length)
    {
        try
        {
            // Check for HTTP
            if (length < 59 || buff[54] != 'G' || buff[55] != 'E' || buff[56] != 'T')
            {
                return null;
            }

            var end = Math.Min(length, 1509);

            // Look for the Host header within the first 1509 bytes
            for (var i = 57; i + 4 < end; ++i)
            {
                if (buff[i] != 'H' || buff[i + 1] != 'o' || buff[i + 2] != 's' || buff[i + 3] != 't' || buff[i + 4] != ':')
                {
                    continue;
                }

                while (i < end && buff[i++] != ' ') ;
                var startHost = i + 5;
                while (startHost < end && buff[startHost] != 13 && buff[startHost] != 10) ++startHost;

                if (startHost >= end)
                {
                    return null;
                }

                var host = Marshal.PtrToStringAnsi((IntPtr)(buff + i), startHost - i);

                var startUrl = 59;

                while (startUrl < end && buff[startUrl] != ' ') ++startUrl;

                if (startUrl >= end)
                {
                    return null;
                }

                var url = Marshal.PtrToStringAnsi((IntPtr)(buff + 58), startUrl - 58);

                return host + url;
            }
            return null;
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    /// Swaps byte order of unsigned short integer.
    /// </summary>
    /// <param name="value">The value.</param>
    private static ushort Swap(ushort value)
    {
        return (ushort)((((value) >> 8) & 0xFF) | (((value) << 8) & 0xFF00));
    }

    /// <summary>
    /// Computes IP checksum.
    /// </summary>
    /// <param name="buff">The buff.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The length.</param>
    /// <returns></returns>
    private unsafe static ushort CheckSum(NativeAdapterApi.IpHeader* buff, int offset, int count)
    {
        var pBuf = (byte*)buff;
        long checkSum = 0;
        for (var x = offset; x < count + offset; x += 2)
        {
            var part = (ushort)(((pBuf[x] << 8) & 0xFF00) + (pBuf[x + 1] & 0xFF));
            checkSum = checkSum + part;
        }
        while (((checkSum) >> 16) != 0)
            checkSum = (checkSum & 0xFFFF) + (checkSum >> 16);

        checkSum = ~checkSum;

        return (ushort)checkSum;
    }
}
