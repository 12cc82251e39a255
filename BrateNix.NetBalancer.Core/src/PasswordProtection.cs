using System.Security;

/// <summary>
///     Provides helper methods for the password protection of the settings
/// </summary>
public static class PasswordProtection
{
    /// <summary>
    /// Name of the value that holds the password hash. A stored 0 means no password.
    /// </summary>
    private const string SecurityPasswordSetting = "45657";

    /// <summary>
    ///     Check if the password is set.
    /// </summary>
    /// <returns>True if the password is set, False otherwise.</returns>
    public static bool HasPassword()
    {
        // A password whose hash is 0 cannot be told apart from having no password.
        return RegistrySettings.GetClassesValue<int>(SecurityPasswordSetting, 0, true) != 0;
    }

    /// <summary>
    ///     Check is a given <paramref name="oldPasswordHash" /> matches the hash of the current password.
    ///     A wrong hash is answered after an artificial delay, which helps to prevent bruteforce.
    /// </summary>
    /// <param name="oldPasswordHash">The hash of the password to check.</param>
    /// <returns>True if the password match, False otherwise.</returns>
    public static bool VerifyPasswordHash(int oldPasswordHash)
    {
        bool right = RegistrySettings.GetClassesValue<int>(SecurityPasswordSetting, 0, true) == oldPasswordHash;
        if (!right)
        {
            // Each wrong attempt blocks the calling thread for 500 ms.
            System.Threading.Thread.Sleep(500);
        }

        return right;
    }

    /// <summary>
    ///     Check is a given password matches current password.
    /// </summary>
    /// <param name="password">The password to check.</param>
    /// <returns>True if the password match, False otherwise.</returns>
    public static bool VerifyPassword(string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            // An empty or null password is accepted only when no password is set.
            return !HasPassword();
        }

        // Must use the same hash function as StorePassword. If either one changes, every stored
        // password stops matching.
        return VerifyPasswordHash(password.GetHashCode());
    }

    /// <summary>
    ///     Sets new password
    /// </summary>
    /// <param name="oldPassword">Old password</param>
    /// <param name="newPassword">New password</param>
    /// <exception cref="SecurityException">Thrown when <paramref name="oldPassword" /> is incorrect.</exception>
    public static void ChangePassword(string oldPassword, string newPassword)
    {
        // An empty old password passes only when no password is stored. This makes setting the
        // first password possible.
        if (!VerifyPassword(oldPassword))
        {
            throw new SecurityException(Localizer.Localize("The current password is incorrect.", 1804, new object[0]));
        }

        StorePassword(newPassword);
    }

    /// <summary>
    ///     Sets new password
    /// </summary>
    /// <param name="newPassword">New password</param>
    public static void StorePassword(string newPassword)
    {
        // A null or empty password stores 0, which removes the protection.
        RegistrySettings.SetClassesValue<int>(SecurityPasswordSetting, string.IsNullOrEmpty(newPassword) ? default(int) : newPassword.GetHashCode());
    }
}
