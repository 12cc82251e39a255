/*
 * Gives a client process static access to the service over IPC remoting. Connect must run first:
 * it registers a client channel and builds a proxy to the service's IpcLink, and most other
 * members forward to that proxy, so calling them earlier throws on the null link. GetController is
 * the one guarded path: it sends the password hash kept by SetPasswordHash and ChangePassword
 * under a lock, retries once, and after a second failure marks the client as disconnected so later
 * calls to it fail at once. Ping records in IsAlive whether the service answered.
 */
using System;
using BrateNix.NetBalancer.Core;
using TrafficHistory = BrateNix.NetBalancer.Core.Utils.TrafficHistory;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Events;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Utils;
using BrateNix.NetBalancer.DeskBand.Ipc;

/// <summary>
/// Wrapper of client intrface
/// </summary>
public static class IpcClient
{
    #region Private fields
    /// <summary>
    /// Serializes GetController, so only one thread at a time runs its try-and-retry sequence.
    /// </summary>
    private static readonly object _synchLock = new object();

    /// <summary>
    /// Proxy to the service's IpcLink, assigned by Connect and null until then.
    /// </summary>
    private static IpcLink _ipcLink;

    /// <summary>
    /// Hash sent with every GetController call; 0 stands for no password (see SetPasswordHash).
    /// </summary>
    private static int _password;

    private static IpcChannel _clientChannel;

    /// <summary>
    /// Set true only by GetController after its retry fails; nothing in this class sets it back, so
    /// once true every GetController call throws immediately.
    /// </summary>
    private static bool _serviceDead;

    /// <summary>
    /// Backing field of IsAlive, written only by Ping: true when the last ping completed, false
    /// when it threw.
    /// </summary>
    private static bool _serviceShutdown;

    #endregion


    #region Public properties

    /// <summary>
    /// Forwarded to IpcLink.Enabled, which reads and writes AdaptersManager.IsTrafficBlocked in the
    /// service.
    /// </summary>
    public static bool Enabled
    {
        get { return _ipcLink.Enabled; }
        set { _ipcLink.Enabled = value; }
    }


    public static bool BalancingEnabled => _ipcLink.BalancingEnabled;



    /// <summary>
    /// Poll interval
    /// </summary>
    public static int PollInterval
    {
        get { return _ipcLink.PollInterval; }
        set { _ipcLink.PollInterval = value; }
    }


    /// <summary>
    /// Maximum number of trafic statistics events
    /// </summary>
    public static int MaxEvents
    {
        get { return _ipcLink.MaxEvents; }
        set { _ipcLink.MaxEvents = value; }
    }


    public static bool Disconnected
    {
        get { return _serviceDead; }
        private set { _serviceDead = value; }
    }


    public static bool IsAlive
    {
        get { return _serviceShutdown; }
        private set { _serviceShutdown = value; }
    }


    /// <summary>
    /// Returns the amount of time the service is running
    /// </summary>
    public static Int64 Uptime => _ipcLink.Uptime;


    public static Guid MachineId => _ipcLink.MachineId;

    #endregion


    #region Public methods

