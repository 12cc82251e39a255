/*
 * Implements the console tool's commands for reading and changing the settings of a running
 * NetBalancer service through the static IpcClient. The Print methods read IpcClient.Settings,
 * IpcClient.SyncSettings or the adapter list and write labelled "[Section]" blocks to standard
 * output, each block ending with a blank line. Nearly every setter follows the same sequence: read
 * the whole SettingsInfo, change one or more fields, and assign the whole object back through
 * IpcClient.GetController().Settings. Fields the command does not touch are therefore sent back
 * with the values just read. The string-array commands parse their positional arguments with
 * bool.Parse, int.Parse and similar calls, so malformed or missing arguments throw before anything
 * is sent.
 */
using Events;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Utils;
using System;
using System.Linq;

/// <summary>
/// Static holder for the command handlers; it keeps no state of its own, and every value it shows
/// or changes comes from IpcClient on each call.
/// </summary>
static class ConsoleCommands
{
    /// <summary>
    /// Prints the full settings report: adapters, severity, system flags, bandwidth, priorities,
    /// performance, database, sync and the commands block, in that order.
    /// </summary>
    public static void PrintSettings()
    {
        SettingsInfo settings = IpcClient.Settings;
        // The sync object is kept because AlertWhenSyncIsOffline is read from it directly, while
        // every other sync line reads from its Info member.
        SyncSettings sync = IpcClient.SyncSettings;

        PrintNetworkAdapters();

        System.Console.WriteLine("[Severity]");
        System.Console.WriteLine("Level severity: {0}", settings.LevelSeverity);
        System.Console.WriteLine("Severity multiplier: {0}", settings.SeverityMultiplier);
        System.Console.WriteLine();

        System.Console.WriteLine("[System]");
        System.Console.WriteLine("Log error to system event log: {0}", settings.LogErrorsToSystemEventsLog);
        System.Console.WriteLine("Telemetry enabled: {0}", settings.TelemetryEnabled);
        System.Console.WriteLine("Virtual connections enabled: {0}", settings.VirtualConnectionsEnabled);
        ShowBalancingEnabledState(settings.BalancingEnabled);
        System.Console.WriteLine();

        PrintBandwidth(settings);
        PrintPrioritySettings(settings);
        PrintPerformance(settings);

        // PrintDatabase reads IpcClient.Settings again on its own instead of using the local
        // settings object.
        PrintDatabase();

        SyncSettingsInfo syncSettings = sync.Info;
        System.Console.WriteLine("[Sync]");
        System.Console.WriteLine("Enabled: {0}", syncSettings.Enabled);
        System.Console.WriteLine("Username: {0}", syncSettings.Username);
        // The password hash is never printed; only whether one is stored is reported as Yes or No.
        System.Console.WriteLine("Password present: {0}", string.IsNullOrEmpty(syncSettings.PasswordHash) ? "No" : "Yes");
        System.Console.WriteLine("Reporting interval: {0} s", syncSettings.EventsReportingFrequency);
        System.Console.WriteLine("Alert when sync is offline: {0}", sync.AlertWhenSyncIsOffline);
        System.Console.WriteLine("Maximum events stored: {0}", syncSettings.MaxEvents);
        System.Console.WriteLine("Change sync ID when machine name changes: {0}", syncSettings.ChangeIdWhenMachineNameChanges);
        System.Console.WriteLine("Report connections: {0}", syncSettings.ReportConnections);
        System.Console.WriteLine("Report loopback connections: {0}", syncSettings.ReportLoopbackConnections);
        System.Console.WriteLine("Report processes: {0}", syncSettings.ReportProcesses);
        System.Console.WriteLine("Report icons: {0}", syncSettings.ReportIcons);
        System.Console.WriteLine("Report priorities: {0}", syncSettings.ReportPriorities);
        System.Console.WriteLine("Report rules: {0}", syncSettings.ReportRules);
        System.Console.WriteLine("Report filtres: {0}", syncSettings.ReportFilters);
        System.Console.WriteLine("Report urls: {0}", syncSettings.ReportUrls);
        System.Console.WriteLine("Report CPU loads: {0}", syncSettings.ReportCpuLoads);
        System.Console.WriteLine("Report system info: {0}", syncSettings.ReportSystemInfo);
        System.Console.WriteLine("Report internal IP: {0}", syncSettings.ReportInternalIp);
        System.Console.WriteLine("Report external ip: {0}", syncSettings.ReportExternalIp);
        System.Console.WriteLine("Report connections traffic: {0}", syncSettings.ReportConnectionsTraffic);
        System.Console.WriteLine("Report processes traffic by pid: {0}", syncSettings.ReportProcessTrafByPid);
        System.Console.WriteLine("Report traffic rules: {0}", syncSettings.ReportRulesTraf);
        System.Console.WriteLine("Report traffic filters: {0}", syncSettings.ReportFiltersTraf);
        System.Console.WriteLine("Report protocols traffic: {0}", syncSettings.ReportProtocolsTraf);
        System.Console.WriteLine("Report system event log: {0}", syncSettings.ReportSysEventLog);
        System.Console.WriteLine();

        System.Console.WriteLine("[Commands]");
        System.Console.WriteLine("Accept console commands: {0}", syncSettings.AcceptConsoleCommands);
        System.Console.WriteLine("Accept admin commands: {0}", syncSettings.AcceptAdminCommands);
        System.Console.WriteLine("Accept shutdown/restarts commands: {0}", syncSettings.AcceptShutdownCommands);
        System.Console.WriteLine("Accept UI password changes command: {0}", syncSettings.AcceptPasswordChangesCommand);
        System.Console.WriteLine("Accept automatic updates command: {0}", syncSettings.AcceptAutomaticUpdatesCommand);
    }

