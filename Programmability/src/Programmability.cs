/*
 * Lets rule code classify packets and choose an action for them. Packet and Context carry a
 * packet's fields and a rule's counters into two entry points: RuleScriptCondition returns a plain
 * match result, and ProgrammaticRule picks an action. ProgrammaticRule first clears the shared
 * fields priority and dscpVal, then calls helper methods that overwrite them, and finally returns
 * both as a tuple. The last helper called decides the result. The constants give names to
 * EtherType and IP protocol numbers that rule code can compare with Packet.ethProto and
 * Packet.ipProto.
 */
using System;

namespace Programmability
{
    [System.Security.Permissions.IsolatedStorageFilePermission(System.Security.Permissions.SecurityAction.PermitOnly, UsageAllowed=System.Security.Permissions.IsolatedStorageContainment.None)]
    public class Program
    {
        /// <summary>
        /// Holds the action chosen during the current ProgrammaticRule call; null means the packet
        /// passes with no action.
        /// </summary>
        private Priority priority;
        /// <summary>
        /// Holds the DSCP byte set by dscp during the current call; null means no mark is
        /// requested.
        /// </summary>
        private Nullable<byte> dscpVal;

        private const ushort None = 0;
        private const ushort IpV4=0x0800;
        private const ushort Arp=0x0806;
        private const ushort ReverseArp=0x8035;
        private const ushort WakeOnLan=0x0842;
        private const ushort AppleTalk=0x809B;
        private const ushort AppleTalkArp=0x80F3;
        private const ushort VLanTaggedFrame=0x8100;
        private const ushort NovellInternetworkPacketExchange=0x8137;
        private const ushort Novell=0x8138;
        private const ushort IpV6=0x86DD;
        private const ushort MacControl=0x8808;
        private const ushort CobraNet=0x8819;
        private const ushort MultiprotocolLabelSwitchingUnicast=0x8847;
        private const ushort MultiprotocolLabelSwitchingMulticast=0x8848;
        private const ushort PointToPointProtocolOverEthernetDiscoveryStage=0x8863;
        private const ushort PointToPointProtocolOverEthernetSessionStage=0x8864;
        private const ushort ExtensibleAuthenticationProtocolOverLan=0x888E;
        private const ushort HyperScsi=0x889A;
        private const ushort AtaOverEthernet=0x88A2;
        private const ushort EtherCatProtocol=0x88A4;
        private const ushort ProviderBridging=0x88A8;
        private const ushort AvbTransportProtocol=0x88B5;
        private const ushort LLDP=0x88CC;
        private const ushort SerialRealTimeCommunicationSystemIii=0x88CD;
        private const int CircuitEmulationServicesOverEthernet=0x88D8;
        private const ushort HomePlug=0x88E1;
        private const ushort MacSecurity=0x88E5;
        private const ushort PrecisionTimeProtocol=0x88F7;
        private const ushort ConnectivityFaultManagementOrOperationsAdministrationManagement=0x8902;
        private const ushort FibreChannelOverEthernet=0x8906;
        private const ushort FibreChannelOverEthernetInitializationProtocol=0x8914;
        private const ushort QInQ=0x9100;
        private const ushort VeritasLowLatencyTransport=0xCAFE;

        private const ushort Loop =   0x60;
        private const ushort Echo   = 0x20;
        
        private const ushort IP		=0;	/* dummy for IP */
        private const ushort HOPOPTS	=0;	/* IPv6 hop-by-hop options	*/
        private const ushort ICMP     =1;	/* internet control message protocol	*/
        private const ushort IGMP     =2;	/* internet group management protocol	*/
        private const ushort IPIP     =4;	/* IPIP tunnels (older KA9Q tunnels use 94) */
        private const ushort TCP      =6;	/* transmission control protocol	*/
        private const ushort EGP      =8;	/* exterior gateway protocol		*/
        private const ushort PUP      =12;	/* PUP protocol				*/
        private const ushort UDP      =17;	/* user datagram protocol		*/
        private const ushort IDP      =22;	/* XNS idp protocol			*/
        private const ushort TP		=29; 	/* SO Transport Protocol Class 4	*/    
        private const ushort IPV6     =41;	/* IPv6-in-IPv4 tunnelling		*/
        private const ushort ROUTING  =43;	/* IPv6 routing header			*/
        private const ushort FRAGMENT =44;	/* IPv6 fragmentation header		*/
        private const ushort RSVP     =46;	/* Reservation Protocol			*/
        private const ushort GRE      =47;	/* General Routing Encapsulation	*/
        private const ushort ESP      =50;	/* encapsulating security payload	*/
        private const ushort AH       =51;	/* authentication header		*/
        private const ushort ICMPV6   =58;	/* ICMPv6				*/
        private const ushort NONE     =59;	/* IPv6 no next header			*/
        private const ushort DSTOPTS  =60;	/* IPv6 destination options		*/
        private const ushort MTP      =92;	/* Multicast Transport Protocol		*/
        private const ushort ENCAP    =98;	/* Encapsulation Header			*/
        private const ushort PIM      =103;	/* Protocol Independent Multicast	*/
        private const ushort COMP     =108;	/* Compression Header Protocol		*/
        private const ushort RAW      =255;	/* Raw IP packets			*/
        private const ushort MASK     =0x0f;     /* precedence mask */

        /// <summary>
        /// Consecutive int codes from 0 to 4, the same type as the unit parameter of traffic.
        /// </summary>
        private const int seconds = 0;
        private const int minutes = 1;
        private const int hours = 2;
        private const int days = 3;
        private const int months = 4;

        private bool outgoing;
        private bool incoming = true;