    /// <summary>
    /// Make secure connection and retrieve IPCLink.
    /// </summary>
    /// <returns></returns>
    public static IpcCommands GetController()
    {
        // Fails fast after an earlier call has given up, without touching the channel.
        if (Disconnected)
            throw new System.Runtime.Remoting.RemotingException();

        lock (_synchLock)
        {
            try
            {
                // this should be triggered in case of disconnection
                return _ipcLink.GetController(_password);
            }
            catch (Exception)
            {
                // One retry after a 100 ms pause; the lock stays held during the pause, so
                // concurrent callers wait behind it.
                Thread.Sleep(100);

                try
                {
                    return _ipcLink.GetController(_password);
                }
                catch
                {
                    // Any failure of the retry marks the client disconnected before the exception
                    // goes to the caller. This includes the SecurityException the service raises
                    // for a wrong hash, since that fails both attempts.
                    Disconnected = true;

                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Initializes client side
    /// </summary>
    public static void Connect()
    {
        // The authorized group matches the one the host grants through IpcHost.GetAuthorizedGroup.
        // Low type filtering limits what the binary formatter deserializes.
        Hashtable props = new Hashtable();

        props["name"] = "NetBalancerCLIENT";
        props["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
        props["authorizedGroup"] = IpcHost.GetAuthorizedGroup();

        var serverProv = new BinaryServerFormatterSinkProvider {TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low};
        var clientProv = new BinaryClientFormatterSinkProvider();

        _clientChannel = new IpcChannel(props, clientProv, serverProv);
        // The second argument requests a secured channel except under Mono, detected by whether
        // the Mono.Runtime type exists. ChannelServices rejects a second channel with the same
        // name, so Connect runs once per process.
        ChannelServices.RegisterChannel(_clientChannel, Type.GetType("Mono.Runtime") == null);

        _ipcLink = (IpcLink)Activator.GetObject(typeof(IpcLink),
                                                String.Format("ipc://{0}/{1}",
                                                              "NetBalancer",
                                                              "IPCLink"));
    }


    public static void Ping()
    {
        try
        {
            // Set before the call and cleared in the catch, so after Ping returns IsAlive holds
            // this ping's outcome; the remote Ping does nothing, and a completed round trip is the
            // signal.
            IsAlive = true;

            _ipcLink.Ping();
        }
        catch (Exception)
        {
            IsAlive = false;
        }
    }


    public static Events.SettingsInfo Settings
    {
        get => _ipcLink.Settings;
    }

    public static SyncSettings SyncSettings => _ipcLink.SyncSettings;


    public static BrateNix.NetBalancer.Core.Priorities.AppPriority[] Priorities
    {
        get => _ipcLink.Priorities;
    }

    public static bool PasswordSet()
    {
        return _ipcLink.PasswordSet();
    }


    public static bool CheckPassword(string password)
    {
        return _ipcLink.CheckPassword(password);
    }


    /// <summary>
    /// Checks the locally stored hash against the service without going through GetController, so a
    /// mismatch does not set Disconnected.
    /// </summary>
    public static bool CheckPasswordHash() => _ipcLink.CheckPasswordHash(_password);


    public static void ChangePassword(string oldPassword, string newPassword)
    {
        // The service changes the password first; the local hash is replaced only if that call
        // returns, so a rejected change keeps the old hash in use.
        _ipcLink.ChangePassword(oldPassword, newPassword);
        SetPasswordHash(newPassword);
    }


    public static void SetPasswordHash(string password)
    {
        // Null or empty maps to 0, anything else to the string's GetHashCode. The service checks
        // this int with PasswordProtection.VerifyPasswordHash, so both sides must hash the same
        // text to the same value.
        _password = string.IsNullOrEmpty(password) ? 0 : password.GetHashCode();
    }


    public static bool IsLicensed() => _ipcLink.IsLicensed();


    public static DateTime GetExpiryDate() => _ipcLink.GetExpiryDate();

    
    public static int GetDaysRemaining() => _ipcLink.GetDaysRemaining();
    #endregion

    #region Statistics

    /// <summary>
    /// Like the other direct forwards below, this call is neither locked nor retried. A remoting
    /// failure reaches the caller without setting Disconnected.
    /// </summary>
    public static NetworkAdapter[] GetAdapters()
    {
        return _ipcLink.GetAdapters();
    }


    /// <summary>
    /// The service sums these over every traffic entry of the adapter (see
    /// IpcLink.GetTrafficTotals).
    /// </summary>
    public static void GetTrafficTotals(NetworkAdapter adapter, out UInt64 incomingBytes, out UInt64 outgoingBytes)
    {
        _ipcLink.GetTrafficTotals(adapter, out incomingBytes, out outgoingBytes);
    }


    public static TrafficHistory.TrafficData<string>[] GetTrafficHistory(NetworkAdapter adapter,
                                                                         TrafficHistory.TimeUnit unit, int count)
    {
        return _ipcLink.GetTrafficHistory(adapter, unit, count);
    }

    #endregion

    /// <summary>
    /// Increments a change reference counter
    /// </summary>
    public static void IncrementInvocationCount()
    {
        // The counter is a static field of the service's IpcLink, so increments from all clients
        // add into one value.
        _ipcLink.IncrementInvocationCount();
    }

    #region SyncSettings


    public static int GetInvocationCount()
    {
        return _ipcLink.GetInvocationCount();
    }


    public static SyncItem[] GetSyncItems()
    {
        return _ipcLink.GetSyncItems();
    }


    public static SyncState GetSyncState()
    {
        return _ipcLink.GetSyncState();
    }


    public static string GetBuildVersion() => _ipcLink.GetBuildVersion();


    #endregion SyncSettings

    
    public static BlockListInfo[] BlockList => _ipcLink.BlockList;


    /// <summary>
    /// The service blocks on the report task before replying, so this and the other report calls
    /// wait until the query has finished.
    /// </summary>
    public static List<List<object>> GetReportByTime(DateTime startDate, DateTime endDate, TimeUtil.Resolution resolution) 
        => _ipcLink.GetReportByTime(startDate, endDate, resolution);


    public static List<List<object>> GetReportByGroup(DateTime startDate, TimeUtil.Resolution resolution,
                                                      TimeUtil.DetailsGrouping grouping, int? topEntryCount)
        => _ipcLink.GetReportByGroup(startDate, resolution, grouping, topEntryCount);



    public static List<List<object>> GetReportByCategory(DateTime startDate, DateTime endDate, TimeUtil.TopCategory category,
                                                         int topEntryCount)
        => _ipcLink.GetReportByCategory(startDate, endDate, category, topEntryCount);


    public static List<List<object>> GetReportFiltered(DateTime startDate, DateTime endDate,
                                                       bool sortByInDelta, bool sortByInTotal,
                                                       bool sortByOutDelta,
                                                       bool sortByOutTotal, bool topOnly, uint topEntryCount) 
        => _ipcLink.GetReportFiltered(startDate, endDate, sortByInDelta, sortByInTotal,
                                      sortByOutDelta, sortByOutTotal, topOnly, topEntryCount);
    

    public static List<Tuple<long, string>> GetLogEntries() => _ipcLink.GetLogEntries();

    
    public static List<Tuple<long, byte[]>> GetLogBlobs() => _ipcLink.GetLogBlobs();


    public static void SendTelemetry(TimeUtil.TelemetryType type, string text, string referer = null)
    {
        _ipcLink.SendTelemetry(type, text, referer);
    }


    public static string[] GetEventLogLines() => _ipcLink.GetEventLogLines();
}
