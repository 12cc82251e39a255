using System;
using System.Text;

namespace BrateNix.Licensing
{
    /// <summary>
    /// Base32 with an alphabet that leaves out 1, I, O and Z, the characters a reader confuses;
    /// "1" stays free to delimit the parts of a serial.
    /// </summary>
    internal static class Base32Encoder
    {
        public const string Alphabet = "023456789ABCDEFGHJKLMNPQRSTUVWXY";

        /// <summary>
        /// Five bits a character, most significant first; the last character is filled with zeros.
        /// </summary>
        public static string ToBase32String(byte[] data)
        {
            var text = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    text.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }
            if (bits > 0)
                text.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            return text.ToString();
        }

        /// <summary>
        /// The reverse of ToBase32String(byte[]): the fill bits of the last character are dropped.
        /// </summary>
        public static byte[] ToBytes(string text)
        {
            var data = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in text)
            {
                buffer = (buffer << 5) | Value(c);
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    data[index++] = (byte)(buffer >> bits);
                }
            }
            return data;
        }

        /// <summary>
        /// Five bits a character, least significant first, all 32 bits: 7 characters.
        /// </summary>
        public static string ToBase32String(int value)
        {
            var text = new StringBuilder();
            uint rest = (uint)value;
            for (int i = 0; i < 7; i++, rest >>= 5)
                text.Append(Alphabet[(int)(rest & 31)]);
            return text.ToString();
        }

        /// <summary>
        /// Reads characters written by ToBase32String(int), least significant first.
        /// </summary>
        public static long ToLong(string text)
        {
            long value = 0;
            for (int i = text.Length - 1; i >= 0; i--)
                value = (value << 5) | (long)Value(text[i]);
            return value;
        }

        private static int Value(char c)
        {
            int value = Alphabet.IndexOf(c);
            if (value < 0)
                throw new FormatException("'" + c + "' is not a Base32 character.");
            return value;
        }
    }
}