    public static void PrintNetworkAdapters()
    {
        System.Console.WriteLine("[Network adapters]");
        // The adapter list is fetched on every call, so the output reflects the service's state at
        // that moment.
        NetworkAdapter[] adapters = IpcClient.GetAdapters();

        // An empty list prints the notice, the loop below then runs zero times, and only the
        // closing blank line follows.
        if (adapters.Length == 0)
        {
            System.Console.WriteLine("No network adapters detected.");
        }

        foreach (NetworkAdapter adapter in adapters)
        {
            // NameOrderNumber is shown because SetAdapterMonitoring accepts either this number or
            // the adapter's name to pick an adapter.
            System.Console.WriteLine("Monitor adapter {0}. \"{1}\": {2}", adapter.NameOrderNumber, adapter.Name, adapter.IsMonitored);
        }
        System.Console.WriteLine();
    }
    public static void PrintBandwidth(SettingsInfo settings)
    {
        System.Console.WriteLine("[Bandwidth]");
        System.Console.WriteLine("Recalculate bandwidth: {0}", settings.BandwidthRecalculate);
        // The interval is stored in milliseconds and converted here to minutes, so 300000 prints
        // as 5; SetBandwidthRecalculate applies the reverse conversion.
        System.Console.WriteLine("Recalculate bandwidth every: {0} minutes", settings.BandwidthRecalculateInterval / 60 / 1000);
        System.Console.WriteLine();
        System.Console.WriteLine("[System traffic]");
        System.Console.WriteLine("System traffic download is limited: {0}", settings.LimitDownloadTraffic);
        System.Console.WriteLine("System traffic download limit: {0}", settings.DownloadTrafficLimit);
        System.Console.WriteLine("System traffic upload is limited: {0}", settings.LimitUploadTraffic);
        System.Console.WriteLine("System traffic upload limit: {0}", settings.UploadTrafficLimit);
        System.Console.WriteLine();
    }
    public static void PrintPerformance(SettingsInfo settings)
    {
        System.Console.WriteLine("[Performance]");
        System.Console.WriteLine("Prefered latency: {0} ms", settings.PreferredLatency);
        // The flag is shown as a word: true prints "fast" and false prints "accurate", the same
        // words SetTrafficDetection accepts.
        System.Console.WriteLine("Traffic detection: {0}", settings.FastTrafficDetection ? "fast" : "accurate");
        System.Console.WriteLine("DPI enabled: {0}", settings.DpiEnabled ? "True" : "False");
        System.Console.WriteLine();
    }

