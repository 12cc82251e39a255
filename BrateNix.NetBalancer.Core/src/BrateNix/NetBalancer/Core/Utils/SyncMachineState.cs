namespace BrateNix.NetBalancer.Core.Utils
{
    /// <summary>
    /// How this machine's sync state changed at the last report.
    /// </summary>
    public enum SyncMachineState
    {
        NoChanges,
        WentOnline,
        WentOffline
    }
}
