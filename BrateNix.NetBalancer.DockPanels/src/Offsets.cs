/// <summary>
/// Holds one shared padding constant of 4.
/// </summary>
internal static class Offsets
{
    public const int Padding = 4;
}