    public static void PrintPrioritySettings(SettingsInfo settings)
    {
        #region [DefaultPriority]
        {
            // Only the default priority is printed here; per-application priorities set by
            // SetAppPriority are not listed.
            PriorityInfo defaultPriority = settings.DefaultPriority;

            System.Console.WriteLine("[Priorities]");
            System.Console.WriteLine("High priority for ACK packets: {0}", settings.HighPriorityForAck);
            System.Console.WriteLine();

            System.Console.WriteLine("[Default priority]");
            System.Console.WriteLine("Download priority: {0}", defaultPriority.DownloadPriority);
            System.Console.WriteLine("Download delay: {0}", defaultPriority.DownloadDelay);
            System.Console.WriteLine("Download drop rate: {0}", defaultPriority.DownloadDropRate);
            System.Console.WriteLine("Download limit: {0}", defaultPriority.DownloadLimit);
            System.Console.WriteLine("Upload priority: {0}", defaultPriority.UploadPriority);
            System.Console.WriteLine("Upload delay: {0}", defaultPriority.UploadDelay);
            System.Console.WriteLine("Upload drop rate: {0}", defaultPriority.UploadDropRate);
            System.Console.WriteLine("Upload limit: {0}", defaultPriority.UploadLimit);
            System.Console.WriteLine("Limit per connection: {0}", defaultPriority.PerConnectionLimits);
            System.Console.WriteLine();
        }
        #endregion
    }

    /// <summary>
    /// Shows the priority-file and rules-file settings; PrintSettings does not call it, so it runs
    /// only where invoked directly.
    /// </summary>
    public static void PrintExternalFiles(SettingsInfo settings)
    {
        System.Console.WriteLine("[External priority file]");
        System.Console.WriteLine("Load priorities from file: {0}", settings.UsePriorityFile);
        System.Console.WriteLine("Load interval, minutes: {0}", settings.PriorityFileInterval);
        System.Console.WriteLine("File full name: {0}", settings.PriorityFile);
        System.Console.WriteLine();
        System.Console.WriteLine("[External rules file]");
        System.Console.WriteLine("Load rules from file: {0}", settings.UseRulesFile);
        System.Console.WriteLine("Load interval, minutes: {0}", settings.RulesFileInterval);
        System.Console.WriteLine("File full name: {0}", settings.RulesFile);
        System.Console.WriteLine();
    }

    public static void PrintDatabase()
    {
        SettingsInfo settings = IpcClient.Settings;
        System.Console.WriteLine("[Database]");
        System.Console.WriteLine("Enabled: {0}", settings.DbEnabled);
        System.Console.WriteLine("Disk flushes interval: {0} seconds", settings.DbFlushInterval);
        // Aggregation ages are stored in seconds and divided by 86400 to give days, so 604800
        // prints as 7; SetAggregation stores days multiplied back to seconds.
        System.Console.WriteLine("Aggregation 1 interval: {0:0} days", settings.DbAggregationAge1 / 86400);
        System.Console.WriteLine("Aggregation 1 resolution: {0:0} seconds", settings.DbAggregationResolution1);
        System.Console.WriteLine("Aggregation 2 interval: {0:0} days", settings.DbAggregationAge2 / 86400);
        System.Console.WriteLine("Aggregation 2 resolution: {0:0} seconds", settings.DbAggregationResolution2);
        System.Console.WriteLine("Data pruning age: {0:0} days", settings.DbPruneAge / 86400);
        // Unlike the aggregation values, the traffic resolution is stored and printed in seconds
        // without conversion.
        System.Console.WriteLine("Traffic initial resolution: {0} seconds", settings.TrafficResolution);
        System.Console.WriteLine();
    }