        private extern ulong traffic(int time, int unit, bool incoming);

        /// <summary>
        /// Matches BitTorrent traffic whose country is "US", and also every ICMP packet (ipProto 1)
        /// whatever its app or country. String == compares ordinally and case-sensitively, and a
        /// null appProto or country simply fails to match.
        /// </summary>
        public bool RuleScriptCondition(Packet packet, Context context)
        {
            return (packet.appProto == "BitTorrent" && packet.country == "US") || (packet.ipProto == ICMP);
        }

        /// <summary>
        /// Both returned items can be null; (null, null) means the packet passes unchanged.
        /// </summary>
        public System.Tuple<Priority, Nullable<byte>> ProgrammaticRule(Packet packet, Context context)
        {
            // The fields persist on the instance between calls, so without this reset the previous
            // packet's action or mark would be returned again.
            priority = null;
            dscpVal = null;

            // Only UK packets get an action: if incoming is true they are prioritized high,
            // otherwise they are limited to a traffic limit of 100000 with packetsLimit 0. For
            // example, a UK packet with incoming false returns (isLimited, null) whatever its
            // outgoing flag says.
            if (packet.country == "UK")
            {
                if (packet.incoming)
                    high();
                else
                    limit(100000UL);
            }
            else 
                pass();

            return Tuple.Create(priority, dscpVal);
        }

        /// <summary>
        /// Every action helper builds a new Priority with one flag set and replaces the field, so
        /// an earlier helper's result, including a perConnection setting, is discarded.
        /// </summary>
        private Priority high() { priority = new Priority { isHigh = true }; return priority; }
        private Priority normal() { priority = new Priority { isNormal = true }; return priority; }
        private Priority low() { priority = new Priority { isLow = true }; return priority; }
        private Priority block() { priority = new Priority { isBlocked = true }; return priority; }
        private Priority ignore() { priority = new Priority { isIgnored = true }; return priority; }
        /// <summary>
        /// If packet is omitted, packetsLimit stays 0 and only the traffic limit is set.
        /// </summary>
        private Priority limit(ulong traffic, ulong packet = 0) { priority = new Priority { isLimited = true, trafficLimit = traffic, packetsLimit = packet }; return priority; }
        private Priority delay(uint delay, uint jitter = 0) { priority = new Priority { isDelayed = true, delay = delay, jitter = jitter }; return priority; }
        private Priority drop(double rate) { priority = new Priority { isDropped = true, dropRate = rate }; return priority; }
        private Priority custom(ulong trafficLimit, ulong packetsLimit, uint delay, uint jitter, double dropRate) 
        { priority = new Priority { isCustom = true, trafficLimit = trafficLimit, packetsLimit = packetsLimit, delay = delay, jitter = jitter, dropRate = dropRate}; return priority; }
        /// <summary>
        /// Clears any action set so far, so the returned priority is null.
        /// </summary>
        private Priority pass() { priority = null; return priority; }

        /// <summary>
        /// Builds a type-of-service value: precedence goes in bits 3 and up, followed by the delay
        /// (4), throughput (2) and reliability (1) flags. For example, precedence 5 with delay and
        /// reliability gives 40 + 4 + 1 = 45.
        /// </summary>
        private void dscp(int precedence, bool delay, bool throughput, bool reliability)
        {
            int v = (precedence << 3);
            v += delay?4:0;
            v += throughput?2:0;
            v += reliability?1:0;

            // Shifts the value two bits left into the DSCP position, so 45 becomes 180. The byte
            // cast drops higher bits; precedence 8 gives 256, which is stored as 0.
            dscpVal = (byte)((v<<2));
        }

        /// <summary>
        /// Keeps the current action and only sets its flag. If no action exists yet, it creates a
        /// blank Priority with every action flag false. A later action helper replaces that object,
        /// so this must be called after the helper.
        /// </summary>
        private void perconnection(bool val) { priority = priority ?? new Priority(); priority.perConnection = val; }
        /// <summary>
        /// Short alias that forwards to perconnection.
        /// </summary>
        private void percon(bool val) { perconnection(val); }
    }

    /// <summary>
    /// Fields describing one packet that conditions read. incoming and outgoing are separate flags,
    /// and the rules test them independently.
    /// </summary>
    public class Packet
    {
        public bool ack;
        public bool syn;
        public bool outgoing;
        public bool incoming;
        public byte[] localIp;
        public byte[] remoteIp;
        public int localPort;
        public int remotePort;
        public ushort ethProto;
        public ushort ipProto;
        public string appProto;
        public string country;
        public int filter;
        public long pid;
        public string executable;
        public string exeName;
        public string user;
        public string adapter;
        public string ssid; 
    }

    /// <summary>
    /// Per-rule data passed alongside the packet: the rule's name, byte counters, and a tag object
    /// for rule code to use.
    /// </summary>
    public class Context
    {
        public string ruleName;
        public ulong downloaded;
        public ulong uploaded;
        public object tag;
    }

    /// <summary>
    /// Describes an action. Each helper sets exactly one is* flag, and custom sets isCustom
    /// together with every limit, delay and drop parameter. Fields a helper does not set keep their
    /// zero defaults.
    /// </summary>
    public class Priority
    {
        public bool isHigh;
        public bool isNormal;
        public bool isLow;
        public bool isBlocked;
        public bool isIgnored;
        public bool isLimited;
        public ulong trafficLimit;
        public ulong packetsLimit;
        public bool isDelayed;
        public uint delay;
        public uint jitter;
        public bool isDropped;
        public double dropRate;
        public bool isCustom;
        public bool perConnection;
    }
}
