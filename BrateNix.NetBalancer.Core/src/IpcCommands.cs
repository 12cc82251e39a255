/*
 * Exposes the service's internal managers to an authorized client as one remotable object. Because
 * it derives from MarshalByRefObject, a client holding the instance returned by
 * IpcLink.GetController has a proxy, and every member runs inside the service process. Most
 * members forward to static managers such as AdaptersManager, CoreSettings, PriorityScheduler,
 * ConnectionManager and LicenseValidator. The instance keeps no state of its own and is cached by
 * the singleton IpcLink, so all clients share it. A few methods add their own logic: killing
 * process trees, reading file details, scanning the Windows event log, and running saves or the
 * service stop on the thread pool.
 */
using System;
using BrateNix.NetBalancer.Core.ProcessManaging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Events;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.Adapters;
using BrateNix.NetBalancer.Core.Connections;
using BrateNix.NetBalancer.Core.Filters;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Processes;
using BrateNix.NetBalancer.Core.Rules;
using BrateNix.NetBalancer.Core.Utils;
using BrateNix.NetBalancer.DeskBand.Ipc;
using ProcessInfo = BrateNix.NetBalancer.Core.Processes.ProcessInfo;

/// <summary>
/// Wrapper class that makes public access to private internal structures of NetworkBalancer
/// </summary>
public class IpcCommands : MarshalByRefObject
{
    #region Public properties

    /// <summary>
    /// Write-only, like Priorities and SyncSettings: clients read these through IpcLink without a
    /// password, while writes require the controller obtained with a verified hash.
    /// </summary>
    public SettingsInfo Settings
    {
        set => CoreSettings.Settings = value;
    }


    public AppPriority[] Priorities
    {
        set => AdaptersManager.AppPriorities = value;
    }


    public SyncSettings SyncSettings
    {
        set => CoreSettings.SyncSettings = value;
    }


    public TrafficRule[] TrafficRules
    {
        get => AdaptersManager.TrafficRules;
        set => AdaptersManager.TrafficRules = value;
    }


    public bool RulesFirst
    {
        get => CoreSettings.Settings.RulesFirst;
        set => CoreSettings.Settings.RulesFirst = value;
    }


    public TrafficFilter[] TrafficFilters
    {
        get => AdaptersManager.GetTrafficFilters();
        set => AdaptersManager.SetTrafficFilters(value);
    }


    public int PasswordLength
    {
        get => CoreSettings.PasswordLength;
        set => CoreSettings.PasswordLength = value;
    }


    public bool BalancingEnabled
    {
        get => CoreSettings.Settings.BalancingEnabled;
        set => CoreSettings.Settings.BalancingEnabled = value;
    }

    #endregion

    #region Public methods

    public List<NetworkConnection> GetConnections()
    {
        return ConnectionManager.GetConnections();
    }

    public void BlockConnections(params Guid[] guids)
    {
        ConnectionManager.BlockConnections(guids);
    }

    public void UnblockConnections(params Guid[] guids)
    {
        ConnectionManager.UnblockConnections(guids);
    }

    public void KillProcess(Int64 pid)
    {
        // The pid is narrowed to int for Process.GetProcessById. A missing process or a failed
        // Kill throws to the client, and the refresh then does not run.
        System.Diagnostics.Process.GetProcessById((int)pid).Kill();

        ProcessDefaults.Refresh(true);
    }


    public void KillProcessTree(ProcessInfo root, ProcessInfo[] allProcesses, bool refreshConnections = true)
    {
        // Children are matched by parrentId and killed depth-first before their parent. Recursive
        // calls pass false, so the process list is refreshed once at the top. For example, root 10
        // with children 11 and 12, where 12 has child 13, is killed in the order 11, 13, 12, 10.
        foreach ( var p in allProcesses.Where(p => p.parrentId == root.pid) )
            KillProcessTree(p, allProcesses, false);

        try
        {
            System.Diagnostics.Process.GetProcessById((int)root.pid).Kill();
        }
        catch ( Exception ex )
        {
            // A failed kill is reported and swallowed, so the rest of the tree is still processed.
            ErrorReporter2.Report(ex);
        }


        if (refreshConnections)
            ProcessDefaults.Refresh(true);
    }


    public IEnumerable<ProcessInfo> GetProcesses() => ProcessDefaults.GetRunningProcesses();


    public TrafficData<long>[] GetAdapterTraffic(NetworkAdapter adapter) => AdaptersManager.GetTrafficData(adapter);


    public PacketData<long>[] GetAdapterPackets(NetworkAdapter adapter) => AdaptersManager.GetPacketData(adapter);


