namespace Events
{
  /// <summary>
  /// Sent to request that certain processing rules be applied against future
  /// events.
  /// </summary>
  public class AddEditRules : Command
  {
    /// <summary>
    /// Gets or sets data that supplies the information of each Rule that should be
    /// added or edited in the Rules collection of the receiving NtaMgt. When this
    /// member is null, the request will assume the client is requesting a listing
    /// of the entire Rules collection of the NtaMgt.
    /// </summary>
    public RuleInfo[] RuleData { get; set; }
  }
}
