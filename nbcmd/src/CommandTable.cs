using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// nbcmd: the console tool. The first argument names a command; the rest go to it.
/// </summary>
internal static class CommandTable
{
    /// <summary>
    /// Reads only a[0]. A missing argument raises IndexOutOfRangeException and text other than
    /// true/false raises FormatException. Main reports both.
    /// </summary>
    private static bool Flag(string[] a) { return bool.Parse(a[0]); }
    /// <summary>
    /// Text outside the int range raises OverflowException, which Main reports through its general
    /// Error branch.
    /// </summary>
    private static int Number(string[] a, int i) { return int.Parse(a[i]); }

    /// <summary>
    /// Keys are matched case-sensitively. A duplicate key would make the initializer throw the
    /// first time the class is used.
    /// </summary>
    internal static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>
    {
        { "status", a => AgentMaintenance.ShowVersionStatus() },
        { "register", AgentMaintenance.RegisterProduct },
        { "activate", a => AgentMaintenance.RefreshActivation() },
        { "build", a => AgentMaintenance.PrintBuildStamp() },
        { "au", AgentMaintenance.UpdateToLatestVersion },
        { "start", a => AgentMaintenance.StartService() },
        { "stop", a => AgentMaintenance.StopService() },
        { "restart", a => AgentMaintenance.RestartService() },
        { "service", a => AgentMaintenance.PrintServiceStatus() },
        { "report", AgentMaintenance.SendReport },
        { "settings", a => ConsoleCommands.PrintSettings() },
        { "adapters", a => ConsoleCommands.PrintNetworkAdapters() },
        { "bandwidth", a => ConsoleCommands.PrintBandwidth(IpcClient.Settings) },
        { "performance", a => ConsoleCommands.PrintPerformance(IpcClient.Settings) },
        { "priorities", a => ConsoleCommands.PrintPrioritySettings(IpcClient.Settings) },
        { "files", a => ConsoleCommands.PrintExternalFiles(IpcClient.Settings) },
        { "database", a => ConsoleCommands.PrintDatabase() },
        { "dpi", a => ConsoleCommands.SetDpiEnabled(Flag(a)) },
        { "telemetry", a => ConsoleCommands.SetTelemetryEnabled(Flag(a)) },
        { "db", a => ConsoleCommands.SetDatabaseEnabled(Flag(a)) },
        { "virtual", a => ConsoleCommands.SetVirtualConnectionsEnabled(Flag(a)) },
        { "flush", a => ConsoleCommands.SetDiskFlushInterval(Number(a, 0)) },
        { "aggregation", a => ConsoleCommands.SetAggregation(Number(a, 0), Number(a, 1), Number(a, 2), Number(a, 3)) },
        { "pruning", a => ConsoleCommands.SetDataPruningAge(Number(a, 0)) },
        { "resolution", a => ConsoleCommands.SetTrafficInitialResolution(uint.Parse(a[0])) },
        { "monitor", ConsoleCommands.SetAdapterMonitoring },
        { "severity", ConsoleCommands.SetSeverity },
        { "rebalance", ConsoleCommands.RestartService },
        { "clear", ConsoleCommands.ClearNetworkAdapter },
        { "eventlog", ConsoleCommands.SetLogErrorsToEventLog },
        { "balancing", ConsoleCommands.SetBalancingEnabledCommand },
        { "priority-file", ConsoleCommands.SetPriorityFile },
        { "rules-file", ConsoleCommands.SetRulesFile },
        { "filters-file", ConsoleCommands.SetFiltersFile },
        { "reload-priorities", ConsoleCommands.ReloadPriorityFile },
        { "reload-rules", ConsoleCommands.ReloadRulesFile },
        { "reload-filters", ConsoleCommands.ReloadFiltersFile },
        { "default", ConsoleCommands.SetDefaultPriority },
        { "app", ConsoleCommands.SetAppPriority },
        { "store", ConsoleCommands.SetStoredValue },
        { "latency", ConsoleCommands.SetPreferredLatency },
        { "detection", ConsoleCommands.SetTrafficDetection },
        { "limits", ConsoleCommands.SetTrafficLimits },
        { "recalculate", ConsoleCommands.SetBandwidthRecalculate },
        { "ack", ConsoleCommands.SetHighPriorityForAck }
    };

    internal static int Main(string[] args)
    {
        Action<string[]> command;
        // An empty or unknown command lists the keys and returns 1 before any connection is
        // attempted.
        if (args.Length == 0 || !Commands.TryGetValue(args[0], out command))
        {
            Console.WriteLine("Commands: " + string.Join(", ", Commands.Keys));
            return 1;
        }
        try
        {
            // Connect runs before the command, so argument errors are reported only after a
            // connection succeeds.
            IpcClient.Connect();
            // args[0] is the command name, so each command receives only the arguments after it.
            command(args.Skip(1).ToArray());
            return 0;
        }
        catch (ApplicationException ex)
        {
            Console.WriteLine(ex.Message);
        }
        catch (IndexOutOfRangeException)
        {
            // Commands index their argument arrays directly, so too few arguments end up here.
            Console.WriteLine("A parameter is missing.");
        }
        catch (FormatException ex)
        {
            Console.WriteLine(ex.Message);
        }
        catch (Exception ex)
        {
            // the service is unreachable, or refused the change
            Console.WriteLine("Error: " + ex.Message);
        }
        // Every failure path returns 2. An unknown command returns 1 and success returns 0.
        return 2;
    }
}
