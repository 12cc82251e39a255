using System;
using BrateNix.Licensing;

/// <summary>
/// The licence of this installation: a registered serial, or else the trial that LicenseManager
/// keeps. Anything that can't be read or verified counts as unlicensed.
/// </summary>
public static class LicenseValidator
{
    private const int TrialDays = 30;

    public static bool IsLicensed()
    {
        var serial = RegistrySettings.GetValue<string>("LicenseSerial", null, false);
        return serial != null && VerifySerial(GetUserName(), serial, false);
    }

    /// <summary>
    /// The days left in the trial, 0 once it has run out or can't be read.
    /// </summary>
    public static int GetStatusCode()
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
