using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Utils.TrafficHistory;
using Xunit;

namespace NetBalancer.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// The last byte tells the two apart: the tests pick outbound frames by byte 11 (the source
        /// MAC's last byte) being 1, and inbound ones by its being 2.
        /// </summary>
        private static readonly byte[] Me = { 2, 0, 0, 0, 0, 1 }, Router = { 2, 0, 0, 0, 0, 2 };

        /// <summary>An Ethernet + IPv4 + TCP/UDP frame with the given payload length</summary>
        internal static byte[] Frame(bool outbound, byte protocol, ushort localPort, ushort remotePort, int payload)
        {
            // IPv4 header (20) plus TCP (20) or UDP (8) header plus payload. TCP with 100 bytes
            // gives 140, and the frame is 154 with the 14-byte Ethernet header.
            var ipLength = 20 + (protocol == 6 ? 20 : 8) + payload;
            var frame = new byte[14 + ipLength];
            // Source MAC at byte 6, destination at byte 0; swapping them flips the direction the
            // tests infer.
            Array.Copy(outbound ? Me : Router, 0, frame, 6, 6);
            Array.Copy(outbound ? Router : Me, 0, frame, 0, 6);
            // EtherType 0x0800 (IPv4); byte 13 stays zero.
            frame[12] = 0x08;
            byte[] local = { 192, 168, 1, 5 }, remote = { 10, 1, 2, 3 };
            // Version 4 with a header of 5 words (20 bytes). Checksums and the UDP length stay
            // zero.
            frame[14] = 0x45;
            // Total length is big-endian and excludes the Ethernet header.
            frame[16] = (byte)(ipLength >> 8);
            frame[17] = (byte)ipLength;
            frame[22] = 64;
            frame[23] = protocol;
            // Source address at 26, destination at 30; the local side is always 192.168.1.5.
            Array.Copy(outbound ? local : remote, 0, frame, 26, 4);
            Array.Copy(outbound ? remote : local, 0, frame, 30, 4);
            ushort src = outbound ? localPort : remotePort, dst = outbound ? remotePort : localPort;
            // Ports are big-endian: source at 34, destination at 36.
            frame[34] = (byte)(src >> 8);
            frame[35] = (byte)src;
            frame[36] = (byte)(dst >> 8);
            frame[37] = (byte)dst;
            // TCP data offset of 5 words (20 bytes) in the high nibble of byte 46 (34 + 12).
            if (protocol == 6)
                frame[46] = 0x50;
            return frame;
        }

        /// <summary>A pcap file of the frames, each captured the given seconds after the one before</summary>
        internal static string Pcap(IEnumerable<byte[]> frames, uint gap = 0)
        {
            uint second = 0;
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pcap");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // BinaryWriter writes little-endian, so the magic marks a little-endian file:
                // version 2.4, zone 0, sigfigs 0, snaplen 65535, link type 1 (Ethernet).
                writer.Write(0xa1b2c3d4u);
                writer.Write((ushort)2);
                writer.Write((ushort)4);
                writer.Write(0);
                writer.Write(0);
                writer.Write(65535);
                writer.Write(1);
                foreach (var frame in frames)
                {
                    // Timestamps start at second 0 and grow by the gap; with a gap of 1 the frames
                    // fall at 0, 1, 2 and so on.
                    writer.Write(second);
                    second += gap;
                    writer.Write(0);
                    // Captured and original lengths match, so no frame is truncated.
                    writer.Write(frame.Length);
                    writer.Write(frame.Length);
                    writer.Write(frame);
                }
            }
            return file;
        }

        [Fact]
        public void MonitoringAnAdapterPassesAndCountsItsPackets()
        {
            var frames = new[]
            {
                Frame(true, 6, 50000, 443, 100), Frame(false, 6, 50000, 443, 1000), Frame(false, 6, 50000, 443, 1000),
                Frame(true, 17, 40000, 53, 30), Frame(false, 17, 40000, 53, 90)
            };
            // a frame a second: the last second's flows are written when monitoring stops
            RegistrySettings.SetValue("DriverPcapFile", Pcap(frames, 1));
            var adapter = NetworkAdapter.AllAdapters.First();
            // The counters keep running across tests, so only the difference from here counts.
            long before = NativeAdapterApi.SentToAdapter + NativeAdapterApi.SentToStack;
            // the adapter's saved history may hold a service's traffic of a few seconds ago
            var started = DateTime.Now;
            // the flows in the database file by their well-known ports' names, read apart from the
            // engine's write queue (which its own reads write first)
            Func<string, long> stored = name =>
            {
                using (var db = new SQLiteConnection("Data Source=" + SqlExecutor.DatabasePath, true))
                using (var query = new SQLiteCommand("SELECT SUM(up + down) FROM traffic JOIN protocols ON protocols.id = traffic.protocol_id " +
                    "WHERE protocols.name = @1 AND adapter_id = @2 AND at >= @3", db))
                {
                    db.Open();
                    query.Parameters.AddWithValue("@1", name);
                    query.Parameters.AddWithValue("@2", adapter.InternalName);
                    query.Parameters.AddWithValue("@3", TimeUtil.ToUnix(started));
                    var sum = query.ExecuteScalar();
                    // SUM over no rows is NULL, read here as 0.
                    return sum is DBNull ? 0 : (long)sum;
                }
            };

            AdaptersManager.InitBalancing();
            // Baselines are taken before monitoring starts, so the final checks see only this
            // run's flows.
            long https = stored("HTTPS"), dns = stored("DNS");
            AdaptersManager.SetAdapterMonitoring(adapter.Id, true);
            // Waits up to 100 × 100 ms for every frame to be passed to the adapter or the stack.
            for (var i = 0; i < 100 && NativeAdapterApi.SentToAdapter + NativeAdapterApi.SentToStack - before < frames.Length; i++)
                Thread.Sleep(100);

            try
            {
                Assert.Equal(frames.Length, NativeAdapterApi.SentToAdapter + NativeAdapterApi.SentToStack - before);
                var totals = AdaptersManager.GetTrafficTotals(adapter);
                // Outbound frames are 154 + 72 = 226 bytes, counted with their Ethernet headers.
                Assert.Equal((ulong)frames.Where(f => f[6] == 2 && f[11] == 1).Sum(f => f.Length), totals.Aggregate(0UL, (s, t) => s + t.Outgoing));
                // Inbound frames are 1054 + 1054 + 132 = 2240 bytes.
                Assert.Equal((ulong)frames.Where(f => f[11] == 2).Sum(f => f.Length), totals.Aggregate(0UL, (s, t) => s + t.Incoming));
                Assert.True(adapter.IsMonitored);

                // the history takes the second's traffic on the next update round
                Func<ulong> history = () => AdaptersManager.GetTrafficHistory(adapter, TimeUnit.Second, 10)
                    .Where(d => d != null && d.Date >= started).SelectMany(d => d.Items).Aggregate(0UL, (s, t) => s + t.In + t.Out);
                // Waits up to 5 s for the history to reach all 2466 bytes.
                for (var i = 0; i < 50 && history() != (ulong)frames.Sum(f => f.Length); i++)
                    Thread.Sleep(100);
                Assert.Equal((ulong)frames.Sum(f => f.Length), history());
            }
            finally
            {
                // Monitoring stops before balancing does; stopping is what writes the last
                // second's flows.
                AdaptersManager.SetAdapterMonitoring(adapter.Id, false);
                AdaptersManager.StopBalancing(false);
            }
            Assert.False(adapter.IsMonitored);

            // stopping wrote all of it, the last second's too
            Assert.Equal(frames.Take(3).Sum(f => f.Length), stored("HTTPS") - https);
            Assert.Equal(frames.Skip(3).Sum(f => f.Length), stored("DNS") - dns);
        }

        [Fact]
        public void BlockingAllTrafficHoldsWhatComesUntilItIsLifted()
        {
            // the second frame comes a second after the first
            var frames = new[] { Frame(false, 17, 40000, 53, 10), Frame(false, 17, 40000, 53, 20) };
            RegistrySettings.SetValue("DriverPcapFile", Pcap(frames, 1));
            var adapter = NetworkAdapter.AllAdapters.First();
            Func<long> passed = () => NativeAdapterApi.SentToAdapter + NativeAdapterApi.SentToStack;
            long before = passed();

            AdaptersManager.InitBalancing();
            // Blocking is set before monitoring starts, so no round runs unblocked.
            AdaptersManager.IsTrafficBlocked = true;
            AdaptersManager.SetAdapterMonitoring(adapter.Id, true);
            try
            {
                // the round in hand is finished, what comes after it waits
                Thread.Sleep(2500);
                Assert.Equal(1, passed() - before);
                AdaptersManager.IsTrafficBlocked = false;
                for (var i = 0; i < 50 && passed() - before < frames.Length; i++)
                    Thread.Sleep(100);
                Assert.Equal(frames.Length, passed() - before);
            }
            finally
            {
                // The flag is static; left set, it would hold the next test's traffic.
                AdaptersManager.IsTrafficBlocked = false;
                AdaptersManager.SetAdapterMonitoring(adapter.Id, false);
                AdaptersManager.StopBalancing(false);
            }
        }
    }
}
