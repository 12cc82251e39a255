using System;
using System.Runtime.InteropServices;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Utils;

public sealed partial class PacketState
{
    private const byte TcpAck = 0x10;
    private const byte TcpSyn = 0x02;

    private static readonly Random DropDice = new Random();

    /// <summary>The packet as the driver handed it over</summary>
    private NativeAdapterApi.EthRequest RawPacket;

    private UnsafeIntermediateBuffer m_UnsafeBuffer;

    private unsafe NativeAdapterApi.IpHeader* m_IpHeaderPtr;

    /// <summary>The driver's request, to send the packet on with</summary>
    public NativeAdapterApi.EthRequest Source
    {
        get { return RawPacket; }
    }

    /// <summary>
    /// Gives the packet the treatment its priority asks for in its direction: the limits it is
    /// held to (bytes, packets), when it may leave, whether it is dropped, and its DSCP mark.
    /// </summary>
    public unsafe void ApplyPriority(Priority priority, double averageUploadRate, double averageDownloadRate, long currentTime, byte? dscp)
    {
        var up = IsOutbound;
        Priority = up ? priority.UploadPriority : priority.DownloadPriority;
        IncomingBytes = 0;
        OutgoingBytes = 0;
        IsModified = false;
        IsFlagged = priority.PerConnectionLimits;
        Timestamp = currentTime;

        if (Connection != null && Connection.IsBlocked)
        {
            Priority = PacketPriority.Blocked;
            return;
        }

        if (Priority == PacketPriority.Limited || Priority == PacketPriority.Custom)
        {
            IncomingBytes = up ? priority.UploadLimit : priority.DownloadLimit;
            OutgoingBytes = up ? priority.UploadPacketLimit : priority.DownloadPacketLimit;
            IsModified = IncomingBytes > 0 || OutgoingBytes > 0;
        }

        if (Priority == PacketPriority.Delayed || Priority == PacketPriority.Custom)
        {
            var delay = up ? priority.UploadDelay : priority.DownloadDelay;
            var jitter = up ? priority.UploadDelayJitter : priority.DownloadDelayJitter;
            Timestamp = currentTime + delay + (jitter == 0 ? 0 : DropDice.Next(-(int)jitter, (int)jitter + 1));
        }

        if (Priority == PacketPriority.Dropped || Priority == PacketPriority.Custom)
        {
            var rate = up ? priority.UploadDropRate : priority.DownloadDropRate;
            if ((decimal)DropDice.NextDouble() < rate)
                Priority = PacketPriority.Blocked;
        }

        // Low priority traffic waits the preferred latency before it may leave.
        if (Priority == PacketPriority.Low)
            Timestamp = currentTime + CoreSettings.Settings.PreferredLatency;

        if (dscp.HasValue && m_IpHeaderPtr != null)
        {
            m_IpHeaderPtr->Tos = dscp.Value;
            m_IpHeaderPtr->Checksum = 0;
            var headerLength = (m_IpHeaderPtr->IpLenVer & 0xF) * 4;
            var sum = CheckSum(m_IpHeaderPtr, 0, headerLength);
            m_IpHeaderPtr->Checksum = (ushort)((sum >> 8) | (sum << 8));
        }
    }

    /// <summary>
    /// The driver's IntermediateBuffer as the parser reads it: the direction (1 is outbound),
    /// the length, the number of the filter that took it, and the frame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct UnsafeIntermediateBuffer
    {
        public IntPtr linkNext;
        public IntPtr linkPrevious;
        public uint direction;
        public uint length;
        public uint flags;
        public uint vlan;
        public uint adapterIndex;
        public fixed uint reserved[4];
        public FullPacket ContainedFullIpPacket;
    }

    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct FullPacket
    {
        public byte dataBuffer;
        public fixed byte rest[NativeAdapterApi.MaxEtherFrame - 1];
    }
}
