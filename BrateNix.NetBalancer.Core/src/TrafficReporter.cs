using System;
using System.Collections.Concurrent;
using Events;

/// <summary>
/// Adds up an adapter's traffic while cloud sync reports it, and hands the sums to the sync engine
/// once a minute as traffic events.
/// </summary>
public class TrafficReporter
{
    private static readonly ConcurrentQueue<TotalTrafficEvent> Pending = new ConcurrentQueue<TotalTrafficEvent>();

    private readonly AdapterBalancer adapter;
    private ulong downloaded, uploaded;
    private DateTime lastReport = DateTime.Now;

    public TrafficReporter(AdapterBalancer adapter)
    {
        this.adapter = adapter;
    }

    public void Accumulate(PacketState packet)
    {
        lock (this)
        {
            if (packet.IsOutbound)
                uploaded += packet.PacketLength;
            else
                downloaded += packet.PacketLength;
        }
    }

    /// <summary>Queues the sums of the last minute, once a minute has passed</summary>
    public void ReportTraffic()
    {
        lock (this)
        {
            if (DateTime.Now - lastReport < TimeSpan.FromMinutes(1))
                return;
            lastReport = DateTime.Now;
            if (downloaded == 0 && uploaded == 0)
                return;
            Pending.Enqueue(new TotalTrafficEvent { Time = DateTime.UtcNow, Downloaded = downloaded, Uploaded = uploaded });
            downloaded = uploaded = 0;
        }
    }

    /// <summary>Hands every queued sum to the sync engine</summary>
    public static void Flush()
    {
        TotalTrafficEvent item;
        while (Pending.TryDequeue(out item))
            PacketTracker.Send(item);
    }
}
