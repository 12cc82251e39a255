/*
 * Computes a 16-bit table-driven CRC over bytes or a string's UTF-8 bytes; the static constructor
 * builds the 256-entry table once, and each checksum folds one byte per step through it.
 */
using System.Text;

public static class Crc16Calculator
{
    const ushort Polynomial = 40961;

    static readonly ushort[] table;

    static UTF8Encoding encoding; 
 
    static Crc16Calculator()
    {
        table = new ushort[256];
        for ( ushort index = 0; index < table.Length; index++ )
        {
            ushort value = 0;
            ushort temp = index;
            for ( byte bit = 0; bit < 8; bit++ )
            {
                // The polynomial is XORed in after a right shift, so bits are taken least
                // significant first.
                if ( ((value ^ temp) & 1) == 0 )
                    value >>= 1;
                else
                    value = (ushort)((ushort)(value >> 1) ^ Polynomial);
                temp >>= 1;
            }
            table[(int)index] = value;
        }
    }

    public static int ComputeChecksum16(byte[] data)
    {
        // Zero start and no final XOR, so empty input returns 0.
        ushort crc = 0;
        for ( int position = 0; position < data.Length; position++ )
        {
            byte index = (byte)(crc ^ data[position]);
            crc = (ushort)((ushort)(crc >> 0x8) ^ table[(int)index]);
        }
        return crc;
    }

    /// <summary>
    /// Overwrites the shared static encoding field on each call.
    /// </summary>
    public static int ComputeChecksum16(string text) { encoding = CreateUtf8Encoding(); return ComputeChecksum16(GetBytesFromEncoding(encoding, text)); }

    internal static UTF8Encoding CreateUtf8Encoding( ) => new UTF8Encoding( );

    internal static byte[] GetBytesFromEncoding( Encoding source, string text ) => source.GetBytes( text );
}
