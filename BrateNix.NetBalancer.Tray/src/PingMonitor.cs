/*
 * Keeps a rolling record of the last five ping round-trip times to a host and derives the latest
 * value and a jitter figure from it. Start sends one asynchronous ping, and only while no earlier
 * ping is still outstanding. OnPingCompleted appends the result, with -1 for a failed ping, and
 * then lets Start send again. The reading methods and the handler's append lock on the list
 * itself.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;

internal class PingMonitor
{
    private readonly Ping ping = CreatePingSender();

    /// <summary>
    /// Oldest result first, with at most five entries and -1 for each failed ping; this list also
    /// serves as the lock object.
    /// </summary>
    private readonly List<long> roundtrips = new List<long>();

    /// <summary>
    /// Set to false while a ping is outstanding, so repeated Start calls send nothing until
    /// OnPingCompleted sets it back to true.
    /// </summary>
    private bool ready = true;

    public PingMonitor()
    {
        SubscribePingCompleted(this.ping, new PingCompletedEventHandler(this.OnPingCompleted));
    }

    public void Start(string host)
    {
        if (this.ready)
        {
            this.ready = false;
            try
            {
                // 60000 goes in as SendAsync's user-token argument, and OnPingCompleted never
                // reads it.
                SendPingAsync(this.ping, host, 60000);
            }
            catch (System.Net.Sockets.SocketException)
            {
                // Mono looks the host up before sending and fails here, where .NET tells PingCompleted.
                this.ready = true;
            }
        }
    }

    /// <summary>
    /// Returns -1 when nothing has been recorded yet; the newest entry can also be -1 if that ping
    /// failed.
    /// </summary>
    public long LatestRoundtrip()
    {
        List<long> list = this.roundtrips;
        bool flag = false;
        try
        {
            EnterLock(list, ref flag);
            if (this.roundtrips.Count == 0)
            {
                return -1L;
            }
            return this.roundtrips[this.roundtrips.Count - 1];
        }
        finally
        {
            if (flag)
            {
                ExitLock(list);
            }
        }
    }

    /// <summary>
    /// Gives the larger gap between the newest result and the highest or lowest successful result.
    /// For example, with 20, 35, -1, 25 the newest is 25, max-25 is 10 and 25-min is 5, so the
    /// result is 10.
    /// </summary>
    public long Jitter()
    {
        List<long> list = this.roundtrips;
        bool flag = false;
        try
        {
            EnterLock(list, ref flag);
            if (this.roundtrips.Count == 0)
            {
                return -1L;
            }
            long num = this.roundtrips[this.roundtrips.Count - 1];
            // There is no jitter to report when the newest ping failed.
            if (num == -1L)
            {
                return -1L;
            }
            long num2 = num;
            long num3 = num;
            for (int i = 0; i < this.roundtrips.Count; i++)
            {
                if (this.roundtrips[i] != -1L)
                {
                    if (this.roundtrips[i] > num2)
                    {
                        num2 = this.roundtrips[i];
                    }
                    if (this.roundtrips[i] < num3)
                    {
                        num3 = this.roundtrips[i];
                    }
                }
            }
            long num4 = num2 - num;
            if (num4 < num - num3)
            {
                num4 = num - num3;
            }
            return num4;
        }
        finally
        {
            if (flag)
            {
                ExitLock(list);
            }
        }
    }

    /// <summary>
    /// Drops the oldest entry once five are held, so the list stays at five.
    /// </summary>
    private void OnPingCompleted(object sender, PingCompletedEventArgs e)
    {
        if (this.roundtrips.Count >= 5)
        {
            this.roundtrips.RemoveAt(0);
        }
        PingReply reply = GetReply(e);
        List<long> list = this.roundtrips;
        bool flag = false;
        try
        {
            EnterLock(list, ref flag);
            // A null reply and a failed status both store -1, so failures still take a slot in the
            // window.
            if (reply != null && GetStatus(reply) == IPStatus.Success)
            {
                this.roundtrips.Add(GetRoundtripTime(GetReply(e)));
            }
            else
            {
                this.roundtrips.Add(-1L);
            }
        }
        finally
        {
            if (flag)
            {
                ExitLock(list);
            }
        }
        this.ready = true;
    }

    internal static Ping CreatePingSender()
    {
        return new Ping();
    }

    internal static void SubscribePingCompleted(Ping ping, PingCompletedEventHandler handler)
    {
        ping.PingCompleted += handler;
    }

    internal static void SendPingAsync(Ping ping, string host, object userToken)
    {
        ping.SendAsync(host, userToken);
    }

    /// <summary>
    /// With this overload, lockTaken becomes true only once the lock is held, so the callers'
    /// finally blocks exit only a lock they entered.
    /// </summary>
    internal static void EnterLock(object lockObject, ref bool lockTaken)
    {
        Monitor.Enter(lockObject, ref lockTaken);
    }

    internal static void ExitLock(object lockObject)
    {
        Monitor.Exit(lockObject);
    }

    internal static PingReply GetReply(PingCompletedEventArgs e)
    {
        return e.Reply;
    }

    internal static IPStatus GetStatus(PingReply reply)
    {
        return reply.Status;
    }

    internal static long GetRoundtripTime(PingReply reply)
    {
        return reply.RoundtripTime;
    }
}
