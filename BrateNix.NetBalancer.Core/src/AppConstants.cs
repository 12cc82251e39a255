using System;
using System.Security.Principal;

/// <summary>
/// Provides a many constants to use in NetBalancer
/// </summary>
public static class AppConstants
{
    /// <summary>
    /// Current NetBalancer application version in string format
    /// </summary>
    public const string Version = "9.12.4";

    /// <summary>
    /// Current NetBalancer application version in int format
    /// </summary>
    public static readonly int ApplicationVersionInt = ParseVersion(Version);

    /// <summary>
    /// The date of when the app happened to be generated
    /// </summary>
    public static readonly DateTime BuildDate = new DateTime(2018, 07, 24, 12, 58, 59);

    /// <summary>
    /// Formatted application date
    /// </summary>
    public static readonly string BuildDays = ((BuildDate - new DateTime(2014, 1, 1)))
        .TotalDays.ToString("0");

    /// <summary>
    /// Revision of the settings format.
    /// </summary>
    public const int SettingsRevision = 15;

    /// <summary>
    /// NetBalancer AppId unique GUID
    /// </summary>
    public static readonly Guid ProductGuid = new Guid("73325154-2665-4E1B-AAC3-BC93C8D923E4");

    /// <summary>
    /// Product identifier.
    /// </summary>
    public const long ProductId = 231923373;

    /// <summary>
    /// NetBalancer home site.
    /// </summary>
    public const string WebsiteUrl = "https://vendor.example";
    
    /// <summary>
    /// NetBalancer pricing page.
    /// </summary>
    public const string PricingUrl = "https://vendor.example/pricing";

    /// <summary>
    /// NetBalancer FAQ page
    /// </summary>
    public const string FaqUrl = "https://vendor.example/faq";

    /// <summary>
    /// NetBalancer downloads page
    /// </summary>
    public const string InstallerDownloadUrl = "https://vendor.example/downloads/Setup.exe";

    /// <summary>
    /// NetBalancer dashboard page
    /// </summary>
    public const string AccountDashboardUrl = "https://vendor.example/account/dashboard";

    /// <summary>
    /// NetBalancer support email
    /// </summary>
    public const string SupportEmail = "support@vendor.example";

    /// <summary>
    /// Constant for whois service used to retrieve network information for a particuler ip address
    /// </summary>
    public const string WhoisUrlFormat = "https://vendor.example/whois?ip={0}";

    /// <summary>
    /// Predefine priorities URL.
    /// </summary>
    public const string PredefinedPrioritiesUrl = "https://vendor.example/api/internal/predefinedpriorities";

    /// <summary>
    /// NetBalancer Free register URL
    /// </summary>
    public const string RegisterUrl = "https://vendor.example/account/register?source=app";

    /// <summary>
    /// Endpoint for the full agent version. Unlike the format strings here, it has no placeholders,
    /// so it is used exactly as written.
    /// </summary>
    public const string AgentVersionUrl = "https://vendor.example/api/internal/agent/version/full";

    /// <summary>
    /// Address of the news feed.
    /// </summary>
    public const string NewsUrl = "https://vendor.example/api/internal/news";

    /// <summary>
    /// Address of the server to report usage statistics to.
    /// </summary>
    public const string TelemetryUrl = "https://vendor.example/api/internal/telemetry";

    /// <summary>
    /// Address of the server to check user's NetBalancer Pro account and getthe Pro activation code.
    /// </summary>
    public const string BillingActivationUrlFormat = "https://vendor.example/api/internal/billing/activate?version={0}&username={1}&regcode={2}&machineid={3}&machinename={4}&syncId={5}";

    /// <summary>
    /// Address of the browser page to 'Activate account' in
    /// </summary>
    public const string ActivationUrlFormat = "https://vendor.example/activate?version={0}&username={1}&regcode={2}&machineid={3}&machinename={4}";

    /// <summary>
    /// Data folder shared by all users.
    /// </summary>
    public static readonly string CommonDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                                     "\\BrateNix\\NetBalancer";

    /// <summary>
    /// Data folder of the current user.
    /// </summary>
    public static readonly string UserDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                                     "\\BrateNix\\NetBalancer";

    /// <summary>
    /// Database file name.
    /// </summary>
    public const string DatabaseFileName = "netbalancer.db";
    
    /// <summary>
    /// Rules file name.
    /// </summary>
    public static readonly string RulesFilePath = CommonDataFolder + "\\" + "Rules.xml";

    /// <summary>
    /// Filters file name.
    /// </summary>
    public static readonly string FiltersFilePath = CommonDataFolder + "\\" + "Filters.xml";

    /// <summary>
    /// Predefined priorities file name.
    /// </summary>
    public static readonly string PredefinedPrioritiesFilePath = CommonDataFolder + "\\" + "PredefinePriorities.xml.zip";

    /// <summary>
    /// Predefined exclusions file name.
    /// </summary>
    public static readonly string PredefinedExclusionsFilePath = CommonDataFolder + "\\" + "PredefineExclusions.xml.zip";

    /// <summary>
    /// Connection timeout in milliseconds.
    /// </summary>
    public const int ConnectTimeoutMs = 5000;

    /// <summary>
    /// Refresh interval in milliseconds.
    /// </summary>
    public const int RefreshIntervalMs = 60000;

    /// <summary>
    /// Maximum number of retries.
    /// </summary>
    public const int MaxRetries = 6;