    /// <summary>
    /// Read-modify-write of one flag: the full settings object goes back to the service, and the
    /// confirmation line reflects the requested value, not a value read back.
    /// </summary>
    public static void SetDpiEnabled(bool enabled)
    {
        // Get settings.
        SettingsInfo settings = IpcClient.Settings;
        // Change the value.
        settings.DpiEnabled = enabled;
        // Send the data.
        IpcClient.GetController().Settings = settings;
        if (enabled)
        {
            System.Console.WriteLine("DPI enabled.");
        }
        else
        {
            System.Console.WriteLine("DPI disabled.");
        }
    }

    public static void SetTelemetryEnabled(bool enabled)
    {
        // Get settings.
        SettingsInfo settings = IpcClient.Settings;
        // Change the value.
        settings.TelemetryEnabled = enabled;
        // Send the data.
        IpcClient.GetController().Settings = settings;
        if (enabled)
        {
            System.Console.WriteLine("Telemetry enabled.");
        }
        else
        {
            System.Console.WriteLine("Telemetry disabled.");
        }
    }

    public static void SetDatabaseEnabled(bool enabled)
    {
        // Get settings.
        SettingsInfo settings = IpcClient.Settings;
        // Change the value.
        settings.DbEnabled = enabled;
        // Send the data.
        IpcClient.GetController().Settings = settings;
        if (enabled)
        {
            System.Console.WriteLine("Database enabled.");
        }
        else
        {
            System.Console.WriteLine("Database disabled.");
        }
    }

    public static void SetVirtualConnectionsEnabled(bool enabled)
    {
        // Get settings.
        SettingsInfo settings = IpcClient.Settings;
        // Change the value.
        settings.VirtualConnectionsEnabled = enabled;
        // Send the data.
        IpcClient.GetController().Settings = settings;
        if (enabled)
        {
            System.Console.WriteLine("Virtual connections enabled.");
        }
        else
        {
            System.Console.WriteLine("Virtual connections disabled.");
        }
    }

    /// <summary>
    /// No range check is made, so any int, including zero or a negative number, is sent as the
    /// flush interval in seconds.
    /// </summary>
    public static void SetDiskFlushInterval(int value)
    {
        SettingsInfo settings = IpcClient.Settings;
        settings.DbFlushInterval = value;
        IpcClient.GetController().Settings = settings;
        System.Console.WriteLine("Disk flushes interval set to {0} seconds", settings.DbFlushInterval);
    }

    /// <summary>
    /// Arguments are days for the two ages and seconds for the two resolutions; both pairs must
    /// strictly increase from level 1 to level 2.
    /// </summary>
    public static void SetAggregation(int age1, int resolution1, int age2, int resolution2)
    {
        // parameters check
        if (age2 <= age1)
            throw new ApplicationException("Interval 1 should be smaller then interval 2");
        if (resolution2 <= resolution1)
            throw new ApplicationException("Resolution 1 should be smaller then resolution 2");
        SettingsInfo settings = IpcClient.Settings;
        // Days become seconds: 7 gives 7 * 86400 = 604800. The product is an int, so day counts
        // above 24855 exceed its range.
        settings.DbAggregationAge1 = age1 * 24 * 60 * 60;
        settings.DbAggregationResolution1 = resolution1;
        settings.DbAggregationAge2 = age2 * 24 * 60 * 60;
        settings.DbAggregationResolution2 = resolution2;
        IpcClient.GetController().Settings = settings;
        // The echo divides the stored seconds by 86400 again, so it shows the day count that was
        // actually stored.
        System.Console.WriteLine("Aggregation 1 interval set to {0:0} days", settings.DbAggregationAge1 / 86400);
        System.Console.WriteLine("Aggregation 1 resolution set to {0:0} seconds", settings.DbAggregationResolution1);
        System.Console.WriteLine("Aggregation 2 interval set to {0:0} days", settings.DbAggregationAge2 / 86400);
        System.Console.WriteLine("Aggregation 2 resolution set to {0:0} seconds", settings.DbAggregationResolution2);
    }

