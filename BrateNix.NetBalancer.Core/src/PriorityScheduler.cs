using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrateNix.NetBalancer.Core.Priorities;

/// <summary>
/// Automatic priorities: a saved set of application priorities (and the predefined set, where
/// one has been put in the data folder) applied to every adapter, without overriding the
/// applications the user gave a priority by hand.
/// </summary>
public static class PriorityScheduler
{
    private static string SavedPath
    {
        get { return AppConstants.CommonDataFolder + "\\AutoPriorities.xml"; }
    }

    private static readonly HashSet<string> UserKeys = new HashSet<string>();

    public static bool Enabled
    {
        get { return RegistrySettings.GetValue("AutoPriorityEnabled", false, true); }
        set { RegistrySettings.SetValue("AutoPriorityEnabled", value); }
    }

    /// <summary>Keeps the priorities all adapters have now</summary>
    public static void Save()
    {
        DataStorer.SaveToFile(AdaptersManager.AppPriorities, SavedPath);
    }

    /// <summary>The user set this application's priority himself</summary>
    public static void Update(string key)
    {
        lock (UserKeys)
            UserKeys.Add(key);
    }

    /// <summary>Gives every adapter the kept priorities of applications the user didn't set</summary>
    public static void Apply(bool force)
    {
        if (!force && !Enabled)
            return;
        var saved = DataStorer.Load(SavedPath, new AppPriority[0], false) ?? new AppPriority[0];
        foreach (var priority in saved)
        {
            lock (UserKeys)
                if (UserKeys.Contains(priority.Key))
                    continue;
            AdapterPriorityHelper.SetPriority(priority, null);
        }
    }

    /// <summary>Takes the predefined set into the kept priorities</summary>
    public static void LoadPredefinedPriorities(bool force)
    {
        RegistrySettings.SetValue("LastPredefinedPrioritiesLoaded", DateTime.Now);
        var predefined = DataStorer.Load(AppConstants.PredefinedPrioritiesFilePath, new AppPriority[0], force) ?? new AppPriority[0];
        var saved = DataStorer.Load(SavedPath, new AppPriority[0], false) ?? new AppPriority[0];
        DataStorer.SaveToFile(saved.Concat(predefined).Distinct(new AppPriority.EqualityComparer()).ToArray(), SavedPath);
    }

    public static void Reset()
    {
        lock (UserKeys)
            UserKeys.Clear();
        if (File.Exists(SavedPath))
            File.Delete(SavedPath);
    }
}

/// <summary>
/// Applies the automatic priorities once a minute while balancing runs.
/// </summary>
public class PriorityEngine
{
    private readonly ManualResetEvent stop = new ManualResetEvent(false);
    private Thread thread;

    public void Start()
    {
        stop.Reset();
        thread = new Thread(() =>
        {
            while (!stop.WaitOne(60000))
            {
                try
                {
                    PriorityScheduler.Apply(false);
                }
                catch (Exception ex)
                {
                    ex.Report("PriorityEngine");
                }
            }
        }) { IsBackground = true };
        thread.Start();
    }

    public void Stop()
    {
        stop.Set();
        thread?.Join(1000);
    }
}
