/// <summary>
/// Callback that supplies a name string on demand.
/// </summary>
public delegate string NameProvider();