    /// <summary>
    /// NetBalancer Product name.
    /// </summary>
    public const string AppName = "NetBalancer";

    /// <summary>
    /// NetBalancer Company name.
    /// </summary>
    public const string CompanyName = "BrateNix";

    /// <summary>
    /// Name and version of this application.
    /// </summary>
    public const string AppTitle = AppName + " " + Version;

    /// <summary>
    /// Main window title.
    /// </summary>
    public const string MainWindowTitle = @"NetBalancer";

    #region SharedMem and Service Constants

    /// <summary>
    /// IPC channel name with the service.
    /// </summary>
    public const string IpcChannelName = "IPCLink";
    
    /// <summary>
    /// Default status code.
    /// </summary>
    public const int DefaultStatusCode = 0;

    /// <summary>
    /// Default flags.
    /// </summary>
    public const int DefaultFlags = 0;

    /// <summary>
    /// Short application code.
    /// </summary>
    public const string ShortAppCode = "netb";

    /// <summary>
    /// Default language.
    /// </summary>
    public const string DefaultLanguage = "English";

    /// <summary>
    /// Driver name.
    /// </summary>
    public const string DriverName = "NBDRV";

    /// <summary>
    /// Wait time for the driver in milliseconds.
    /// </summary>
    public const int DriverWaitMs = 1000;

    /// <summary>
    /// Wait time for the service in milliseconds.
    /// </summary>
    public const int ServiceWaitMs = 1000;

    /// <summary>
    /// Wait time for the tray application in milliseconds.
    /// </summary>
    public const int TrayWaitMs = 1000;

    /// <summary>
    /// Status refresh interval in milliseconds.
    /// </summary>
    public const int StatusRefreshMs = 60000; // 1 minute

    /// <summary>
    /// Maximum number of failed attempts.
    /// </summary>
    public const int MaxFailedAttempts = 5;

    /// <summary>
    /// Name of the Windows Service.
    /// </summary>
    public const string ServiceName = "NetBalancerService";
    
    /// <summary>
    /// Timeout for stopping the service in milliseconds.
    /// </summary>
    public const int ServiceStopTimeoutMs = 5000;

    /// <summary>
    /// Tray assembly name.
    /// </summary>
    public const string TrayExecutableName = "BrateNix.NetBalancer.Tray.exe";

    #endregion

    #region NetBalancer virtual service traffic

    /// <summary>
    /// Service name of an entry which contains all the service traffic.
    /// </summary>
    public const string ServiceTrafficName = @"Service Traffic";

    /// <summary>
    /// Service description view at the bottom of the 'Internet Access' tab.
    /// </summary>
    public const string ServiceTrafficDescription =
        @"Contains all the traffic that does not belong to any process. Usually contains the traffic from such system services as PING, DNS data and other.";

    /// <summary>
    /// Process id used when no process is known.
    /// </summary>
    public const int NoProcessId = -1;

    /// <summary>
    /// Process id of the system process.
    /// </summary>
    public const int SystemProcessId = 4;
    
    /// <summary>
    /// System user name.
    /// </summary>
    public const string SystemAccountName = "SYSTEM";

    #endregion

    /// <summary>
    /// Localized short month names.
    /// </summary>
    public static readonly string[] MonthNames =
    {
        Localizer.Localize("Jan", 2118, new object[0]),
        Localizer.Localize("Feb", 2119, new object[0]),
        Localizer.Localize("Mar", 2120, new object[0]),
        Localizer.Localize("Apr", 2121, new object[0]),
        Localizer.Localize("May", 2122, new object[0]),
        Localizer.Localize("Jun", 2123, new object[0]),
        Localizer.Localize("Jul", 2124, new object[0]),
        Localizer.Localize("Aug", 2125, new object[0]),
        Localizer.Localize("Sep", 2126, new object[0]),
        Localizer.Localize("Oct", 2127, new object[0]),
        Localizer.Localize("Nov", 2128, new object[0]),
        Localizer.Localize("Dec", 2129, new object[0])
    };

    /// <summary>
    /// Localized short weekday names.
    /// </summary>
    public static readonly string[] WeekdayNames =
    {
        Localizer.Localize("Su", 2130, new object[0]),
        Localizer.Localize("Mo", 2131, new object[0]),
        Localizer.Localize("Tu", 2132, new object[0]),
        Localizer.Localize("We", 2133, new object[0]),
        Localizer.Localize("Th", 2134, new object[0]),
        Localizer.Localize("Fr", 2135, new object[0]),
        Localizer.Localize("Sa", 2136, new object[0])
    };

    /// <summary>
    /// Converts a version string like "1.2.3" to its number.
    /// </summary>
    public static int ParseVersion(string version)
    {
        // Weights major by 1000, minor by 10 and patch by 1, so "9.12.4" gives 9000 + 120 + 4 =
        // 9124. Versions keep their order only while the patch stays below 10 and minor * 10 +
        // patch stays below 1000. At least three dot-separated integers are needed: fewer throws
        // IndexOutOfRangeException, a non-number throws FormatException, and any fourth part is
        // ignored. ApplicationVersionInt calls this during type initialization, so a bad Version
        // makes every use of AppConstants fail with TypeInitializationException.
        return int.Parse(version.Split('.')[0]) * 1000 + int.Parse(version.Split('.')[1]) * 10 + int.Parse(version.Split('.')[2]);
    }
}