    public TrafficData<Guid>[] GetAdapterConnectionTraffic(NetworkAdapter adapter) => AdaptersManager.GetConnectionTraffic(adapter);


    public TrafficData<Guid>[] GetAllConnectionTraffic()
        => AdaptersManager.GetAllConnectionTraffic();


    public TrafficData<Guid> GetConnectionTraffic(Guid key) => AdaptersManager.FindConnectionTraffic(key);


    public PacketData<Guid> GetConnectionPackets(Guid key) => AdaptersManager.FindConnectionPackets(key);


    public TrafficData<Guid>[] GetAdapterConnectionTotals(NetworkAdapter adapter) => AdaptersManager.GetConnectionTrafficTotals(adapter);


    public TrafficData<Guid>[] GetAllConnectionTotals() => AdaptersManager.GetAllConnectionTotals();



    public Condition[] GetConditions()
    {
        var res =  AdaptersManager.GetConditions();
        // Null from the manager becomes an empty array, so clients never receive null.
        return res == null ? new Condition[] {} : res.ToArray();
    }

    public TrafficData<long>[] GetAdapterTrafficTotals(NetworkAdapter adapter) => AdaptersManager.GetTrafficTotals(adapter);


    public void ResetAdapter(NetworkAdapter adapter)
    {
        // Traffic counters are cleared before the adapter state is reset.
        AdaptersManager.ResetTraffic(adapter);
        AdaptersManager.ResetAdapterState(adapter);       
    }


    public AppPriority[] GetAdapterPriorities(NetworkAdapter adapter)
    {
        return AdapterPriorityHelper.GetAppPriorities(adapter);
    }


    public void ClearAdapterPriorities(NetworkAdapter adapter)
    {
        AdapterPriorityHelper.ClearPriority(adapter);
        // Priority changes here and in ResetPriorities are followed by PriorityScheduler.Save.
        // SetPriority instead calls Update with the changed priority's key.
        PriorityScheduler.Save();
    }


    public void ResetPriorities()
    {
        AdaptersManager.ResetToDefaults ();
        PriorityScheduler.Save();
    }


    public void SetPriority(AppPriority priority, NetworkAdapter adapter)
    {
        AdapterPriorityHelper.SetPriority(priority, adapter);
        PriorityScheduler.Update(priority.Key);
    }