    public static void SetDataPruningAge(int age)
    {
        SettingsInfo settings = IpcClient.Settings;
        // Same days-to-seconds conversion as SetAggregation: 90 days is stored as 7776000 seconds.
        settings.DbPruneAge = age * 24 * 60 * 60;
        IpcClient.GetController().Settings = settings;
        System.Console.WriteLine("Data pruning age set to {0:0} days", settings.DbPruneAge / 86400);
    }

    public static void SetTrafficInitialResolution(uint value)
    {
        SettingsInfo settings = IpcClient.Settings;
        // For an unsigned value, "less than 1" can only mean 0, so zero is raised to the minimum
        // of one second and every other value passes through.
        settings.TrafficResolution = (value < 1) ? 1 : value;
        IpcClient.GetController().Settings = settings;
        System.Console.WriteLine("Traffic initial resolution set to {0} seconds", settings.TrafficResolution);
    }
    #region Prioritization

    /// <summary>
    /// Expects two arguments: an adapter's order number or exact name, then "true" or "false" for
    /// its monitoring state.
    /// </summary>
    public static void SetAdapterMonitoring(string[] args)
    {
        string param1 = args[0];
        // bool.Parse accepts only true or false, ignoring case and surrounding whitespace;
        // anything else throws before the adapter list is fetched.
        bool param2 = bool.Parse(args[1]);
        // The order number is compared as text and the name is case-sensitive; if several adapters
        // match, the first one in the list is used.
        NetworkAdapter adapter = IpcClient.GetAdapters().FirstOrDefault(a => a.NameOrderNumber.ToString() == param1 || a.Name == param1);
        if (adapter == null)
        {
            // An unknown adapter only prints this notice; nothing is sent to the service.
            System.Console.WriteLine("Cannot find adapter with order number or name '{0}'.", param1);
            return;
        }
        // The adapter is addressed by its Id, not by the number or name the user typed.
        IpcClient.GetController().SetAdapterState(adapter.Id, param2);
        return;
    }

    public static void SetSeverity(string[] args)
    {
        // The first argument is required and sets the level; a non-numeric value throws from
        // int.Parse.
        int param1 = int.Parse(args[0]);
        SettingsInfo settings = IpcClient.Settings;
        settings.LevelSeverity = param1;

        // The multiplier is optional; when it is omitted the value read from the service is sent
        // back unchanged.
        if (args.Length > 1)
        {
            int param2 = int.Parse(args[1]);
            settings.SeverityMultiplier = param2;
        }
        IpcClient.GetController().Settings = settings;
        return;
    }

    public static void RestartService(string[] args)
    {
        IpcClient.GetController().Restart();
        return;
    }

    public static void ClearNetworkAdapter(string[] args)
    {
        IpcClient.GetController().ResetAdapter(null);
        return;
    }

    public static void SetLogErrorsToEventLog(string[] args)
    {
        bool param1 = bool.Parse(args[0]);
        SettingsInfo settings = IpcClient.Settings;
        settings.LogErrorsToSystemEventsLog = param1;
        IpcClient.GetController().Settings = settings;
        return;
    }

    /// <summary>
    /// The confirmation uses the parsed argument, so it prints the requested state even though the
    /// service is not queried again.
    /// </summary>
    public static void SetBalancingEnabledCommand(string[] args)
    {
        bool param1 = bool.Parse(args[0]);
        SettingsInfo settings = IpcClient.Settings;
        settings.BalancingEnabled = param1;
        IpcClient.GetController().Settings = settings;
        ShowBalancingEnabledState(param1);
        return;
    }

