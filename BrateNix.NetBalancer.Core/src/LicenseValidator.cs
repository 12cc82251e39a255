using System;
using BrateNix.Licensing;

/// <summary>
/// The licence of this installation: a registered serial, or else the trial that LicenseManager
/// keeps. Anything that can't be read or verified counts as unlicensed.
/// </summary>
public static class LicenseValidator
{
    private const int TrialDays = 30;

    // The engine asks for every batch of packets; the trial store is read once a minute.
    private static int cachedStatus;
    private static DateTime statusReadAt = DateTime.MinValue;

    public static bool IsLicensed()
    {
        var serial = RegistrySettings.GetValue<string>("LicenseSerial", null, true);
        return serial != null && VerifySerial(GetUserName(), serial, false);
    }

    /// <summary>
    /// The days left in the trial, 0 once it has run out or can't be read.
    /// </summary>
    public static int GetStatusCode()
    {
        if (DateTime.Now - statusReadAt < TimeSpan.FromMinutes(1))
            return cachedStatus;
        statusReadAt = DateTime.Now;
        return cachedStatus = ReadStatusCode();
    }

    private static int ReadStatusCode()
    {
        try
        {
            using (var trial = new LicenseManager(TrialDays, AppConstants.ProductGuid))
            {
                trial.Refresh();
                return trial.IsTrial ? trial.DaysRemaining : 0;
            }
        }
        catch (Exception ex)
        {
            ex.Report("License");
            return 0;
        }
    }

    /// <summary>
    /// Drops what was read of the licence, so that the next check reads it again.
    /// </summary>
    public static void ClearCache()
    {
        statusReadAt = DateTime.MinValue;
        RegistrySettings.ClearCache();
    }

    public static DateTime GetExpirationDate()
    {
        try
        {
            using (var trial = new LicenseManager(TrialDays, AppConstants.ProductGuid))
            {
                trial.Refresh();
                return trial.StartDate.AddDays(TrialDays);
            }
        }
        catch (Exception ex)
        {
            ex.Report("License");
            return DateTime.MinValue;
        }
    }

    public static string GetRegistrationCode()
    {
        return RegistrySettings.GetValue<string>("LicenseCode", string.Empty, false);
    }

    public static string GetUserName()
    {
        return RegistrySettings.GetValue<string>("LicenseUser", string.Empty, false);
    }

    /// <summary>
    /// Checks a serial with the licence library; a valid one is stored when save is set.
    /// </summary>
    public static bool VerifySerial(string userName, string serial, bool save)
    {
        bool valid;
        try
        {
            valid = new SerialsManager().IsValid(serial);
        }
        catch (Exception ex)
        {
            ex.Report("License");
            valid = false;
        }
        if (valid && save)
        {
            SaveRegistration(userName, serial, GetRegistrationCode());
        }
        return valid;
    }

    public static void SaveRegistration(string userName, string serial, string code)
    {
        RegistrySettings.SetValue("LicenseUser", userName);
        RegistrySettings.SetValue("LicenseSerial", serial);
        RegistrySettings.SetValue("LicenseCode", code);
    }
}
