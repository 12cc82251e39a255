/// <summary>
/// Passes its message argument to the OidBase constructor and adds nothing else.
/// </summary>
internal class OidEntry : OidBase
{
    public OidEntry(string message)
        : base(message)
    {
    }
}