    /// <summary>
    /// Arguments in order: use-file flag, load interval in minutes, and file path; all three are
    /// required, and the path is stored as typed.
    /// </summary>
    public static void SetPriorityFile(string[] args)
    {
        bool param1 = bool.Parse(args[0]);
        int param2 = int.Parse(args[1]);
        string param3 = args[2];
        SettingsInfo settings = IpcClient.Settings;
        settings.PriorityFileInterval = param2;
        settings.PriorityFile = param3;
        settings.UsePriorityFile = param1;
        IpcClient.GetController().Settings = settings;
        return;
    }

    /// <summary>
    /// Same three-argument layout as SetPriorityFile, applied to the rules-file fields.
    /// </summary>
    public static void SetRulesFile(string[] args)
    {
        bool param1 = bool.Parse(args[0]);
        int param2 = int.Parse(args[1]);
        string param3 = args[2];
        SettingsInfo settings = IpcClient.Settings;
        settings.RulesFileInterval = param2;
        settings.RulesFile = param3;
        settings.UseRulesFile = param1;
        IpcClient.GetController().Settings = settings;
        return;
    }

    public static void ReloadPriorityFile(string[] args)
    {
        // With no argument, the path falls back to the priority-file path currently stored in the
        // settings.
        string param1 = (args.Length > 0) ? args[0] : IpcClient.Settings.PriorityFile;
        IpcClient.GetController().AddProcessRule(null, param1);
        return;
    }

    public static void ReloadRulesFile(string[] args)
    {
        // With no argument, the path falls back to the stored rules-file path.
        string param1 = (args.Length > 0) ? args[0] : IpcClient.Settings.RulesFile;
        IpcClient.GetController().RemoveProcessRule(param1);
        return;
    }

    /// <summary>
    /// Same three-argument layout as SetPriorityFile, applied to the filters-file fields.
    /// </summary>
    public static void SetFiltersFile(string[] args)
    {
        bool param1 = bool.Parse(args[0]);
        int param2 = int.Parse(args[1]);
        string param3 = args[2];
        SettingsInfo settings = IpcClient.Settings;
        settings.FiltersFileInterval = param2;
        settings.FiltersFile = param3;
        settings.UseFiltersFile = param1;
        IpcClient.GetController().Settings = settings;
        return;
    }

    public static void ReloadFiltersFile(string[] args)
    {
        // With no argument, the path falls back to the stored filters-file path.
        string param1 = (args.Length > 0) ? args[0] : IpcClient.Settings.FiltersFile;
        IpcClient.GetController().ToggleProcess(param1);
        return;
    }

    public static void SetDefaultPriority(string[] args)
    {
        // ParsePriority reads the current default priority for its fallback limits, and settings
        // are then read a second time here before the new default is written back.
        Priority priority = ParsePriority(args);
        SettingsInfo settings = IpcClient.Settings;
        settings.DefaultPriority = priority.ToPriorityInfo();
        IpcClient.GetController().Settings = settings;
        return;
    }

    /// <summary>
    /// The first argument is the process name; everything after it uses the priority syntax of
    /// SetDefaultPriority.
    /// </summary>
    public static void SetAppPriority(string[] args)
    {
        AppPriority app = new AppPriority();
        app.ProcessName = args[0];
        app.Priority = ParsePriority(args.Skip(1).ToArray());
        IpcClient.GetController().SetPriority(app, null);
    }

