namespace Events
{
  /// <summary>
  /// Represents an event that has a single associated network address, that can be
  /// IP V4 or IP V6.
  /// </summary>
  public class NetworkIpEvent : Event
  {
    /// <summary>
    /// Gets or sets the IP V4 address of the event.
    /// </summary>
    public string[] IpV4 { get; set; }

    /// <summary>
    /// Gets or sets the IP V6 address of the event.
    /// </summary>
    public string[] IpV6 { get; set; }
  }
}
