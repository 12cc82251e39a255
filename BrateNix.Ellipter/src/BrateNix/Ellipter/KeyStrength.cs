namespace BrateNix.Ellipter
{
    public enum KeyStrength
    {
        Use128Bits = 0,
        Use160Bits = 1,
        Use192Bits = 2,
        Use224Bits = 3,
        Use256Bits = 4,
        Use384Bits = 5,
        Use521Bits = 6,
    }

    public delegate void SerialCreatedEventHandler(object sender, SerialCreatedEventArgs args);
}
