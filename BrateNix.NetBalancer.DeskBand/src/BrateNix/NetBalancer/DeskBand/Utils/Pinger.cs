namespace BrateNix.NetBalancer.DeskBand.Utils
{
    /// <summary>
    /// The popup's ping line: one ping a call, the latest round trip and its jitter in ms.
    /// </summary>
    internal class Pinger : PingMonitor
    {
        public void Ping(string host)
        {
            Start(host);
        }

        public long GetPing()
        {
            return LatestRoundtrip();
        }

        public long GetDeviation()
        {
            return Jitter();
        }
    }
}
