/*
 * Acts as the service-side object that clients reach first, before any password check. It answers
 * status, statistics, report, license and sync queries straight from static service components.
 * The privileged IpcCommands is handed out only through GetController, once the client's password
 * hash verifies. Because IpcHost registers it as a singleton, its controller cache and its static
 * invocation counter are shared by all clients.
 */
using System;
using BrateNix.NetBalancer.Core;
using TrafficHistory = BrateNix.NetBalancer.Core.Utils.TrafficHistory;
using System.Collections.Generic;
using System.Linq;
using Events;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Utils;
using BrateNix.NetBalancer.DeskBand.Ipc;

/// <summary>
/// IPC link for client (settings unit)
/// </summary>
public class IpcLink : MarshalByRefObject
{
    /// <summary>
    /// Created on the first successful GetController and returned to every later caller.
    /// </summary>
    private IpcCommands _workerServer;

    /// <summary>
    /// Starts at 0 with the service process and changes only in IncrementInvocationCount.
    /// </summary>
    private static int _refCounter = 0;

    #region Public properties

    public bool Enabled
    {
        get => AdaptersManager.IsTrafficBlocked;
        set => AdaptersManager.IsTrafficBlocked = value;
    }


    public int PollInterval
    {
        get => ConfigStore.PollInterval;
        set => ConfigStore.PollInterval = value;
    }


    public int MaxEvents
    {
        get => CoreSettings.SyncSettings.Info.MaxEvents;
        set => CoreSettings.SyncSettings.Info.MaxEvents = value;
    }

    public Int64 Uptime => LicenseActivator.GetUptime();

    public Guid MachineId => CoreSettings.MachineId;

    
    public bool BalancingEnabled => CoreSettings.Settings.BalancingEnabled;

    public IpcCommands GetController(int password)
    {
        // A hash that fails to verify raises SecurityException. The client's GetController treats
        // this like any other failure: it retries once, then marks itself disconnected.
        if (!PasswordProtection.VerifyPasswordHash(password))
            throw new System.Security.SecurityException(Localizer.Localize("Incorrect password.", 1806, new object[0]));
       
        return _workerServer ?? (_workerServer = new IpcCommands());
    }

    public SettingsInfo Settings => CoreSettings.Settings;

    public SyncSettings SyncSettings => CoreSettings.SyncSettings;

    public AppPriority[] Priorities => AdaptersManager.AppPriorities;


    public bool PasswordSet()
    {
        return PasswordProtection.HasPassword();
    }

    public bool CheckPassword(string password)
    {
        return PasswordProtection.VerifyPassword(password);
    }

    public void ChangePassword(string oldpassword, string newpassword)
    {
        PasswordProtection.ChangePassword(oldpassword, newpassword);
    }


    public bool CheckPasswordHash(int password)
    {
        return PasswordProtection.VerifyPasswordHash(password);
    }

    /// <summary>
    /// Empty: a remote call that completes is the whole answer, as IpcClient.Ping relies on.
    /// </summary>
    public void Ping()
    {
    }

    #endregion

    #region Statistics

    public NetworkAdapter[] GetAdapters()
    {
        return NetworkAdapter.AllAdapters;
    }

    public void GetTrafficTotals(NetworkAdapter adapter, out UInt64 incomingBytes, out UInt64 outgoingBytes)
    {
        // Both totals start at 0 and each entry's incoming and outgoing bytes are added in; an
        // adapter with no entries yields 0 and 0.
        incomingBytes = outgoingBytes = 0;

        foreach (var data in AdaptersManager.GetTrafficData(adapter))
        {
            incomingBytes += data.Incoming;
            outgoingBytes += data.Outgoing;
        }
    }

    public TrafficHistory.TrafficData<string>[] GetTrafficHistory(NetworkAdapter adapter,
                                                                  TrafficHistory.TimeUnit unit, int count)
    {
        return AdaptersManager.GetTrafficHistory(adapter, unit, count);
    }

    #endregion
    
    public void IncrementInvocationCount()
    {
        _refCounter++;
    }


    public int GetInvocationCount()
    {
        return _refCounter;
    }