    /// <summary>
    /// Syntax: download word, upload word, then up to four numbers (download value, upload value,
    /// download count, upload count), plus an optional true/false anywhere among them for
    /// per-connection limits.
    /// </summary>
    private static Priority ParsePriority(string[] args)
    {
        // Unknown words do not throw; GetPriorityByString turns them into Normal. Fewer than two
        // arguments throws an index exception.
        PacketPriority downPriority = (PacketPriority)GetPriorityByString(args[0]);
        PacketPriority upPriority = (PacketPriority)GetPriorityByString(args[1]);
        args = args.Skip(2).ToArray();
        bool perConnection = false;
        bool unparsedValue = false;
        // Any stops at the first token that parses as a bool, so perConnection keeps that token's
        // value; with no such token the failed TryParse calls leave it false.
        args.Any(p => bool.TryParse(p, out perConnection));
        // Every bool token is removed so the numbers keep their positions; for example "5000 true
        // 3000" becomes "5000 3000".
        args = args.Where(p => !bool.TryParse(p, out unparsedValue)).ToArray();

        PriorityInfo settingsCurrent = IpcClient.Settings.DefaultPriority;
        // Limits that are not given default to the current default priority's limits, while
        // omitted counts default to zero.
        ulong downloadLimit = settingsCurrent.DownloadLimit;
        ulong uploadLimit = settingsCurrent.UploadLimit;
        uint downloadDelay = 0;
        uint uploadDelay = 0;
        // Worked case: "limited normal 1000 true" leaves ["1000"], so downloadLimit is 1000 and
        // uploadLimit keeps the current default value.
        if (args.Length != 0)
        {
            downloadLimit = ulong.Parse(args[0]);
        }

        if (args.Length > 1)
        {
            uploadLimit = ulong.Parse(args[1]);
        }

        if (args.Length > 2)
        {
            downloadDelay = uint.Parse(args[2]);
        }

        if (args.Length > 3)
        {
            uploadDelay = uint.Parse(args[3]);
        }

        Priority priority = new Priority();
        priority.DownloadPriority = downPriority;
        priority.UploadPriority = upPriority;
        // Whatever numbers were parsed, only the fields that fit each direction's priority are
        // set; for High, Normal, Low, Blocked or Custom the numbers are ignored.
        SetLimitsDependedOnPriority(priority, downPriority, upPriority, downloadLimit, uploadLimit, downloadDelay, uploadDelay);
        priority.PerConnectionLimits = perConnection;
        return priority;
    }

    /// <summary>
    /// The meaning of each number depends on the priority: for Delayed, the "limit" becomes the
    /// delay and the "delay" becomes PacketCount; for Dropped, it becomes the drop rate; for
    /// Limited, it is the byte limit.
    /// </summary>
    private static void SetLimitsDependedOnPriority(Priority priority, PacketPriority downPriority, PacketPriority upPriority, ulong downloadLimit, ulong uploadLimit, uint downloadDelay, uint uploadDelay)
    {
        switch (downPriority)
        {
            case PacketPriority.Delayed:
                // The ulong is cast to uint, so only its low 32 bits are kept as the delay.
                priority.DownloadDelay = (uint)downloadLimit;
                priority.PacketCount = downloadDelay;
                break;
            case PacketPriority.Dropped:
                priority.DownloadDropRate = (decimal)downloadLimit;
                break;
            case PacketPriority.Limited:
                priority.DownloadLimit = downloadLimit;
                break;
        }
        switch (upPriority)
        {
            // PacketCount is one field shared by both directions, so when both are Delayed the
            // upload count is written last and is the one kept.
            case PacketPriority.Delayed:
                priority.UploadDelay = (uint)uploadLimit;
                priority.PacketCount = uploadDelay;
                break;
            case PacketPriority.Dropped:
                priority.UploadDropRate = (decimal)uploadLimit;
                break;
            case PacketPriority.Limited:
                priority.UploadLimit = uploadLimit;
                break;
        }
    }

    /// <summary>
    /// Both strings are passed through unchanged; exactly two arguments are expected, and any extra
    /// ones are ignored.
    /// </summary>
    public static void SetStoredValue(string[] args)
    {
        string key = args[0];
        string value = args[1];
        IpcClient.GetController().SetSetting(key, value);
    }

