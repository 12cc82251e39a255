using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Connections;

/// <summary>
/// The connections the packet engine sees, found by protocol and both end points, and the web
/// addresses asked for on them. A connection idle for two minutes is forgotten.
/// </summary>
public static class ConnectionManager
{
    private const long IdleMilliseconds = 120000;

    private static readonly ConcurrentDictionary<string, NetworkConnection> Connections = new ConcurrentDictionary<string, NetworkConnection>();
    private static readonly ConcurrentDictionary<Guid, string> Urls = new ConcurrentDictionary<Guid, string>();
    private static readonly ConcurrentDictionary<Guid, bool> Blocked = new ConcurrentDictionary<Guid, bool>();
    private static long lastSweep;

    public static event EventHandler<ProcessEventArgs> ItemRemoved;

    /// <summary>
    /// The connection of the packet, made on its first packet; returns its id.
    /// </summary>
    public static Guid FindConnection(PacketState packet, NetworkAdapter adapter, long now, out long lastActivity, out NetworkConnection connection)
    {
        // Protocol plus both end points form the key, so each distinct address and port pair on a
        // protocol counts as one connection.
        var key = string.Format("{0}|{1}:{2}|{3}:{4}", packet.Protocol, packet.LocalAddress, packet.LocalPort, packet.RemoteAddress, packet.RemotePort);
        // GetOrAdd keeps one value per key. Under contention the factory may run more than once,
        // but only one result is stored and returned.
        connection = Connections.GetOrAdd(key, _ => new NetworkConnection
        {
            Id = Guid.NewGuid(),
            Protocol = packet.Protocol,
            LocalAddress = packet.LocalAddress,
            LocalPort = packet.LocalPort,
            RemoteAddress = packet.RemoteAddress,
            RemotePort = packet.RemotePort,
            AdapterId = adapter == null ? -1 : adapter.Id,
            State = MibTcpState.Established,
            Process = ProcessDefaults.FindOwner(packet.Protocol, packet.LocalPort),
            StartedAt = DateTime.Now,
            LastActivity = now
        });
        // The previous activity time is handed back before it is updated. On the first packet it
        // equals now.
        lastActivity = connection.LastActivity;
        connection.LastActivity = now;
        // Block state is read by id on every packet, so BlockConnections takes effect from the
        // next packet.
        connection.IsBlocked = Blocked.ContainsKey(connection.Id);
        RemoveIdle(now);
        return connection.Id;
    }

    public static void AddUrl(Guid connectionId, string url)
    {
        if (url != null)
            Urls[connectionId] = url;
    }

    public static bool HasUrl(Guid connectionId)
    {
        return Urls.ContainsKey(connectionId);
    }

    public static bool TryGetWebUrl(Guid connectionId, out string url)
    {
        return Urls.TryGetValue(connectionId, out url);
    }

    public static List<NetworkConnection> GetConnections()
    {
        return Connections.Values.ToList();
    }

    public static int GetConnectionCount()
    {
        return Connections.Count;
    }

    public static int GetOnlineProcessesCount()
    {
        return Connections.Values.Where(c => c.Process != null).Select(c => c.Process.pid).Distinct().Count();
    }

    public static void BlockConnections(params Guid[] ids)
    {
        foreach (var id in ids)
            Blocked[id] = true;
    }

    public static void UnblockConnections(params Guid[] ids)
    {
        bool removed;
        foreach (var id in ids)
            Blocked.TryRemove(id, out removed);
    }

    public static bool IsBlocked(Guid connectionId)
    {
        return Blocked.ContainsKey(connectionId);
    }

    /// <summary>Forgets every connection</summary>
    public static void Destroy()
    {
        Connections.Clear();
        Urls.Clear();
    }

    /// <summary>
    /// now and LastActivity are in milliseconds. A difference over 120000, two minutes, counts as
    /// idle.
    /// </summary>
    private static void RemoveIdle(long now)
    {
        // once a second at most
        if (now - System.Threading.Interlocked.Read(ref lastSweep) < 1000)
            return;
        System.Threading.Interlocked.Exchange(ref lastSweep, now);
        // ToArray snapshots the idle pairs before any of them are removed.
        foreach (var pair in Connections.Where(p => now - p.Value.LastActivity > IdleMilliseconds).ToArray())
        {
            NetworkConnection removed;
            string url;
            // Only a successful TryRemove raises ItemRemoved, so a connection is reported once
            // even when two sweeps overlap.
            if (Connections.TryRemove(pair.Key, out removed))
            {
                Urls.TryRemove(removed.Id, out url);
                ItemRemoved?.Invoke(null, new ProcessEventArgs { Item = removed });
            }
        }
    }
}