    public void GetFileInfo(string path, Int64 pid, out string company, out string version, out DateTime created,
                            out ProcessInfo parrentProcess)
    {
        // Defaults are assigned first so every out value is set even on early return or failure;
        // company and version use the localized "not available" text.
        company = Localizer.Localize("not available", 731, new object[0]);
        version = Localizer.Localize("not available", 731, new object[0]);
        created = DateTime.MinValue;
  
        parrentProcess = null;

        try
        {
            // A null path, the literal "Service Traffic" or a file that does not exist keeps all
            // defaults, and parrentProcess stays null.
            if (path == null || path == "Service Traffic" || !System.IO.File.Exists(path))
                return;

            var vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);

            company = vi.CompanyName;
            version = vi.FileVersion;

            var fi = new System.IO.FileInfo(path);
            created = fi.CreationTime;

            parrentProcess = ProcessDefaults.GetProcess(pid);
        }
        catch (Exception ex)
        {
            // Errors are reported, not rethrown; values assigned before the failure are kept and
            // the rest stay at their defaults.
            ErrorReporter2.Report(ex);
        }
    }


    public void SaveSettingsAsync()
    {
        // Returns to the client at once. The pool thread saves adapter settings before core
        // settings, and a failure is only reported, never returned.
        ThreadPool.QueueUserWorkItem(delegate
        {
            try
            {
                AdaptersManager.SaveSettings();
                CoreSettings.SaveSettings();
            }
            catch (Exception ex)
            {
                ErrorReporter2.Report(ex);
            }
        });
    }


    public void AddAppRule(int? rule, string path)
    {
        AdaptersManager.AddAppRule(rule, path);
    }

    public void AddIgnoredProcess(string path)
    {
        AdaptersManager.SetRuleSet(path);
    }

    public void RemoveIgnoredProcess(string path)
    {
        AdaptersManager.LoadFilters(path);
    }

    public void StopService()
    {
        // Queued so the IPC call returns without waiting on the service controller; the client
        // receives no result or error from Stop.
        ThreadPool.QueueUserWorkItem(delegate
        {
            new System.ServiceProcess.ServiceController("NetBalancerService").Stop();
        });
       
    }


    public void AddProcessRule(int? ruleIndex, string fileName)
    {
        AdaptersManager.ApplyPriorityPreset(ruleIndex, fileName);
    }

    public void RemoveProcessRule(string path)
    {
        AdaptersManager.AddRule(path);
    }

    public void ToggleProcess(string path)
    {
        AdaptersManager.SetFiltersFile(path);
    }


    public IEnumerable<NameDerscriptionPair> GetProcessNames(long pid)
    {
        return ProcessNameProvider.GetNames(pid);
    }

    public bool ValidateLicense(string userName, string serial, bool save)
    {
        return LicenseValidator.VerifySerial(userName, serial, save);
    }


    public void StoreLicense(string userName, string serial, string code)
    {
        LicenseValidator.SaveRegistration(userName, serial, code);
    }


    public void SetTrafficLimits(NetworkAdapter adapter, Int64[] filter)
    {
        AdaptersManager.SetAdapterProcesses(adapter, filter);
    }

    public void SetFiltering(bool enabled)
    {
        AdaptersManager.SetFilteringEnabled(enabled);
    }

    public FilterStats[] GetFilterStats()
    {
        return AdaptersManager.GetFilterStats();
    }


    public void SetUserData(string operation, string before, string after)
    {
        PacketTracker.SetUserData(operation, before, after);
    }

    public String[] GetRecentEventLog()
    {
        var events = new List<System.Diagnostics.EventLogEntry>();

        // Only the Application log is searched; when it is not found the result is an empty array.
        var eventLog = System.Diagnostics.EventLog.GetEventLogs().FirstOrDefault(l => l.Log == "Application");
        if ( eventLog == null )
            return new string[0];

        // Walks from the last entry index downwards and stops at 100 matches, so at most 100 lines
        // come back; when fewer match, the whole log is scanned.
        for (int i = eventLog.Entries.Count - 1; i>= 0; i--)
        {
            var ee = eventLog.Entries[i];

            // Each test is a case-sensitive substring match on the entry's source or message.
            if (ee.Source.Contains("NetBalancer") || 
                ee.Source.Contains("BrateNix") ||
                ee.Message.Contains("NetBalancer") ||
                ee.Message.Contains("BrateNix"))
                events.Add(ee);

            if ( events.Count >= 100 )
                break;
        }

        // Sorted newest first by generation time, but each line shows the time written, formatted
        // in the invariant culture, as "[time] [source] message".
        return events.OrderByDescending(e => e.TimeGenerated).Select(e => $"[{e.TimeWritten.ToString(System.Globalization.CultureInfo.InvariantCulture)}] [{e.Source}] {e.Message}").ToArray();
    }


    public string[] GetEventSources() => PacketTracker.GetEventSources();
    public string[] GetPriorityNames() => AdaptersManager.AppPriorities.Select(p => p.ProcessName).ToArray();
    public string[] GetFilterNames() => AdaptersManager.GetTrafficFilters().Select(f => f.Name).ToArray();
    public string[] GetRuleNames() => AdaptersManager.TrafficRules.Select(r => r.Name).ToArray();
    public void Restart() => AdaptersManager.RequestRestart();
    public void ClearActivationData() => LicenseValidator.ClearCache();


    public bool AutoPriorityEnabled
    {
        get => PriorityScheduler.Enabled;
        set => PriorityScheduler.Enabled = value;
    }


    public void ApplyPriorities()
    {
        PriorityScheduler.Apply ( true );
    }

    public void SetAdapterState(int adapterIndex, bool enabled)
    {
        AdaptersManager.SetAdapterMonitoring(adapterIndex, enabled);
    }

    public void SetAdapterSettings(int adapterIndex, NetworkPrioritiesFileSettings settings)
    {
        AdaptersManager.SetPrioritiesFileSettings(adapterIndex, settings);
    }

    public SyncItem[] GetSyncItemsFiltered(bool filter)
    {
        return PacketTracker.GetSyncItems(filter);
    }

    
    public T GetSetting<T> (string key, T settingsHolder)
    {
        return RegistrySettings.GetValue<T>(key, settingsHolder, true);
    }

    public void SetSetting<T>(string key, T settingsHolder)
    {
        RegistrySettings.SetValue<T>(key, settingsHolder);
    }


    public void AddBlockListEntry ( BlockListInfo info ) => BlockListManager.AddBlockList( info );


    public void RemoveBlockListEntry ( BlockListInfo info ) => BlockListManager.EditBlockList( info );


    public void RemoveBlockListEntryById ( Guid id ) => BlockListManager.RemoveBlockList( id );


    public void RemoveConnections ( Guid[] ids ) => AdaptersManager.DisableRules( ids );

    #endregion
}
