using System;
using System.Collections.Concurrent;
using System.Linq;
using BrateNix.NetBalancer.Core.Exceptions;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Processes;

/// <summary>
/// Represents application priority list. 
/// </summary>
public partial class AppPriorityStore
{
    /// <summary>
    /// Occurs when application priority list has changed and should be saved to file.
    /// </summary>
    public event EventHandler<AdapterEventArgs> PriorityChanged;
    
    /// <summary>
    /// Where Priorities are kept
    /// </summary>
    private readonly string settingsPath;

    /// <summary>
    /// Application priority list
    /// </summary>
    private readonly ConcurrentDictionary<string, AppPriority> priorities = new ConcurrentDictionary<string, AppPriority>();

    /// <summary>
    /// Application priority list ID
    /// </summary>
    private readonly int settingsId;

    /// <summary>
    /// Builds instance of <see cref="AppPriorityStore"/> class
    /// </summary>
    /// <param name="id">Application priority list ID</param>
    public AppPriorityStore(int id)
    {
        // Each list id gets its own file under the common data folder. For example, id 2 gives
        // "...\Priorities2.xml".
        settingsPath = AppConstants.CommonDataFolder + @"\Priorities" + id + ".xml";
        settingsId = id;
    }

    /// <summary>
    /// Gets settings ID
    /// </summary>
    private int SettingsId
    {
        get
        {
            return settingsId;
        }
    }

    /// <summary>
    /// Gets or sets application priority list
    /// </summary>
    public AppPriority[] AppPriorities
    {
        get
        {
            return priorities.Values.ToArray();
        }
        set
        {
            // Assignment replaces the whole list. A null value leaves it empty.
            priorities.Clear();
            if (value == null)
            {                    
                return;
            }

            foreach (AppPriority t in value)
            {
                AddPriority(t);
            }
        }
    }


    /// <summary>
    /// Adds application priority to list
    /// </summary>
    /// <param name="priority">Application priority to add</param>
    public void AddPriority(AppPriority priority)
    {
        // A Custom priority in either direction needs a licence and is rejected before the list is
        // touched.
        if ((priority.Priority.DownloadPriority == PacketPriority.Custom || priority.Priority.UploadPriority == PacketPriority.Custom) && 
            !LicenseValidator.IsLicensed())
        {
            throw new ProOnlyException("Custom Priorities");                
        }

        // Adding an existing key overwrites the earlier entry.
        priorities[priority.Key] = priority;
        // The entry is stored first and removed again if this unlicensed check fails. Count is at
        // least 1 by this point, so the Count > 0 test always holds, and the outcome rests on the
        // licence status alone.
        if (!LicenseValidator.IsLicensed() && LicenseValidator.GetStatusCode() < 1 && priorities.Count > 0)
        {
            priorities.TryRemove(priority.Key, out AppPriority _);
            throw new ProOnlyException("Priorities");
        }
    }

    /// <summary>
    /// Gets application priority, that matches specified process
    /// </summary>
    /// <param name="process">The process</param>
    /// <returns>Application priority, that matches specified process or NULL, if nothing found</returns>
    public Priority FindPriorityForProcess(ProcessInfo process)
    {
        // This looks up process.KeyLower, so entries are found only if they were stored under the
        // lower-case key.
        if (process != null && priorities.TryGetValue(process.KeyLower, out var priority))
        {
            return priority.Priority;
        }            
        return null;            
    }

    /// <summary>
    /// Gets application priority, that matches specified key
    /// </summary>
    /// <param name="key">The application key</param>
    /// <returns>Application priority, that matches specified key or NULL, if nothing found</returns>
    public AppPriority GetPriorityByKey(string key)
    {
        // This lookup matches the key exactly. A null key throws an ArgumentNullException from
        // ConcurrentDictionary.
        if (priorities.TryGetValue(key, out var r))
        {
            return r;
        }
        return null;
    }
}
