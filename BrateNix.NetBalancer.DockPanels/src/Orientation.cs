/// <summary>
/// Two orientation values; Horizontal is 0, so it is the enum's default value.
/// </summary>
public enum Orientation
{
    Horizontal = 0,
    Vertical = 1
}
