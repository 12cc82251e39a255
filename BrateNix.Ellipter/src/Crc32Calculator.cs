/*
 * Computes reflected CRC-32 over bytes or a string's UTF-8 bytes, using a 256-entry table built
 * once by the static constructor.
 */
using System.Text;

public static class Crc32Calculator
{
    static readonly uint[] table;

    static Crc32Calculator()
    {
        // Reflected polynomial 0xEDB88320, one entry per byte value.
        table = new uint[256];
        for ( uint index = 0; index < table.Length; index++ )
        {
            uint value = index;
            for ( int bit = 0; bit < 8; bit++ )
                value = (value & 1) != 0 ? value >> 1 ^ 0xEDB88320u : value >> 1;
            table[index] = value;
        }
    }

    /// <summary>
    /// Computes the CRC-32 checksum of the given byte array.
    /// </summary>
    public static long ComputeCrc32( byte[] data )
    {
        // Starts at all ones and is inverted at the end, so empty input returns 0; widened to
        // long, the result is never negative.
        var crc = uint.MaxValue;
        for ( int index = 0; index < data.Length; index++ )
            crc = crc >> 8 ^ table[(int)crc & 255 ^ data[index]];
        crc ^= uint.MaxValue;
        return crc;
    }


    public static byte[] ComputeCrc32Bytes(byte[] data)
    {
        uint i = (uint)ComputeCrc32(data);
		// Big-endian order: UTF-8 "123456789" gives 0xCBF43926, so bytes CB F4 39 26.
		return new byte[] {(byte)(i >> 24),(byte)(i >> 16),(byte)(i >> 8),(byte)i};
	}

    public static long ComputeCrc32( string text ) => ComputeCrc32( GetBytesFromEncoding( CreateUtf8Encoding(), text ) );

    internal static UTF8Encoding CreateUtf8Encoding( ) => new UTF8Encoding( );

    internal static byte[] GetBytesFromEncoding( Encoding encoding, string text ) => encoding.GetBytes( text );
}
