/*
 * Event data that carries a single ProcessInfo for process-related notifications.
 */
using System;
using BrateNix.NetBalancer.Core.Processes;

namespace BrateNix.NetBalancer.Core.Monitors
{  
  [Serializable]
  public class ProcessEventArgs : EventArgs
  {
    public ProcessInfo Process { get; set; }
  }
}
