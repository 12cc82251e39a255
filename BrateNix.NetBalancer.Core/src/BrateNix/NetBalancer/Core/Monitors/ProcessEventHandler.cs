/*
 * Delegate signature for events that pass a ProcessEventArgs, with the sender first.
 */
namespace BrateNix.NetBalancer.Core.Monitors
{  
  [System.Serializable]
  public delegate void ProcessEventHandler(object sender, ProcessEventArgs args);
}
