/*
 * Console maintenance commands for a locally installed agent: status and version output, product
 * registration, self-update, starting and stopping its Windows service, and sending a diagnostic
 * report. Most queries go over IpcClient to the running service, so activation details, licensing
 * and report data depend on the service answering. Service start and stop shell out to an elevated
 * `net` command and wait for it to finish. The update path optionally checks the server's version,
 * then downloads a setup file asynchronously while a polling loop watches a shared DownloadState.
 * It then launches the installer silently, listing the components found beside this executable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using Events;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Filters;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Rules;
using BrateNix.NetBalancer.Core.Utils;

internal static class AgentMaintenance
{
    /// <summary>
    /// Activation state and name come from the service over IPC, so they are only queried when a
    /// ping gets an answer. Each IsServiceRunning call pings again.
    /// </summary>
    public static void ShowVersionStatus()
    {
        Console.WriteLine("Version: {0}", "10.6.1");
        Console.WriteLine("Is service running: {0}", IsServiceRunning());

        if(IsServiceRunning())
        {
            var isActivatedCore = IsProductActivated();

            Console.WriteLine("Is product activated: {0}", isActivatedCore);

            if(isActivatedCore)
            {
                Console.WriteLine("Activation name: {0}", GetActivationName());
            }
        }

        Console.WriteLine("Is UI installed: {0}", IsUiInstalled());
        Console.WriteLine("Is Tray installed: {0}", IsTrayInstalled());
    }

    /// <summary>
    /// args[0] is the name and args[1] the code. The code is first validated exactly as typed. If
    /// the service rejects it, an activation code is derived from the name, the code, GetBuildStamp
    /// and GetMachineId, and that derived code is validated instead. Missing arguments and final
    /// failures surface as ApplicationException.
    /// </summary>
    public static void RegisterProduct(string[] args)
    {
        if (args.Length < 1 || args[0] == null)
        {
            throw CreateError("Name parameter missing.");
        }

        if (args.Length < 2 || args[1] == null)
        {
            throw CreateError("Registration code parameter missing.");
        }

        var name = args[0];
        var regCode = args[1];

        if (ValidateRegistration(GetLicenseService(), name, regCode, true))
        {
            SaveRegistration(GetLicenseService(), regCode, name, regCode);
            WriteLine("Registration successful.");
        }
        else
        {
            var secretCode = BuildRegistrationCode(name, regCode, GetBuildStamp(), GetMachineId());

            // "ERROR:" is six characters, so skipping six leaves only the message, e.g.
            // "ERROR:Invalid code" becomes "Invalid code".
            if (StartsWithText(secretCode, "ERROR:"))
                throw CreateError(SkipPrefix(secretCode, 6));
            if(ValidateRegistration(GetLicenseService(), args[0], secretCode, true))
            {
                // The derived code is stored as the active code, and the code the user typed is
                // passed along as the original.
                SaveRegistration(GetLicenseService(), secretCode, args[0], regCode);
                WriteLine("Registration successful.");
            }
            else
            {
                throw CreateError("Something didn't work, please contact our support.");
            }
        }
    }

    /// <summary>
    /// Only runs when the service reports a license; ApplyActivation clears the service's
    /// activation data.
    /// </summary>
    public static void RefreshActivation()
    {
        if (IsProductActivated())
        {
            ApplyActivation(GetLicenseService());
        }
    }

    /// <summary>
    /// Prints the long from SerialsManager.GetMachineID, which is what GetBuildStamp returns.
    /// </summary>
    public static void PrintBuildStamp()
    {
        PrintLongValue(GetBuildStamp());
    }

    /// <summary>
    /// An optional args[0] gives the timeout in minutes. It defaults to 10, and a non-numeric value
    /// such as "force" also gives 10. A "force" anywhere in args skips the version check.
    /// </summary>
    public static void UpdateToLatestVersion(string[] args)
    {
        var updateData = new DownloadState();
        var updateServer = RegistrySettings.GetValue("UpdateServer", "https://updates.example", false);

        int timeoutInMinutes = 10;
        if (args.Length > 0)
        {
            if (!int.TryParse(args[0], out timeoutInMinutes))
                timeoutInMinutes = 10;
        }

        if (!args.Any(x => x == "force"))
        {
            try
            {

                WriteLine("Checking for new version...");

                var request = WebRequest.Create(updateServer + "/api/internal/agent/version/full");
                request.Method = "GET";
                var response = request.GetResponse();
                var dataStream = response.GetResponseStream();

                using (StreamReader reader = new StreamReader(dataStream))
                {
                    string responseFromServer = reader.ReadToEnd();

                    if (
                        AppConstants.ParseVersion(
                        responseFromServer.Substring(0, responseFromServer.LastIndexOf('.'))) <=
                        AppConstants.ApplicationVersionInt)
                    {
                        WriteLine("The application is already the newest version, exiting.");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failed check (network, parsing) falls through to downloading rather than
                // aborting.
                Console.WriteLine("Check failed ({0}), trying to update...", e.Message);
            }
        }

        var client = new System.Net.WebClient();

        // The setup always goes to the same temp file name, so any earlier copy is removed first.
        var tempFilePath = System.IO.Path.GetTempPath() + "NetBalancerSetup.exe";
        if (System.IO.File.Exists(tempFilePath))
            System.IO.File.Delete(tempFilePath);

        Console.WriteLine("Downloading setup to '{0}'", tempFilePath);

        updateData.DownloadCompleted = false;
        var downloadStarted = DateTime.Now;
        updateData.LastProgressTime = DateTime.MinValue;
        // Progress is printed at most about once per second. Starting LastProgressTime at MinValue
        // lets the first event print.
        client.DownloadProgressChanged += (sender, e) =>
        {
            if (updateData.LastProgressTime < DateTime.Now.AddSeconds(-1))
            {
                updateData.LastProgressTime = DateTime.Now;
                Console.WriteLine("Downloaded {0}, {1}%", ByteFormatter.ToFileSystemString((ulong)e.BytesReceived, false), e.ProgressPercentage);
            }
        };
        client.DownloadFileCompleted += (sender, e) =>
        {
            // DownloadFailed is set before DownloadCompleted, so when the loop below sees
            // completion the failure flag is already assigned.
            updateData.DownloadFailed = e.Error != null || e.Cancelled;
            updateData.DownloadCompleted = true;
        };
        client.DownloadFileAsync(new Uri(updateServer + "/downloads/NetBalancerSetup.exe"), tempFilePath);

        // Polls every 500 ms until the completion handler fires or the timeout, measured from the
        // download start, elapses.
        while (!updateData.DownloadCompleted && (DateTime.Now - downloadStarted).TotalMinutes < timeoutInMinutes)
        {
            System.Threading.Thread.Sleep(500);
        }

        if (!updateData.DownloadCompleted)
        {
            Console.WriteLine("Download timeout, update cancelled. Exiting.");
            return;
        }

        if (updateData.DownloadFailed)
        {
            Console.WriteLine("Download failed, update cancelled. Exiting.");
            return;
        }

        Console.WriteLine("Download completed, installing...");

        // Reinstalls the same set that is present, e.g. with the UI exe but no tray exe the
        // argument becomes /COMPONENTS="agent,ui".
        var componentsArg = "/COMPONENTS=\"agent";

        if (IsUiInstalled())
        {
            componentsArg += ",ui";
        }
        if (IsTrayInstalled())
        {
            componentsArg += ",tray";
        }

        componentsArg += "\"";

        // The installer is only launched, not awaited; this method returns once it starts.
        Process.Start(tempFilePath,
            "/sp- /verysilent /norestart /SUPPRESSMSGBOXES " + componentsArg);
    }

    /// <summary>
    /// The "runas" verb only takes effect with UseShellExecute true, which requests elevation for
    /// `net stop`. WaitForExit blocks until the command finishes.
    /// </summary>
    public static void StopService()
    {
        var processInfo = new System.Diagnostics.ProcessStartInfo("net", "stop NetBalancerService");
        processInfo.CreateNoWindow = true;
        processInfo.UseShellExecute = true;
        processInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
        processInfo.Verb = "runas";

        var stop = System.Diagnostics.Process.Start(processInfo);
        stop.WaitForExit();
    }

    public static void PrintServiceStatus()
    {
        WriteLine(GetStatus());
    }

    public static void StartService()
    {
        var processInfo = new System.Diagnostics.ProcessStartInfo("net", "start NetBalancerService");
        processInfo.CreateNoWindow = true;
        processInfo.UseShellExecute = true;
        processInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
        processInfo.Verb = "runas";

        var stop = System.Diagnostics.Process.Start(processInfo);
        stop.WaitForExit();
    }

    /// <summary>
    /// StopService waits for `net stop` to exit, so the start is issued only after the stop command
    /// is done.
    /// </summary>
    public static void RestartService()
    {
        StopService();
        StartService();
    }

    /// <summary>
    /// Looks for the UI executable in the directory of the running assembly; IsTrayInstalled does
    /// the same for the tray executable.
    /// </summary>
    private static bool IsUiInstalled()
    {
        return System.IO.File.Exists(System.IO.Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + "\\BrateNix.NetBalancer.UI.exe");
    }

    private static bool IsTrayInstalled()
    {
        return System.IO.File.Exists(System.IO.Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + "\\BrateNix.NetBalancer.Tray.exe");
    }

    /// <summary>
    /// A new ServiceController reads the current status on each call. ContinuePending and
    /// PausePending fall to the default text.
    /// </summary>
    private static string GetStatus()
    {
        switch (new ServiceController("NetBalancerService").Status)
        {
            case ServiceControllerStatus.Running:
                return "Running";
            case ServiceControllerStatus.Stopped:
                return "Stopped";
            case ServiceControllerStatus.Paused:
                return "Paused";
            case ServiceControllerStatus.StopPending:
                return "Stopping";
            case ServiceControllerStatus.StartPending:
                return "Starting";
            default:
                return "Status Changing";
        }
    }

    /// <summary>
    /// Positional args are description, email, a third value (used as Kind, ApplicationId and
    /// AdditionalInformation), and a details flag. Missing or unparsable details means true.
    /// </summary>
    public static void SendReport(string[] args)
    {
        var description = "";
        if (args.Length > 0)
        {
            description = args[0];
        }

        string email = "";
        if (args.Length > 1)
        {
            email = args[1];
        }

        string producCustomObna = "";
        if (args.Length > 2)
        {
            producCustomObna = args[2];
        }

        bool details = true;
        if (args.Length > 3)
        {
            if (!bool.TryParse(args[3], out details))
                details = true;
        }

        // An empty description is replaced by the sync username when sync is enabled.
        if(string.IsNullOrEmpty(description) && GetSyncSettings().Info.Enabled)
        {
            description = "sync: " + GetSyncSettings().Info.Username;
        }

        // These values are wrapped as delegates, so their IPC calls run only when the delegates
        // are invoked.
        ValueProvider<string[]> priorities = () => GetLicenseService().GetPriorityNames();
        ValueProvider<string[]> rules = () => GetLicenseService().GetRuleNames();
        ValueProvider<string> settings = () => JsonExtensions.ToJson(IpcClient.Settings, true);

        var others = new OtherInfo();
        others.Priorities = IpcClient.Priorities;
        others.Rules = GetLicenseService().TrafficRules;
        others.Filters = GetLicenseService().TrafficFilters;

        // Priorities, rules and filters are serialized now, unlike the deferred providers above.
        var odr = JsonExtensions.ToJson(others, false);

        var ad = new ActivationData();

        ad.Kind = producCustomObna;
        ad.AppName = "NetBalancer 10.6.1 " + AppConstants.Version;
        ad.Description = description;
        ad.Email = email;
        ad.ApplicationId = producCustomObna;
        ad.AdditionalInformation = producCustomObna;
        ad.ExtendedInformation = priorities;
        ad.Messages = rules;
        ad.PriorityClasses = settings;
        ad.OtherInformation = odr;
        // With details false, Modules is null and no system information is collected.
        ad.Modules = details ? new ValueProvider<string>(() => ActivationData.CollectSystemInfo(false)) : null;

        if (ReportSubmitter.SendReport(ad, false))
        {
            WriteLine("Report sent.");
        }
        else
        {
            WriteLine("Report not sent.");
        }
    }

    /// <summary>
    /// Ping refreshes IsAlive, so the flag is read only after pinging.
    /// </summary>
    internal static bool IsServiceRunning()
    {
        IpcClient.Ping(); return IpcClient.IsAlive;
    }

    internal static bool IsProductActivated()
    {
        return IpcClient.IsLicensed();
    }

    internal static string GetActivationName()
    {
        return IpcClient.GetBuildVersion();
    }

    internal static ApplicationException CreateError(string message)
    {
        return new ApplicationException(message);
    }

    internal static IpcCommands GetLicenseService()
    {
        return IpcClient.GetController();
    }

    internal static bool ValidateRegistration(IpcCommands service, string name, string code, bool save)
    {
        return service.ValidateLicense(name, code, save);
    }

    /// <summary>
    /// The parameter order differs from StoreLicense's: name comes first there, then code, then
    /// originalCode.
    /// </summary>
    internal static void SaveRegistration(IpcCommands service, string code, string name, string originalCode)
    {
        service.StoreLicense(name, code, originalCode);
    }

    internal static void WriteLine(string text)
    {
        Console.WriteLine(text);
    }

    internal static long GetBuildStamp()
    {
        return BrateNix.Licensing.SerialsManager.GetMachineID();
    }

    /// <summary>
    /// This is the service's machine Guid, distinct from the long returned by GetBuildStamp.
    /// </summary>
    internal static Guid GetMachineId()
    {
        return IpcClient.MachineId;
    }

    internal static string BuildRegistrationCode(string name, string code, long buildStamp, Guid machineId)
    {
        return LicenseActivator.Activate(name, code, buildStamp, machineId);
    }

    internal static bool StartsWithText(string text, string prefix)
    {
        return text.StartsWith(prefix);
    }

    internal static string SkipPrefix(string text, int length)
    {
        return text.Substring(length);
    }

    internal static void ApplyActivation(IpcCommands service)
    {
        service.ClearActivationData();
    }

    internal static void PrintLongValue(long value)
    {
        Console.WriteLine(value);
    }

    internal static SyncSettings GetSyncSettings()
    {
        return IpcClient.SyncSettings;
    }

    /// <summary>
    /// A class, not a struct, so the two event handlers and the polling loop in
    /// UpdateToLatestVersion share one instance and see each other's writes to these fields.
    /// </summary>
    private sealed class DownloadState
    {
        public DateTime LastProgressTime;
        public bool DownloadCompleted;
        public bool DownloadFailed;
    }
}
