/*
 * Shares status data with a desk band process over a .NET Remoting IPC channel. DeskLinkServer
 * registers a named IPC channel and exposes one DeskLink singleton. DeskClient registers its own
 * channel and gets a proxy to that singleton through Activator.GetObject. Both sides meet in the
 * process-wide InfoHolder.Instance: DeskLink hands it out, collects desk band commands into it and
 * marks it read as it goes. DeskLink can also stop the service, gated by a password hash when one
 * is set.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using BrateNix.NetBalancer.DeskBand.Ipc;

namespace BrateNix.NetBalancer.DeskBand.Ipc
{
    /// <summary>
    /// Marked serializable so that, when DeskLink returns it, the holder crosses the channel by
    /// value: the desk band gets a snapshot, and its changes to that copy don't reach the service
    /// process.
    /// </summary>
    [Serializable]
    public class InfoHolder
    {
        /// <summary>
        /// The one holder shared by every DeskLink call in the process; all reads and command
        /// appends go through it.
        /// </summary>
        private static readonly InfoHolder instance = new InfoHolder();

        public InfoHolder()
        {
            // A new holder starts as already read, so AcquireInfo returns null until WasRead is
            // set to false.
            this.WasRead = true;
        }

        public static InfoHolder Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Read flag for AcquireInfo: true means the current contents were already handed out.
        /// </summary>
        public bool WasRead { get; set; }

        public long LastSecondTrafficUp { get; set; }

        public long LastSecondTrafficDown { get; set; }

        public string TrafficUpConvertedToReadable { get; set; }

        public string TrafficDownConvertedToReadable { get; set; }

        public long[] TrafficChartUp { get; set; }

        public long[] TrafficChartDown { get; set; }

        public int ProcessesCount { get; set; }

        public int OnlineProcessesCount { get; set; }

        public int Connections { get; set; }

        public DateTime[] LastSyncs { get; set; }

        public byte[][] IconLst { get; set; }

        public string[] AppNameLst { get; set; }

        public string[] TrafficChartUpDesc { get; set; }

        public string[] TrafficChartDownDesc { get; set; }

        public bool MiniGraphBars { get; set; }

        public bool NormalizeMiniGraph { get; set; }

        public string WindowsServerName { get; set; }

        public string ProgramLocation { get; set; }

        /// <summary>
        /// Zero means no password; any other value makes HasPassword true and gates stopping the
        /// service.
        /// </summary>
        public int PasswordHash { get; set; }

        public ulong TrafficUp { get; set; }

        public ulong TrafficDown { get; set; }

        /// <summary>
        /// These two start as empty arrays rather than null.
        /// </summary>
        public ulong[] TrafficUpHistory { get; set; } = new ulong[0];

        public ulong[] TrafficDownHistory { get; set; } = new ulong[0];

        public string[] TopAppsNames { get; set; }

        public byte[][] TopAppsIcons { get; set; }

        public long[] TopAppsPids { get; set; }

        public ulong[] TopAppsUpTraffic { get; set; }

        public ulong[] TopAppsDownTraffic { get; set; }

        public ulong TotalUp { get; set; }

        public ulong TotalDown { get; set; }

        /// <summary>
        /// Per sync: 0 answered OK, 1 answered otherwise, 2 not answered.
        /// </summary>
        public int[] LastSyncResults { get; set; }

        public bool IsSync { get; set; }

        public bool IsTrafficBlocked { get; set; }

        /// <summary>
        /// The VPN connection: connected, connecting (null) or not; the service reports none.
        /// </summary>
        public bool? IsVpnConnected { get; set; } = false;

        public string VpnServer { get; set; }

        /// <summary>
        /// Commands the desk band sends to the service; the service runs and clears them.
        /// </summary>
        public System.Collections.Generic.List<DeskCommand> Commands { get; } = new System.Collections.Generic.List<DeskCommand>();
    }

    public enum DeskCommand
    {
        /// <summary>
        /// Reaches InfoHolder.Commands through DeskLink.GetHolder.
        /// </summary>
        ToggleBlockAllTraffic
    }

    /// <summary>
    /// Derives from MarshalByRefObject, so the client works through a proxy and every call runs in
    /// the service process against its InfoHolder.Instance.
    /// </summary>
    [Serializable]
    public class DeskLink : MarshalByRefObject
    {
        /// <summary>
        /// Cached delegates for CBStop, created on first use: one for the password path, one for
        /// the open path.
        /// </summary>
        private static WaitCallback cb1;

        private static WaitCallback cb2;

        public InfoHolder AcquireInfo()
        {
            // Hands out the holder once per update: if WasRead is true it returns null; otherwise
            // it sets WasRead and returns the holder, so a second call returns null until WasRead
            // is cleared again.
            if (InfoHolder.Instance.WasRead)
            {
                return null;
            }

            InfoHolder.Instance.WasRead = true;

            return InfoHolder.Instance;
        }

        /// <summary>
        /// Takes the desk band's commands for the service to run and hands it the latest info.
        /// </summary>
        public InfoHolder GetHolder(System.Collections.Generic.List<DeskCommand> commands)
        {
            // Null adds nothing; otherwise the commands go after any still queued, e.g. two calls
            // each carrying ToggleBlockAllTraffic leave two entries.
            if (commands != null)
            {
                InfoHolder.Instance.Commands.AddRange(commands);
            }

            // Unlike AcquireInfo, this returns the holder whether or not it was read, and marks it
            // read so a later AcquireInfo returns null.
            InfoHolder.Instance.WasRead = true;
            return InfoHolder.Instance;
        }

        public bool IsPasswordProtected()
        {
            return this.HasPassword();
        }

        /// <summary>
        /// Stops the service; a missing or wrong password, where one is set, is refused.
        /// </summary>
        public void StopService(string password)
        {
            // The password is checked by comparing its GetHashCode with HashGate.ExpectedHash; a
            // refusal here throws, whereas StopServiceIfAuthorized only returns.
            if (this.HasPassword() && (password == null || password.GetHashCode() != HashGate.ExpectedHash))
            {
                throw new System.Security.SecurityException();
            }

            // Re-checks the same conditions and queues the stop, so this returns before the
            // service has stopped.
            this.StopServiceIfAuthorized(password);
        }

        public bool HasPassword()
        {
            int pwdHash = InfoHolder.Instance.PasswordHash;
            // Any nonzero PasswordHash counts as a password being set.
            bool ret = pwdHash != 0;
            return ret;
        }

        public void StopServiceIfAuthorized(string data = null)
        {
            if (this.HasPassword())
            {
                if (data == null)
                {
                    // No password was entered
                    return;
                }

                if (data.GetHashCode() != HashGate.ExpectedHash)
                {
                    return; // Bad password
                }

                if (cb1 == null)
                {
                    cb1 = new WaitCallback(CBStop);
                }

                // The stop runs on a thread-pool thread, so the remote call can return to the
                // client before the service goes down.
                ThreadPool.QueueUserWorkItem(cb1);
                return; // Supplied correct passord.
            }

            if (cb2 == null)
            {
                cb2 = new WaitCallback(CBStop);
            }

            // No password is set, so the stop is queued with no check.
            ThreadPool.QueueUserWorkItem(cb2);
        }

        private static void CBStop(object data)
        {
            // WindowsServerName names the service to stop.
            var svc = new ServiceController(InfoHolder.Instance.WindowsServerName);
            try
            {
                svc.Stop();
            }
            catch (NotImplementedException)
            {
                // No service control manager (Mono): mono-service stops its service on SIGTERM.
                System.Diagnostics.Process.Start("kill", "-TERM " + System.Diagnostics.Process.GetCurrentProcess().Id);
            }
        }
    }
}

/// <summary>
/// Service side of the channel: client proxies address its port name and endpoint, so
/// RegisterServer must have run before a client call can succeed.
/// </summary>
public static class DeskLinkServer
{
    public static void RegisterServer()
    {
        IDictionary srvBinding = new Hashtable();
        srvBinding["name"] = "DeskbandIpc";
        srvBinding["portName"] = DeskClient.ChannelPortName;
        // Low filter level limits which types the binary formatter will deserialize from incoming
        // messages.
        srvBinding["typeFilterLevel"] = TypeFilterLevel.Low;
        // Authorizes the Everyone group, so processes of any local account can open the channel.
        srvBinding["authorizedGroup"] = GetWorldAccountName();
        srvBinding["exclusiveAddressUse"] = false;

        var srvProvider = new BinaryServerFormatterSinkProvider();
        srvProvider.TypeFilterLevel = TypeFilterLevel.Low;

        var clntProvider = new BinaryClientFormatterSinkProvider();

        var srvChannel = new IpcChannel(srvBinding, clntProvider, srvProvider);

        // The second argument asks for channel security, and is false only when running on Mono.
        ChannelServices.RegisterChannel(srvChannel, Type.GetType("Mono.Runtime") == null);
        RemotingConfiguration.RegisterWellKnownServiceType(
            typeof(DeskLink), DeskClient.ServiceEndpointName, WellKnownObjectMode.Singleton);
    }

    public static string GetWorldAccountName()
    {
        // Get the security identifier for the Everyone group.
        var usersSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        // Translates the SID into the localized group name, because authorizedGroup takes an
        // account name.
        NTAccount users = usersSID.Translate(typeof(NTAccount)) as NTAccount;

        if (users != null)
        {
            return users.Value;
        }

        // Fallback when the translation yields no NTAccount.
        return "Everyone";
    }
}

namespace BrateNix.NetBalancer.DeskBand.Ipc
{
/// <summary>
/// Client side: Init creates the proxy and GetLink returns it. Unregister tears down the channel
/// and clears the proxy so that Init can run again.
/// </summary>
public static class DeskClient
{
    public const string ChannelPortName = "DeskBandChannel";
    public const string ServiceEndpointName = "DeskLink";

    private static readonly object lockObj = new object();

    /// <summary>
    /// Once set, GetLink throws RemotingException until Unregister clears it.
    /// </summary>
    private static bool block;

    private static DeskLink instance;

    private static IpcChannel channel;

    public static DeskLink GetLink()
    {
        if (block == true)
        {
            throw new RemotingException();
        }

        // Returns the proxy built by Init, or null before Init or after Unregister.
        lock (lockObj)
        {
            try
            {
                return instance;
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                try
                {
                    return instance;
                }
                catch
                {
                    block = true;
                    throw;
                }
            }
        }
    }

    public static void Init(string name)
    {
        IDictionary channelProperties = new Hashtable();
        // Appending name keeps client channel names distinct, e.g. Init("1") registers
        // "DeskBandChannel1"; RegisterChannel rejects a second channel with the same name.
        channelProperties["name"] = ChannelPortName + name;
        channelProperties["typeFilterLevel"] = TypeFilterLevel.Low;
        channelProperties["authorizedGroup"] = DeskLinkServer.GetWorldAccountName();

        BinaryServerFormatterSinkProvider serverFormatterSink = new BinaryServerFormatterSinkProvider();
        serverFormatterSink.TypeFilterLevel = TypeFilterLevel.Low;

        BinaryClientFormatterSinkProvider clientFormatterSink = new BinaryClientFormatterSinkProvider();

        channel = new IpcChannel(channelProperties, clientFormatterSink, serverFormatterSink);

        ChannelServices.RegisterChannel(channel, Type.GetType("Mono.Runtime") == null);

        // GetObject only builds a proxy for the server's well-known URL; nothing is contacted
        // until the first call on it.
        instance = (DeskLink)Activator.GetObject(
            typeof(DeskLink),
            string.Format("ipc://{0}/{1}", ChannelPortName, ServiceEndpointName));
    }

    public static bool IsInited
    {
        get
        {
            return instance != null;
        }
    }

    public static void Unregister()
    {
        // Drops the channel registered by Init, so Init may register one again afterwards.
        ChannelServices.UnregisterChannel(channel);

        // Set block to false, in case of channel restart
        block = false;

        // Makes IsInited false and GetLink return null.
        instance = null;
    }
}
}
