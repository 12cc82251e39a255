/// <summary>
/// Holds the hash that a supplied password's GetHashCode must equal for DeskLink to stop the
/// service.
/// </summary>
public static class HashGate
{
    private static int _hashed;

    public static int ExpectedHash
    {
        get
        {
            return _hashed;
        }

        set
        {
            _hashed = value;
        }
    }
}
