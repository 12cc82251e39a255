/*
 * Hashes a password with SHA-512 over its UTF-8 bytes followed by a fixed salt and the optional
 * extra salt, and returns Base64; a null extra salt adds nothing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public static class PasswordHasher
{
    public static string HashPassword(string password, string extraSalt = null)
    {
        SHA512Managed sha = new SHA512Managed();
        byte[] salt = Encoding.UTF8.GetBytes("PASSWORD_SALT_PLACEHOLDER" + extraSalt);
        byte[] data = Combine(Encoding.UTF8.GetBytes(password), salt);
        return Convert.ToBase64String(sha.ComputeHash(data));
    }

    private static byte[] Combine(byte[] first, byte[] second)
    {
        byte[] result = new byte[first.Length + second.Length];
        Array.Copy(first, result, first.Length);
        Array.Copy(second, 0, result, first.Length, second.Length);
        return result;
    }
}
