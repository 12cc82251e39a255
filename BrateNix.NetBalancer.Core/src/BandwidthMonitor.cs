/*
 * Counts the bytes of each direction inside a window of 1000 units of the caller's `now` clock,
 * which opens at periodStart, and keeps a per-window peak and a running per-packet average for
 * each direction. Only RecordTraffic opens a new window. The getters return 0 once the window is
 * over but leave the stored counters as they are. IsOverLimit reads the raw counters, so the bytes
 * of an old window still count until the next RecordTraffic call.
 */
using BrateNix.NetBalancer.Core.Utils;

/// <summary>
///     Tracks the traffic of the current second and decides whether the bandwidth limit is exceeded.
/// </summary>
internal class BandwidthMonitor
{
    private long downloadBytes;
    private long uploadBytes;
    private long lastRecalculation;
    private long maxDownloadBytes;
    private long maxUploadBytes;
    /// <summary>
    /// Held as decimal, so `now - periodStart` is worked out in decimal and compared with 1000m;
    /// the long `now` converts to decimal implicitly.
    /// </summary>
    private decimal periodStart;

    /// <summary>
    /// Each packet moves the value 1/1000 of the way toward that packet's length; for example, 1024
    /// and a 2024-byte packet give 1025.
    /// </summary>
    public float AverageDownloadRate = 1024f;
    public float AverageUploadRate = 200f;

    public long GetDownloadBytes(long now)
    {
        if (now - periodStart >= 1000m)
        {
            return 0L;
        }

        return downloadBytes;
    }

    public long GetUploadBytes(long now)
    {
        if (now - periodStart >= 1000m)
        {
            return 0L;
        }

        return uploadBytes;
    }

    public void RecordTraffic(PacketState packet, long now)
    {
        // A new window resets both directions at once, so upload and download always share the
        // same window start.
        if (now - periodStart >= 1000m)
        {
            downloadBytes = 0L;
            uploadBytes = 0L;
            periodStart = now;
        }

        uint length = packet.PacketLength;
        if (packet.IsOutbound)
        {
            uploadBytes += length;
            AverageUploadRate -= (AverageUploadRate - length) / 1000f;
            // The peak is the largest byte count reached within any window since the last reset of
            // the peaks.
            if (maxUploadBytes < uploadBytes)
            {
                maxUploadBytes = uploadBytes;
            }
        }
        else
        {
            downloadBytes += length;
            AverageDownloadRate -= (AverageDownloadRate - length) / 1000f;
            if (maxDownloadBytes < downloadBytes)
            {
                maxDownloadBytes = downloadBytes;
            }
        }

        // When recalculation is on and the interval has passed, both peaks drop to 1000 and are
        // learned again from the windows that follow.
        if (CoreSettings.Settings.BandwidthRecalculate && now - lastRecalculation > CoreSettings.Settings.BandwidthRecalculateInterval)
        {
            lastRecalculation = now;
            maxDownloadBytes = 1000L;
            maxUploadBytes = 1000L;
        }
    }

    public bool IsOverLimit(bool upload)
    {
        if (!CoreSettings.Settings.CheckBandwidth)
        {
            return true;
        }

        bool over;
        // The limit is the learned peak or the manual value, times the limit factor; for example,
        // a peak of 50000 and a factor of 0.9 mean over when uploadBytes > 45000.
        if (CoreSettings.Settings.BandwidthRecalculate)
        {
            over = upload
                ? uploadBytes > maxUploadBytes * CoreSettings.Settings.BandwidthRecalculationLimit
                : downloadBytes > maxDownloadBytes * CoreSettings.Settings.BandwidthRecalculationLimit;
        }
        else
        {
            over = upload
                ? uploadBytes > (float)CoreSettings.Settings.BandwidthManualUpValue * CoreSettings.Settings.BandwidthRecalculationLimit
                : downloadBytes > (float)CoreSettings.Settings.BandwidthManualDownValue * CoreSettings.Settings.BandwidthRecalculationLimit;
        }

        return over;
    }
}
