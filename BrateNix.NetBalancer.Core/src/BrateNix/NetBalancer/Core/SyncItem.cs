using System;

namespace BrateNix.NetBalancer.Core
{
  /// <summary>
  /// Serializable so sync history can be stored and reloaded; one entry per report sent, whether a
  /// periodic sync or a daily or custom period report.
  /// </summary>
  [Serializable]
  public class SyncItem
  {
    /// <summary>
    /// Time when was report sent.
    /// </summary>
    public DateTime Time { get; set; }
    /// <summary>
    /// Size of report in bytes.
    /// </summary>
    public int ReportSize { get; set; }
    /// <summary>
    /// Number of events sent.
    /// </summary>
    public int EventsCount { get; set; }
    /// <summary>
    /// Reply received from cloud service when submitting statistics.
    /// </summary>
    public string Reply { get; set; }
    /// <summary>
    /// True if this is synchronization report. False if this is daily or custom period report.
    /// </summary>
    public bool IsSync { get; set; }
  }
}
