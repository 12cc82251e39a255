/// <summary>
/// Holds one shared default size constant of 24.
/// </summary>
internal static class Dimensions
{
    public const int DefaultSize = 24;
}
