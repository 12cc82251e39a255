// Stand-in for the kernel packet-filter driver (NBDRV) and its native API, which these machines
// lack. It lists this machine's network interfaces as adapters, keeps each adapter's mode and
// the filter table, hands the engine the Ethernet frames of a pcap file (registry value
// "DriverPcapFile", read when an adapter goes into tunnel mode; each frame comes at its captured
// time after the first), and counts what the engine
// sends back to the adapter or up to the stack. Packets the engine keeps or drops are simply
// never sent back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

public static unsafe class NativeAdapterApi
{
    public const int MaxEtherFrame = 1514;
    public const int MaxAdapters = 32;

    [Flags]
    public enum AdapterFlags : uint
    {
        SentTunnel = 1,
        ReceiveTunnel = 2,
        SentListen = 4,
        ReceiveListen = 8,
        LoopbackFilter = 16
    }

    /// <summary>Direction of a buffer: 1 is from this machine to the adapter.</summary>
    public const uint PacketFlagOnSend = 1;
    public const uint PacketFlagOnReceive = 2;

    [StructLayout(LayoutKind.Sequential)]
    public struct AdapterList
    {
        public uint Count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxAdapters)]
        public IntPtr[] Handle;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxAdapters)]
        public string[] Name;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AdapterMode
    {
        public IntPtr AdapterHandle;
        public AdapterFlags Flags;
    }

    /// <summary>
    /// One packet as the driver hands it over: a link, its direction, length, flags, VLAN tag, the
    /// number of the filter that matched it (uint.MaxValue for none), and the frame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IntermediateBuffer
    {
        public IntPtr LinkNext;
        public IntPtr LinkPrevious;
        public uint DeviceFlags;
        public uint Length;
        public uint Flags;
        public uint Vlan8021q;
        public uint FilterId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxEtherFrame)]
        public byte[] Buffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EthPacket
    {
        /// <summary>Points at an IntermediateBuffer</summary>
        public IntPtr Buffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EthRequest
    {
        public IntPtr AdapterHandle;
        public EthPacket Packet;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EtherHeader
    {
        public fixed byte Dest[6];
        public fixed byte Source[6];
        public ushort Protocol;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IpHeader
    {
        public byte IpLenVer;
        public byte Tos;
        public ushort Length;
        public ushort Id;
        public ushort Offset;
        public byte Ttl;
        public byte Protocol;
        public ushort Checksum;
        public uint Src;
        public uint Dest;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TcpHeader
    {
        public ushort SrcPort;
        public ushort DstPort;
        public uint Seq;
        public uint Ack;
        public byte Offset;
        public byte Flags;
        public ushort Window;
        public ushort Checksum;
        public ushort Urgent;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UdpHeader
    {
        public ushort SrcPort;
        public ushort DstPort;
        public ushort Length;
        public ushort Checksum;
    }

    [Flags]
    public enum Eth8023FilterFlags : uint
    {
        SrcAddress = 1,
        DestAddress = 2,
        Protocol = 4
    }

    [Flags]
    public enum EthFilterSelectFlags : uint
    {
        Eth8023 = 1
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Eth8023Filter
    {
        public Eth8023FilterFlags ValidFields;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] SrcAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] DestAddress;
        public ushort Protocol;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DataLinkLayerFilter
    {
        public EthFilterSelectFlags UnionSelector;
        public Eth8023Filter Eth8023Filter;
    }

    [Flags]
    public enum TcpUdpFlags : uint
    {
        PropSrcPort = 1,
        PropDestPort = 2,
        PropTcpFlags = 4
    }

    [Flags]
    public enum TransportFilterSelectFlags : uint
    {
        TransportTcpUdp = 1
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PortRange
    {
        public ushort StartRange;
        public ushort EndRange;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TcpUdpFilter
    {
        public TcpUdpFlags ValidFields;
        public PortRange SourcePort;
        public PortRange DestPort;
        public byte TcpFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TransportLayerFilter
    {
        public TransportFilterSelectFlags UnionSelector;
        public TcpUdpFilter TcpUdp;
    }

    /// <summary>
    /// One entry of the filter table, with what the driver counted for it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct StaticFilter
    {
        public IntPtr AdapterHandle;
        public uint Direction;
        public uint Action;
        public DataLinkLayerFilter DataLinkFilter;
        public TransportLayerFilter TransportFilter;
        public ulong Packets;
        public ulong Bytes;
    }

    private static StaticFilter[] filterTable = new StaticFilter[0];

    public static bool SetPacketFilterTable(IntPtr driver, StaticFilter[] table)
    {
        filterTable = table;
        return true;
    }

    public static StaticFilter[] GetPacketFilterTable(IntPtr driver)
    {
        return filterTable;
    }

    private class Adapter
    {
        public AdapterFlags Flags;
        public EventWaitHandle Event;
        public readonly ConcurrentQueue<KeyValuePair<uint, byte[]>> Pending = new ConcurrentQueue<KeyValuePair<uint, byte[]>>();
    }

    private static readonly ConcurrentDictionary<IntPtr, Adapter> Adapters = new ConcurrentDictionary<IntPtr, Adapter>();
    private static long sentToAdapter, sentToStack, read;

    /// <summary>Packets the engine sent on to the adapter</summary>
    public static long SentToAdapter { get { return Interlocked.Read(ref sentToAdapter); } }

    /// <summary>Packets the engine passed up to the stack</summary>
    public static long SentToStack { get { return Interlocked.Read(ref sentToStack); } }

    /// <summary>Packets the engine read</summary>
    public static long Read { get { return Interlocked.Read(ref read); } }

    public static IntPtr OpenFilterDriver(string name)
    {
        return new IntPtr(1);
    }

    public static bool IsHandleValid(IntPtr driver)
    {
        return driver != IntPtr.Zero;
    }

    public static void CloseFilterDriver(IntPtr driver)
    {
        foreach (var adapter in Adapters.Values)
            adapter.Flags = 0;
    }

    /// <summary>This machine's interfaces, in the order the system lists them.</summary>
    public static bool EnumAdapters(IntPtr driver, ref AdapterList list)
    {
        var interfaces = NetworkInterface.GetAllNetworkInterfaces().Take(MaxAdapters).ToArray();
        list.Count = (uint)interfaces.Length;
        list.Handle = new IntPtr[MaxAdapters];
        list.Name = new string[MaxAdapters];
        for (var i = 0; i < interfaces.Length; i++)
        {
            list.Handle[i] = new IntPtr(i + 1);
            list.Name[i] = interfaces[i].Name;
        }
        return true;
    }

    /// <summary>
    /// Tunnel mode hands the adapter's packets to the engine; the frames of the pcap file start
    /// coming then.
    /// </summary>
    public static bool UpdateAdapterMode(IntPtr driver, ref AdapterMode mode)
    {
        var adapter = Adapters.GetOrAdd(mode.AdapterHandle, _ => new Adapter());
        var tunnel = (mode.Flags & (AdapterFlags.SentTunnel | AdapterFlags.ReceiveTunnel)) != 0;
        var wasTunnel = (adapter.Flags & (AdapterFlags.SentTunnel | AdapterFlags.ReceiveTunnel)) != 0;
        adapter.Flags = mode.Flags;
        if (tunnel && !wasTunnel)
        {
            // the frames come as they were captured: each at its time after the first
            var frames = ReadPcap(RegistrySettings.GetValue<string>("DriverPcapFile", null, false));
            var start = DateTime.Now;
            new Thread(() =>
            {
                foreach (var frame in frames)
                {
                    var wait = start + frame.Value - DateTime.Now;
                    if (wait > TimeSpan.Zero)
                        Thread.Sleep(wait);
                    adapter.Pending.Enqueue(frame.Key);
                    adapter.Event?.Set();
                }
            }) { IsBackground = true }.Start();
        }
        return true;
    }

    public static bool InitializeEvent(IntPtr driver, IntPtr adapterHandle, SafeWaitHandle waitHandle)
    {
        var adapter = Adapters.GetOrAdd(adapterHandle, _ => new Adapter());
        adapter.Event = new EventWaitHandle(false, EventResetMode.ManualReset) { SafeWaitHandle = waitHandle };
        if (!adapter.Pending.IsEmpty)
            adapter.Event.Set();
        return true;
    }

    /// <summary>
    /// Fills up to count of the given IntermediateBuffers with queued packets of the adapter.
    /// </summary>
    public static bool ReadPackets(IntPtr driver, IntPtr adapterHandle, void** buffers, uint count, ref uint packetsRead)
    {
        packetsRead = 0;
        Adapter adapter;
        KeyValuePair<uint, byte[]> frame;
        if (!Adapters.TryGetValue(adapterHandle, out adapter))
            return false;
        while (packetsRead < count && adapter.Pending.TryDequeue(out frame))
        {
            var buffer = (byte*)buffers[packetsRead];
            var header = new IntermediateBuffer
            {
                DeviceFlags = frame.Key,
                Length = (uint)Math.Min(frame.Value.Length, MaxEtherFrame),
                FilterId = uint.MaxValue,
                Reserved = new uint[4],
                Buffer = new byte[MaxEtherFrame]
            };
            Array.Copy(frame.Value, header.Buffer, header.Length);
            Marshal.StructureToPtr(header, (IntPtr)buffer, false);
            packetsRead++;
        }
        Interlocked.Add(ref read, packetsRead);
        return true;
    }

    public static bool SendPacketsToAdapter(IntPtr driver, EthRequest[] packets, uint count)
    {
        Interlocked.Add(ref sentToAdapter, count);
        return true;
    }

    public static bool SendPacketsToStack(IntPtr driver, EthRequest[] packets, uint count)
    {
        Interlocked.Add(ref sentToStack, count);
        return true;
    }

    /// <summary>
    /// Frames of a classic pcap file with Ethernet link type, with their time after the first; a
    /// frame from the adapter's own address is outbound. A missing file gives no frames.
    /// </summary>
    private static List<KeyValuePair<KeyValuePair<uint, byte[]>, TimeSpan>> ReadPcap(string file)
    {
        var frames = new List<KeyValuePair<KeyValuePair<uint, byte[]>, TimeSpan>>();
        if (string.IsNullOrEmpty(file) || !File.Exists(file))
            return frames;
        using (var reader = new BinaryReader(File.OpenRead(file)))
        {
            var magic = reader.ReadUInt32();
            if (magic != 0xa1b2c3d4 && magic != 0xa1b23c4d)
                throw new InvalidDataException("Not a little-endian pcap file: " + file);
            reader.ReadBytes(20);
            byte[] firstSource = null;
            double? first = null;
            while (reader.BaseStream.Position + 16 <= reader.BaseStream.Length)
            {
                var time = reader.ReadUInt32() + reader.ReadUInt32() / 1e6;
                first = first ?? time;
                var captured = reader.ReadInt32();
                reader.ReadInt32();
                var data = reader.ReadBytes(captured);
                if (data.Length < 14)
                    continue;
                // The first frame's source is taken as this machine's address.
                if (firstSource == null)
                    firstSource = data.Skip(6).Take(6).ToArray();
                var outbound = data.Skip(6).Take(6).SequenceEqual(firstSource);
                frames.Add(new KeyValuePair<KeyValuePair<uint, byte[]>, TimeSpan>(
                    new KeyValuePair<uint, byte[]>(outbound ? PacketFlagOnSend : PacketFlagOnReceive, data), TimeSpan.FromSeconds(time - first.Value)));
            }
        }
        return frames;
    }
}
