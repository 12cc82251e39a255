/// <summary>
/// A well-known port and what it is used for, as KnownPorts.txt lists them ("port information").
/// </summary>
public class PortEntry
{
    public int Port { get; set; }

    public string PortInformation { get; set; }
}

/// <summary>
/// Names the assembly that holds KnownPorts.txt.
/// </summary>
internal class PortsAssemblyMarker
{
}
