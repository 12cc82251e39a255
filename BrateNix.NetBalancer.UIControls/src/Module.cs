/// <summary>
/// Rebuilds text from a scrambled literal. Each char's two bytes are XORed with successive low
/// bytes of a counter starting at 1955293409 plus seed, then swapped, and the result is interned.
/// </summary>
internal class Module
{
    internal static string DecryptString(string text, int seed)
    {
        char[] chars = text.ToCharArray();
        int key = 1955293409 + seed;
        for (int i = 0; i < chars.Length; i++)
        {
            short value = (short)chars[i];
            byte low = (byte)((value & 255) ^ key++);
            byte high = (byte)((value >> 8) ^ key++);
            chars[i] = (char)((low << 8) | high);
        }
        return string.Intern(new string(chars));
    }
}
