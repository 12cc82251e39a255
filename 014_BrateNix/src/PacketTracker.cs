using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Utils;
using Events;

/// <summary>
/// The cloud sync engine's record of this machine: the events waiting to be reported while sync is
/// on, and the history of reports.
/// </summary>
public static class PacketTracker
{
    private static readonly ConcurrentQueue<Event> Events = new ConcurrentQueue<Event>();
    private static readonly List<SyncItem> History = new List<SyncItem>();
    private static long trackedPackets, droppedPackets;

    public static bool IsEnabled { get; private set; }

    public static bool ReportingEnabled
    {
        get { return IsEnabled && CoreSettings.SyncSettings.Info.Enabled; }
    }

    public static DateTime LastEventTime { get; private set; }

    public static void Enable(bool reportNow)
    {
        IsEnabled = true;
    }

    public static void Disable()
    {
        IsEnabled = false;
        Event dropped;
        while (Events.TryDequeue(out dropped))
        {
        }
    }

    /// <summary>Queues an event for the next report while sync is on</summary>
    public static void Send(Event e)
    {
        if (!IsEnabled)
            return;
        e.Time = DateTime.UtcNow;
        e.MachineId = CoreSettings.MachineId;
        Events.Enqueue(e);
        LastEventTime = DateTime.Now;
    }

    public static void Track(PacketState packet, bool dropped)
    {
        System.Threading.Interlocked.Increment(ref trackedPackets);
        if (dropped)
            System.Threading.Interlocked.Increment(ref droppedPackets);
    }

    public static void OnSyncSettingsChanged(SyncSettings oldSettings, SyncSettings newSettings)
    {
        if (newSettings != null)
            Send(new SyncSettingsEvent { IsSyncEnabled = newSettings.Info.Enabled });
    }

    public static void SetUserData(string operation, string before, string after)
    {
        Send(new AdminCommandResultEvent { Command = operation, Message = before + " -> " + after });
    }

    public static SyncItem[] GetSyncHistory(int count)
    {
        lock (History)
            return History.AsEnumerable().Reverse().Take(count).ToArray();
    }

    public static SyncItem[] GetLastSyncs(int count)
    {
        lock (History)
            return History.Where(h => h.IsSync).Reverse().Take(count).ToArray();
    }

    public static SyncItem[] GetSyncItems(bool onlySyncs)
    {
        lock (History)
            return History.Where(h => !onlySyncs || h.IsSync).ToArray();
    }

    /// <summary>The kinds of events this machine reports</summary>
    public static string[] GetEventSources()
    {
        return Events.Select(e => e.GetType().Name).Distinct().ToArray();
    }

    /// <summary>
    /// Takes the waiting events as one report into the history.
    /// </summary>
    public static void SendUsageInfo()
    {
        var report = new List<Event>();
        Event e;
        while (report.Count < CoreSettings.SyncSettings.Info.MaxEvents && Events.TryDequeue(out e))
            report.Add(e);
        if (report.Count == 0)
            return;
        lock (History)
            History.Add(new SyncItem { Time = DateTime.Now, EventsCount = report.Count, IsSync = true });
    }

    /// <summary>Keeps the history of the last 30 days</summary>
    public static void PruneData()
    {
        lock (History)
            History.RemoveAll(h => h.Time < DateTime.Now.AddDays(-30));
    }

    public static void CleanupLogs()
    {
        PruneData();
    }

    public static void SaveAllSettings()
    {
        CoreSettings.SaveSettings();
    }

    public static void InitNameResolution()
    {
        HostNameResolver.StartWorker();
    }

    public static void Reboot()
    {
        Disable();
    }
}

/// <summary>
/// The state of reporting to the sync relay.
/// </summary>
public static class ConfigStore
{
    /// <summary>Seconds between reports</summary>
    public static int PollInterval = 60;

    public static DateTime? LastSyncTime;

    public static bool SyncFailed;
}
