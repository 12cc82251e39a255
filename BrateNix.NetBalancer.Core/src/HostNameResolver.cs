using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

public static partial class HostNameResolver
{
    /// <summary>
    /// Maps an address to its resolved name. ebt holds the name, and ebs holds the last time the
    /// entry was read or stored, which drives the one-hour eviction.
    /// </summary>
    private static readonly ConcurrentDictionary<string, HostNameEntry> Cache = new ConcurrentDictionary<string, HostNameEntry>();
    private static readonly ConcurrentQueue<string> Pending = new ConcurrentQueue<string>();
    private static readonly ManualResetEvent StopEvent = new ManualResetEvent(false);

    private static Thread worker;
    private static bool started;

    public static event HostResolvedHandler HostResolved;

    /// <summary>
    /// Never waits for DNS: it returns the cached name, or an empty string while the address is
    /// queued for the worker. The first call with an address starts the worker. A cache hit
    /// refreshes ebs, so names that are still being asked for are not evicted.
    /// </summary>
    public static string GetHostName(string address)
    {
        if (string.IsNullOrEmpty(address))
            return "";

        if (!started)
        {
            started = true;
            StartWorker();
        }

        HostNameEntry entry;
        if (Cache.TryGetValue(address, out entry))
        {
            entry.ebs = DateTime.Now;
            return entry.ebt;
        }

        if (!Pending.Contains(address))
            Pending.Enqueue(address);

        return "";
    }

    public static void StartWorker()
    {
        worker = new Thread(WorkerLoop) { IsBackground = true };
        // Reset comes before Start so that an earlier StopWorker does not end the new loop at
        // once.
        StopEvent.Reset();
        worker.Start();
    }

    public static void StopWorker()
    {
        StopEvent.Set();
        worker?.Join(1000);
    }

    private static void WorkerLoop()
    {
        // Runs about once a second: it drains the queue, checking for stop between lookups, then
        // drops entries not read for over an hour. Exceptions are swallowed so the loop keeps
        // running.
        while (!StopEvent.WaitOne(1000, false))
        {
            try
            {
                string address;
                while (Pending.TryDequeue(out address))
                {
                    if (!Cache.ContainsKey(address))
                        Resolve(new string[] { address });

                    if (StopEvent.WaitOne(0, false))
                        break;
                }

                foreach (KeyValuePair<string, HostNameEntry> expired in Cache.Where(e => (DateTime.Now - e.Value.ebs).TotalHours > 1d).ToArray())
                {
                    HostNameEntry removed;
                    Cache.TryRemove(expired.Key, out removed);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    private static void Resolve(params string[] addresses)
    {
        foreach (string address in addresses)
        {
            try
            {
                string hostName;
                // Maps the unspecified addresses to an empty name and IPv4 loopback to localhost
                // without a DNS query.
                switch (address)
                {
                    case "0.0.0.0":
                    case "::":
                        hostName = string.Empty;
                        break;
                    case "127.0.0.1":
                        hostName = "localhost";
                        break;
                    default:
                        hostName = Dns.GetHostEntry(address).HostName;
                        break;
                }

                Cache[address] = new HostNameEntry { ebt = hostName, ebs = DateTime.Now };
                // No event is raised when the resulting name equals the address text.
                if (address != hostName)
                    OnHostResolved(address);
            }
            catch
            {
                // A failed lookup caches an empty name, so the address is not queued again until
                // that entry is evicted.
                Cache[address] = new HostNameEntry { ebt = string.Empty, ebs = DateTime.Now };
            }
        }
    }
}
