using System;

/// <summary>
/// The names under which LicenseManager reaches the trial state of LicenseStore.
/// </summary>
internal partial class LicenseStore
{
    public static string GuidToString(Guid id) { return FormatKey(id); }

    public void SetProductGUID(string key) { SetKeyPath(key); }

    public void InitLicense() { LoadSettings(); }

    public void GenerateUserID() { UpdateState(); }

    public void GenerateLicenseID() { SaveSettings(); }

    public int GetTrialDaysCount() { return GraceDays; }

    public void SetTrialDaysCount(int days) { GraceDays = days; }

    public void SetExtendibility(bool value) { Activated = value; }

    public bool GetRequestedFeatures() { return Locked; }

    public void SetRequestedFeatures(bool value) { Locked = value; }

    public void SetSuperFeature(bool value) { ShowReminder = value; }

    public void SetWasSuperFeatureRequested(bool value) { Expired = value; }

    public DateTime GetExpirationDate() { return ExpiryDate; }

    public void SetExpirationDate(DateTime value) { ExpiryDate = value; }

    public DateTime GetInitialDate() { return ExpiryDate; }

    public void SetTrialEndDate(DateTime value) { InstallDate = value; }

    public DateTime GetLastKnownTime() { return LastCheck; }

    public void SetLastKnownTime(DateTime value) { LastCheck = value; }

    public LicenseEdition GetEdition() { return State; }

    public void SetEdition(LicenseEdition value) { State = value; }

    public int GetRunCount() { return RunCount; }

    public void SetDaysLeft(int days) { RunCount = days; }

    public bool IsLicenseValid() { return State != LicenseEdition.Hacked; }

    public bool IsLicenseExpired() { return State != LicenseEdition.Trial; }

    public bool IsTrialLicense() { return State == LicenseEdition.Trial; }
}

/// <summary>
/// The states of a trial licence as LicenseStore.UpdateState sets them.
/// </summary>
public enum LicenseEdition
{
    Trial,
    /// <summary>The trial period is over.</summary>
    Expired,
    /// <summary>The stored dates were tampered with, or the clock was set back.</summary>
    Hacked,
    b = Trial,
    c = Expired,
    d = Hacked
}

/// <summary>
/// How LicenseStore writes its values to the registry: dates as binary ticks, text as UTF-8.
/// </summary>
internal static class ValueDecoder
{
    public static byte[] a(DateTime value) { return BitConverter.GetBytes(value.ToBinary()); }

    public static byte[] a(string value) { return System.Text.Encoding.UTF8.GetBytes(value); }

    public static DateTime a(byte[] data) { return DateTime.FromBinary(BitConverter.ToInt64(data, 0)); }

    public static string b(byte[] data) { return System.Text.Encoding.UTF8.GetString(data); }
}

/// <summary>
/// The hidden strings of this assembly. Their decoder is not part of this build: each string is
/// handed back as it is written.
/// </summary>
internal static class Module
{
    public static string a(string hidden, int key) { return hidden; }
}
