using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BrateNix.NetBalancer.Core;

/// <summary>
/// Counts traffic per key (process, executable, connection or rule): bytes and packets of the
/// limit window, which the engine checks limits against and resets each second; bytes and packets
/// since the last read, which go to the history; and the bytes in total.
/// </summary>
public class TrafficMonitor<T>
{
    private class Counters
    {
        public ulong WindowIn, WindowOut, WindowPacketsIn, WindowPacketsOut;
        public ulong ReadIn, ReadOut, PacketsIn, PacketsOut, TotalIn, TotalOut;
    }

    private readonly ConcurrentDictionary<T, Counters> counters;

    public event EventHandler<MonitorNotificationEventArgs> MonitorNotificationRaised;

    public TrafficMonitor(int capacity = 1000)
    {
        counters = new ConcurrentDictionary<T, Counters>(Environment.ProcessorCount, capacity);
    }

    /// <summary>
    /// A new monitor for an adapter's traffic.
    /// </summary>
    public static TrafficMonitor<T> Load(int adapterId)
    {
        return new TrafficMonitor<T>();
    }

    public void AddTraffic(bool outbound, uint length, T id)
    {
        if (id == null)
            return;
        var c = counters.GetOrAdd(id, _ => new Counters());
        lock (c)
        {
            if (outbound)
            {
                c.WindowOut += length;
                c.WindowPacketsOut++;
                c.ReadOut += length;
                c.PacketsOut++;
                c.TotalOut += length;
            }
            else
            {
                c.WindowIn += length;
                c.WindowPacketsIn++;
                c.ReadIn += length;
                c.PacketsIn++;
                c.TotalIn += length;
            }
        }
    }

    /// <summary>Bytes of the key in one direction in the limit window</summary>
    public ulong GetIncoming(T id, bool outbound)
    {
        Counters c;
        return id != null && counters.TryGetValue(id, out c) ? (outbound ? c.WindowOut : c.WindowIn) : 0;
    }

    /// <summary>Packets of the key in one direction in the limit window</summary>
    public ulong GetOutgoing(T id, bool outbound)
    {
        Counters c;
        return id != null && counters.TryGetValue(id, out c) ? (outbound ? c.WindowPacketsOut : c.WindowPacketsIn) : 0;
    }

    /// <summary>The bytes since the last read</summary>
    public TrafficData<T>[] GetTraffic()
    {
        return counters.Select(p => new TrafficData<T> { Id = p.Key, Incoming = p.Value.ReadIn, Outgoing = p.Value.ReadOut }).ToArray();
    }

    /// <summary>The packets since the last read</summary>
    public PacketData<T>[] GetPackets()
    {
        return counters.Select(p => new PacketData<T> { Id = p.Key, In = p.Value.PacketsIn, Out = p.Value.PacketsOut }).ToArray();
    }

    public TrafficData<T>[] GetTotals()
    {
        return counters.Select(p => new TrafficData<T> { Id = p.Key, Incoming = p.Value.TotalIn, Outgoing = p.Value.TotalOut }).ToArray();
    }

    /// <summary>The bytes since the last read, which then start again</summary>
    public TrafficData<T>[] ReadWithReset()
    {
        var result = counters.Select(p =>
        {
            lock (p.Value)
            {
                var data = new TrafficData<T> { Id = p.Key, Incoming = p.Value.ReadIn, Outgoing = p.Value.ReadOut };
                p.Value.ReadIn = p.Value.ReadOut = p.Value.PacketsIn = p.Value.PacketsOut = 0;
                return data;
            }
        }).ToArray();
        return result;
    }

    /// <summary>Starts a new read and a new limit window</summary>
    public void StartTrafficMonitor()
    {
        ReadWithReset();
        ResetAllLimits();
    }

    /// <summary>Starts a new limit window for every key</summary>
    public void ResetAllLimits()
    {
        foreach (var c in counters.Values)
            lock (c)
                c.WindowIn = c.WindowOut = c.WindowPacketsIn = c.WindowPacketsOut = 0;
    }

    public void ResetLimits()
    {
        ResetAllLimits();
    }

    /// <summary>Starts a new limit window for the given keys</summary>
    public void ResetLimits(IEnumerable<T> ids)
    {
        foreach (var id in ids)
            ResetLimits(id);
    }

    public void ResetLimits(T id)
    {
        Counters c;
        if (id != null && counters.TryGetValue(id, out c))
            lock (c)
                c.WindowIn = c.WindowOut = c.WindowPacketsIn = c.WindowPacketsOut = 0;
    }

    /// <summary>Forgets the given keys, or every key when ids is null</summary>
    public void ResetTrafficMonitor(IEnumerable<T> ids)
    {
        if (ids == null)
        {
            counters.Clear();
            return;
        }
        Counters removed;
        foreach (var id in ids)
            counters.TryRemove(id, out removed);
    }

    /// <summary>Totals saved by an earlier run, where the file exists</summary>
    public void LoadSnapshot(string path)
    {
        try
        {
            foreach (var item in DataStorer.Load(path, new TrafficData<T>[0], false) ?? new TrafficData<T>[0])
            {
                var c = counters.GetOrAdd(item.Id, _ => new Counters());
                c.TotalIn += item.Incoming;
                c.TotalOut += item.Outgoing;
            }
        }
        catch (Exception ex)
        {
            MonitorNotificationRaised?.Invoke(this, new MonitorNotificationEventArgs { Exception = ex });
        }
    }

    /// <summary>Packet counts saved by an earlier run, where the file exists</summary>
    public void LoadIntervals(string path)
    {
        try
        {
            foreach (var item in DataStorer.Load(path, new PacketData<T>[0], false) ?? new PacketData<T>[0])
            {
                var c = counters.GetOrAdd(item.Id, _ => new Counters());
                c.PacketsIn += item.In;
                c.PacketsOut += item.Out;
            }
        }
        catch (Exception ex)
        {
            MonitorNotificationRaised?.Invoke(this, new MonitorNotificationEventArgs { Exception = ex });
        }
    }
}

public class MonitorNotificationEventArgs : EventArgs
{
    public Exception Exception { get; set; }
}