    public SyncItem[] GetSyncItems()
    {
        return PacketTracker.GetSyncHistory(20);
    }


    public SyncState GetSyncState()
    {
        SyncSettings syncSettings = CoreSettings.SyncSettings;
        SyncState retval;

        // The state is computed only when offline alerts are on and no pause is active, meaning
        // PausedUntil is null or at least one second in the past. For example, PausedUntil five
        // minutes ahead yields NoChanges without any computation.
        if ( syncSettings.AlertWhenSyncIsOffline && ( syncSettings.PausedUntil == null || syncSettings.PausedUntil <= DateTime.UtcNow.AddSeconds(-1.0) ) )
        {
            // ConfigStore.SyncFailed is passed by reference, so the computation can change the
            // stored flag.
            retval = SyncSettings.ComputeSyncState( ConfigStore.LastSyncTime, ref ConfigStore.SyncFailed, PacketTracker.LastEventTime, PollInterval );
        }
        else
        {
            retval = new SyncState()
            {
                MachineState = SyncMachineState.NoChanges,
            };
        }
        
        // Enabled comes from the sync settings in both branches.
        retval.Enabled = syncSettings.Info.Enabled;
        return retval;
    }


    public string GetProductName()
    {
        return LicenseValidator.GetRegistrationCode();
    }


    public string GetBuildVersion()
    {
        return LicenseValidator.GetUserName();
    }


    public bool IsLicensed()
    {
        return LicenseValidator.IsLicensed();
    }


    public DateTime GetExpiryDate()
    {
        return LicenseValidator.GetExpirationDate();
    }


    public int GetDaysRemaining()
    {
        return LicenseValidator.GetStatusCode();
    }
    
    
    public BlockListInfo[] BlockList => BlockListManager.BlockListInfos;


    /// <summary>
    /// Each report starts its async query and blocks on Result, so the remote call returns only
    /// when the data is ready; a failed query surfaces as an AggregateException.
    /// </summary>
    public List<List<object>> GetReportByTime(DateTime startDate, DateTime endDate, TimeUtil.Resolution resolution)
        => ReportQueries.GetStatsAsync(startDate, endDate, resolution).Result;


    public List<List<object>> GetReportByGroup(DateTime startDate, TimeUtil.Resolution resolution, TimeUtil.DetailsGrouping grouping,
                                               int? topEntryCount)
        => ReportQueries.GetDetailedStatsAsync(startDate, resolution, grouping, topEntryCount).Result;


    public List<List<object>> GetReportByCategory(DateTime startDate, DateTime endDate, TimeUtil.TopCategory category,
                                                  int topEntryCount)
        => ReportQueries.GetTopEntryStatsAsync(startDate, endDate, category, topEntryCount).Result;


    public List<List<object>> GetReportFiltered(DateTime startDate, DateTime endDate, bool sortByInDelta,
                                                bool sortByInTotal, bool sortByOutDelta,
                                                bool sortByOutTotal, bool topOnly, uint topEntryCount)
        => ReportQueries.GetLiveEntryStatsAsync(startDate, endDate, sortByInDelta, sortByInTotal,
                                                sortByOutDelta, sortByOutTotal, topOnly, topEntryCount).Result;


    public void SendTelemetry(TimeUtil.TelemetryType type, string text, string referer)
    {
        ErrorReporter.SendTelemetry(type, text, referer);
    }

    
    /// <summary>
    /// Column 0 of each row is cast to long and column 1 to string; a value of another type throws
    /// InvalidCastException.
    /// </summary>
    public List<Tuple<long, string>> GetLogEntries()
        => ReportQueries.GetProcessesAccessedInternetAsync().Result.Select(list => Tuple.Create((long)list[0], (string)list[1])).ToList();
    
    
    /// <summary>
    /// Same row shape as GetLogEntries, with column 1 cast to byte[].
    /// </summary>
    public List<Tuple<long, byte[]>> GetLogBlobs()
        => ReportQueries.GetProcessesAccessedNetworkAsync().Result.Select(list => Tuple.Create((long)list[0], (byte[])list[1])).ToList();


    public String[] GetEventLogLines() => DpiDetection.ProtocolNames;
}
