/// <summary>
/// Returns the activatable item for a given name string.
/// </summary>
public delegate IActivatable ItemResolver(string name);