    public static void SetPreferredLatency(string[] args)
    {
        // Giving no argument resets the latency to 0; ushort.Parse limits the value to 0 through
        // 65535 and throws outside that range.
        ushort ms = 0;
        if (args.Length != 0)
        {
            ms = ushort.Parse(args[0]);
        }
        SettingsInfo settings = IpcClient.Settings;
        settings.PreferredLatency = ms;
        IpcClient.GetController().Settings = settings;
        System.Console.WriteLine("Set prefered latency to {0} ms", ms);
    }

    public static void SetTrafficDetection(string[] args)
    {
        // Only "fast", in any letter case, selects fast detection; no argument or any other word
        // selects accurate.
        bool isFast = args.Length != 0 && args[0].ToLowerInvariant() == "fast";
        SettingsInfo settings = IpcClient.Settings;
        settings.FastTrafficDetection = isFast;
        IpcClient.GetController().Settings = settings;
        System.Console.WriteLine($"Traffic detection set to \"{(isFast ? "fast" : "accurate")}\"");
    }

    public static void SetTrafficLimits(string[] args)
    {
        SettingsInfo settings = IpcClient.Settings;
        // priorities
        bool limitDwn = bool.Parse(args[0]);
        settings.LimitDownloadTraffic = limitDwn;
        bool limitUp = bool.Parse(args[1]);
        settings.LimitUploadTraffic = limitUp;
        // limits
        if (args.Length > 2)
        {
            ulong downLimit = ulong.Parse(args[2]);
            settings.DownloadTrafficLimit = downLimit;
            // The upload limit is read only when a download limit is also given, because the
            // arguments are positional.
            if (args.Length > 3)
            {
                ulong upLimit = ulong.Parse(args[3]);
                settings.UploadTrafficLimit = upLimit;
            }
        }
        IpcClient.GetController().Settings = settings;
    }

    public static void SetBandwidthRecalculate(string[] args)
    {
        SettingsInfo settings = IpcClient.Settings;
        bool isRecalc = bool.Parse(args[0]);
        settings.BandwidthRecalculate = isRecalc;
        int value = int.Parse(args[1]);
        // Minutes are converted to milliseconds: 5 becomes 300000, which PrintBandwidth divides
        // back to minutes.
        settings.BandwidthRecalculateInterval = value * 60 * 1000;
        IpcClient.GetController().Settings = settings;
    }
    /// <summary>
    /// Shared by PrintSettings and SetBalancingEnabledCommand so both print the same line.
    /// </summary>
    private static void ShowBalancingEnabledState(bool enabled)
    {
        System.Console.WriteLine("Balancing enabled: {0}", enabled);
    }

    public static void SetHighPriorityForAck(string[] args)
    {
        bool enabled = bool.Parse(args[0]);
        SettingsInfo settings = IpcClient.Settings;
        settings.HighPriorityForAck = enabled;
        IpcClient.GetController().Settings = settings;
    }

    /// <summary>
    /// Matching ignores case, and any word not listed below falls back to Normal instead of
    /// throwing; the int result is cast back to PacketPriority by ParsePriority.
    /// </summary>
    private static int GetPriorityByString(string stringPriority)
    {
        // ToLower uses the current culture, so under some cultures a word with capital letters may
        // not lower-case to the listed spelling and then falls to Normal.
        string stringPriorityLower = stringPriority.ToLower();
        switch (stringPriorityLower)
        {
            case "dropped":
                return (int)PacketPriority.Dropped;
            case "delayed":
                return (int)PacketPriority.Delayed;
            case "limited":
                return (int)PacketPriority.Limited;
            case "ignored":
                // The word "ignored" maps to Custom, not to a value of the same name.
                return (int)PacketPriority.Custom;
            case "blocked":
                return (int)PacketPriority.Blocked;
            case "high":
                return (int)PacketPriority.High;
            case "normal":
                return (int)PacketPriority.Normal;
            case "low":
                return (int)PacketPriority.Low;
        }
        return (int)PacketPriority.Normal;
    }
    #endregion
}
