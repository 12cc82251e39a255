namespace Events
{
  /// <summary>
  /// Sent to request that certain processing filters be applied against future
  /// events.
  /// </summary>
  public class AddEditFilters : Command
  {
    /// <summary>
    /// Gets or sets data that supplies the information of each Filter that should be
    /// added or edited in the Filters collection of the receiving NtaMgt. When this
    /// member is null, the request will assume the client is requesting a listing
    /// of the entire Filters collection of the NtaMgt.
    /// </summary>
    public FilterInfo[] FilterData { get; set; }
  }
}
