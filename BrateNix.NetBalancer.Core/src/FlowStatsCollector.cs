/*
 * Collects sent and received byte counts for each adapter Guid, grouped by a packed three-part
 * traffic key, and writes them to the database once per time bucket. Accumulate packs both counts
 * into one ulong per Guid inside a nested concurrent dictionary and updates it with
 * compare-and-swap retries. When a sample's timestamp passes the current bucket start plus the
 * configured resolution, Flush takes a snapshot of the counters, clears them and hands the rows to
 * SendToDb. SendToDb unpacks each key, labels it through GetHostInfo and the static lookup tables,
 * and stores it row by row. The bucket start and the counter dictionaries are shared by all
 * callers of one instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PacketDotNet;
using BrateNix.NetBalancer.Core.Utils;

internal class FlowStatsCollector
{
	private readonly string connectionString;
	/// <summary>
	/// Maps the high key part to a name, indexed by port; it is filled by the static constructor
	/// and read only by GetHostInfo.
	/// </summary>
	private static readonly ConcurrentDictionary<ushort, string> ipNames = new ConcurrentDictionary<ushort, string>();
	/// <summary>
	/// Names the middle key part in GetHostInfo; a value missing from this table is the only way
	/// the lookup goes on to the ether-type check.
	/// </summary>
	private static readonly ConcurrentDictionary<int, string> ipProtocols = new ConcurrentDictionary<int, string>
		{
			[0] = "HOPOPT",
			[1] = "ICMP",
			[2] = "IGMP",
			[3] = "GGP",
			[4] = "IPv4",
			[5] = "ST",
			[6] = "TCP",
			[7] = "CBT",
			[8] = "EGP",
			[9] = "IGP",
			[10] = "BBN-RCC-MON",
			[11] = "NVP-II",
			[12] = "PUP",
			[13] = "ARGUS",
			[14] = "EMCON",
			[15] = "XNET",
			[16] = "CHAOS",
			[17] = "UDP",
			[18] = "MUX",
			[19] = "DCN-MEAS",
			[20] = "HMP",
			[21] = "PRM",
			[22] = "XNS-IDP",
			[23] = "TRUNK-1",
			[24] = "TRUNK-2",
			[25] = "LEAF-1",
			[26] = "LEAF-2",
			[27] = "RDP",
			[28] = "IRTP",
			[29] = "ISO-TP4",
			[30] = "NETBLT",
			[31] = "MFE-NSP",
			[32] = "MERIT-INP",
			[33] = "DCCP",
			[34] = "3PC",
			[35] = "IDPR",
			[36] = "XTP",
			[37] = "DDP",
			[38] = "IDPR-CMTP",
			[39] = "TP++",
			[40] = "IL",
			[41] = "IPv6",
			[42] = "SDRP",
			[43] = "IPv6-Route",
			[44] = "IPv6-Frag",
			[45] = "IDRP",
			[46] = "RSVP",
			[47] = "GRE",
			[48] = "DSR",
			[49] = "BNA",
			[50] = "ESP",
			[51] = "AH",
			[52] = "I-NLSP",
			[53] = "SWIPE",
			[54] = "NARP",
			[55] = "MOBILE",
			[56] = "TLSP",
			[57] = "SKIP",
			[58] = "IPv6-ICMP",
			[59] = "IPv6-NoNxt",
			[60] = "IPv6-Opts",
			[62] = "CFTP",
			[64] = "SAT-EXPAK",
			[65] = "KRYPTOLAN",
			[66] = "RVD",
			[67] = "IPPC",
			[69] = "SAT-MON",
			[70] = "VISA",
			[71] = "IPCV",
			[72] = "CPNX",
			[73] = "CPHB",
			[74] = "WSN",
			[75] = "PVP",
			[76] = "BR-SAT-MON",
			[77] = "SUN-ND",
			[78] = "WB-MON",
			[79] = "WB-EXPAK",
			[80] = "ISO-IP",
			[81] = "VMTP",
			[82] = "SECURE-VMTP",
			[83] = "VINES",
			[84] = "TTP",
			[84] = "IPTM",
			[85] = "NSFNET-IGP",
			[86] = "DGP",
			[87] = "TCF",
			[88] = "EIGRP",
			[89] = "OSPFIGP",
			[90] = "Sprite-RPC",
			[91] = "LARP",
			[92] = "MTP",
			[93] = "AX.25",
			[94] = "IPIP",
			[95] = "MICP",
			[96] = "SCC-SP",
			[97] = "ETHERIP",
			[98] = "ENCAP",
			[100] = "GMTP",
			[101] = "IFMP",
			[102] = "PNNI",
			[103] = "PIM",
			[104] = "ARIS",
			[105] = "SCPS",
			[106] = "QNX",
			[107] = "A/N",
			[108] = "IPComp",
			[109] = "SNP",
			[110] = "Compaq-Peer",
			[111] = "IPX-in-IP",
			[112] = "VRRP",
			[113] = "PGM",
			[115] = "L2TP",
			[116] = "DDX",
			[117] = "IATP",
			[118] = "STP",
			[119] = "SRP",
			[120] = "UTI",
			[121] = "SMP",
			[122] = "SM",
			[123] = "PTP",
			[124] = "ISIS over IPv4",
			[125] = "FIRE",
			[126] = "CRTP",
			[127] = "CRUDP",
			[128] = "SSCOPMCE",
			[129] = "IPLT",
			[130] = "SPS",
			[131] = "PIPE",
			[132] = "SCTP",
			[133] = "FC",
			[134] = "RSVP-E2E-IGNORE",
			[135] = "Mobility Header",
			[136] = "UDPLite",
			[137] = "MPLS-in-IP",
			[138] = "manet",
			[139] = "HIP",
			[140] = "Shim6",
			[141] = "WESP",
			[142] = "ROHC",
			[255] = "Reserved",
		};

	/// <summary>
	/// Names the low key part when GetHostInfo falls through to it; a value not found here is
	/// labelled "Ethernet".
	/// </summary>
	private static readonly ConcurrentDictionary<int, string> etherProtocols = new ConcurrentDictionary<int, string>
		{
			[0] = "None",
			[0x0800] = "IPv4",
			[0x0806] = "ARP",
			[0x8035] = "Reverse ARP",
			[0x0842] = "Wake On Lan",
			[0x809B] = "Apple Talk",
			[0x80F3] = "Apple Talk Arp",
			[0x8100] = "VLan Tagged Frame",
			[0x8137] = "Novell Internetwork Packet Exchange",
			[0x8138] = "Novell",
			[0x86DD] = "IPv6",
			[0x8808] = "MAC Control",
			[0x8819] = "CobraNet",
			[0x8847] = "Multiprotocol Label Switching Unicast",
			[0x8848] = "Multiprotocol Label Switching Multicast",
			[0x8863] = "Point-To-Point Protocol Over Ethernet Discovery Stage",
			[0x8864] = "Point-To-Point Protocol Over Ethernet Session Stage",
			[0x888E] = "Extensible Authentication Protocol Over Lan",
			[0x889a] = "Hyper Scsi",
			[0x88A2] = "Ata Over Ethernet",
			[0x88A4] = "Ether Cat Protocol",
			[0x88A8] = "Provider Bridging",
			[0x88B5] = "Avb Transport Protocol",
			[0x88CC] = "LLDP",
			[0x88CD] = "Serial Real-time Communication System III",
			[0x88D8] = "Circuit Emulation Services Over Ethernet",
			[0x88E1] = "Home-Plug",
			[0x88E5] = "MAC Security",
			[0x88F7] = "Precision Time Protocol",
			[0x8902] = "Connectivity Fault Management Or Operations Administration Management",
			[0x8906] = "Fibre Channel Over Ethernet",
			[0x8914] = "Fibre Channel Over Ethernet Initialization Protocol",
			[0x9100] = "QInQ",
			[0xCAFE] = "Veritas Low Latency Transport",
			[0x0060] = "Loop",
			[0x0200] = "Echo",
		};

	static FlowStatsCollector()
	{
		// Copies each ProtocolNames entry under its array index, so the port number is the lookup
		// key.
		for (ushort i = 0; i < DpiDetection.ProtocolNames.Length; i++) // Ports range from 0-65535
			ipNames[i] = DpiDetection.ProtocolNames[i];
	}

	/// <summary>
	/// Start of the bucket now collecting counts; it is read without the lock and only replaced
	/// under flushLock.
	/// </summary>
	private DateTime bucketId = TimeBuckets.GetBucketStart(DateTime.Now);

	private readonly object flushLock = new object();

	// [port, protocol, ether type] => [adapter, traffics] bucket
	private readonly ConcurrentDictionary<ulong, ConcurrentDictionary<Guid, ulong>> trafficsSummary = new ConcurrentDictionary<ulong, ConcurrentDictionary<Guid, ulong>>();

	public FlowStatsCollector(string connectionString)
	{
		this.connectionString = connectionString;
	}

	/// <summary>
	/// Adds one sample to the counters; depth counts retries, and after ten the sample is dropped.
	/// </summary>
	public void Accumulate(Guid guid, uint sent, uint received, ushort remoteA, ushort remoteB, ushort remoteC, DateTime ts, int depth = 0)
	{
		// The empty catch means Accumulate never throws to its caller; a failing sample is
		// discarded.
		try
		{
			depth++;

			if (depth > 10)
			{
				return;
			}

			var resolution = CoreSettings.Settings.TrafficResolution;
			// A setting below one becomes one second, so a bucket always spans at least a second.
			if (resolution < 1) resolution = 1;

			// Check if new epoch start
			if (ts > this.bucketId.AddSeconds(resolution))
			{
				// The check outside the lock keeps the common path lock-free; the recheck inside
				// stops a second waiting thread from flushing again after the first has moved
				// bucketId on.
				lock (this.flushLock)
				{
					if (ts > this.bucketId.AddSeconds(resolution))
					{
						// Rows are stamped with the bucket that is ending, and the returned task
						// is not awaited, so database writes run while accumulation goes on.
						this.Flush(this.bucketId, resolution);

						this.bucketId = TimeBuckets.GetBucketStart(ts);
					}
				}
			}

			// Example: remoteA 443, remoteB 6 and remoteC 0x0800 give 0x1BB_0006_0800, with
			// remoteA in bits 32 to 47, remoteB in bits 16 to 31 and remoteC in bits 0 to 15.
			var key = ((ulong)remoteA << 32 | (uint)(remoteB << 16) | remoteC);
			var dashboard = this.GetOrAdd(key, guid);

			if (dashboard == null)
			{
				return;
			}

			// The high 32 bits hold sent bytes and the low 32 bits hold received bytes. Example:
			// stored (10<<32)|20 plus sent 5 and received 3 gives (15<<32)|23.
			ulong value = dashboard[guid];
			uint valueSent = (uint)(value >> 32);
			uint valueReceived = (uint)(value & 4294967295); //0xffffffff
			valueSent += sent;
			valueReceived += received;

			ulong newValue = (ulong)valueSent << 32 | (valueReceived);

			// TryUpdate fails if another thread changed the value since it was read; the retry
			// rereads it and passes the current bucketId as the timestamp.
			if (!dashboard.TryUpdate(guid, newValue, value))
			{
				this.Accumulate(guid, sent, received, remoteA, remoteB, remoteC, this.bucketId, depth);
				return;
			}
			// check if the bucket is still the current one
			if (dashboard != this.GetOrAdd(key, guid))
				this.Accumulate(guid, sent, received, remoteA, remoteB, remoteC, this.bucketId, depth);
		}
		catch (Exception)
		{
		}
	}

	// returns last(the newest) value from bucket
	private ConcurrentDictionary<Guid, ulong> GetOrAdd(ulong key, Guid guid, int depth = 0)
	{
		// Makes sure both the key's inner dictionary and a zero entry for the guid exist. A failed
		// add or read is retried, and after ten tries it returns null.
		depth++;
		if (depth > 10)
			return null;

		if (!this.trafficsSummary.ContainsKey(key) && !this.trafficsSummary.TryAdd(key, new ConcurrentDictionary<Guid, ulong>()))
			return this.GetOrAdd(key, guid, depth);

		ConcurrentDictionary<Guid, ulong> actualKeyValue;
		if (!this.trafficsSummary.TryGetValue(key, out actualKeyValue))
			return this.GetOrAdd(key, guid, depth);

		if (!actualKeyValue.ContainsKey(guid) && !actualKeyValue.TryAdd(guid, 0))
			return this.GetOrAdd(key, guid, depth);

		return actualKeyValue;
	}

	/// <summary>
	/// Stores all accumulated traffic data to DB and clears current cache; the task ends when the
	/// rows are queued for the database.
	/// </summary>
	public Task Flush(DateTime ts, uint resolution)
	{
		var dataToStore = new List<Tuple<ulong, Guid, ulong>>();
		foreach (var bucket in this.trafficsSummary)
		{
			foreach (var trafficInfo in bucket.Value)
			{
				var hostPart = bucket.Key;
				var guid = trafficInfo.Key;
				var val = trafficInfo.Value;
				dataToStore.Add(Tuple.Create(hostPart, guid, val));
			}
			// Only the inner dictionaries are emptied; they stay in trafficsSummary, so GetOrAdd
			// keeps returning the same objects.
			bucket.Value.Clear();
		}

		// An empty snapshot makes no database call.
		return dataToStore.Count > 0 ? this.SendToDb(dataToStore, ts, resolution) : Task.CompletedTask;
	}

	private static void GetHostInfo(ushort remoteA, ushort remoteB, ushort remoteC, out ushort port, out int protocol, out string protocolName)
	{
		// The first non-zero part with a known name wins. Example: remoteA 0, remoteB 17 and
		// remoteC 0x0800 give port 17, protocol 4 and the name "UDP".
		if (remoteA != 0)
		{
			port = remoteA;
			protocol = 7;
			if (ipNames.TryGetValue(port, out protocolName))
				return;
		}

		port = remoteB;
		protocol = 4;
		if (ipProtocols.TryGetValue(port, out protocolName))
			return;

		// Here port stays remoteB and protocol stays 4; only the name becomes "IP".
		if (remoteC == 0x0800 || remoteC == 0x86DD)
		{
			protocolName = "IP";
			return;
		}

		// Example: remoteB 200 and remoteC 0x0806 give port 0x0806, protocol 3 and "ARP".
		port = remoteC;
		protocol = 3;
		if (!etherProtocols.TryGetValue(port, out protocolName))
			protocolName = "Ethernet";
	}

	// rows are {hostpart, guid, value}
	private async Task SendToDb(IEnumerable<Tuple<ulong, Guid, ulong>> dto, DateTime ts, uint resolution)
	{
		try
		{
			foreach (var row in dto)
			{
				var hostInfo = row.Item1;
				var guid = row.Item2;
				var traffics = row.Item3;
				// Reverses the packing done in Accumulate: bits 32 to 47, 16 to 31 and 0 to 15 of
				// the key, and the two 32-bit halves of the value.
				var remoteA = (ushort) (hostInfo >> 32 & ushort.MaxValue);
				var remoteB = (ushort) (hostInfo >> 16 & ushort.MaxValue);
				var remoteC = (ushort) (hostInfo & ushort.MaxValue);
				var sent = (uint) (traffics >> 32);
				var received = (uint) (traffics & 4294967295); //0xffffffff;

				ushort port;
				int protocol;
				string protocolName;
				GetHostInfo(remoteA, remoteB, remoteC, out port, out protocol, out protocolName);
				// Rows are written one at a time in snapshot order.
				await Database.AddTraffic(this.connectionString,
					guid,
					port,
					protocolName,
					protocol,
					ts,
					sent,
					received,
					resolution);
			}
		}
		catch (Exception exception)
		{
			// The first failing write ends the loop, so the rows after it are not stored.
			ErrorReporter2.Report(exception);
		}
	}
}
