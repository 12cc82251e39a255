/*
 * Keeps the program's set of block lists in one static array, lets callers add, edit, replace or
 * remove lists, and saves the set to a storage file. Call SetStoragePath before Load and Close,
 * since both use the combined path. Every change sets a dirty flag that Close checks before it
 * saves. Changes that can leave a list without current ranges queue UpdateOutdatedLists on the
 * thread pool, which fetches fresh ranges through BlockList.LoadRanges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Events;
using BrateNix.NetBalancer.Core;
using BrateNix.NetBalancer.Core.BlockLists;

public static class BlockListManager
{
    const string StorageFileName = "BlockLists.xml.zip";
    static string storagePath;
    static bool isDirty;
    static BlockList[] blockLists = new BlockList[0];
    /// <summary>
    /// Lets only one update pass run at a time, so two queued passes do not refresh the same list
    /// at once.
    /// </summary>
    static readonly object updateLock = new object();

    public static BlockListInfo[] BlockListInfos
    {
        get
        {
            // Ranges holds 8 bytes per range (4-byte start, 4-byte end), so dividing by 8 gives
            // the range count; for example, 80 bytes is 10 ranges.
            return (from list in blockLists select new BlockListInfo { Id = list.Id, Name = list.Name, AutoUpdate = list.AutoUpdate, LastUpdated = list.LastUpdated, Ranges = list.Ranges.Length / 8, UrlFileName = list.UrlFileName }).ToArray();
        }
        set
        {
            isDirty = true;
            List<BlockList> lists = new List<BlockList>();
            foreach (BlockListInfo info in value)
            {
                BlockList list = new BlockList { Id = info.Id, Name = info.Name, AutoUpdate = info.AutoUpdate, LastUpdated = info.LastUpdated, UrlFileName = info.UrlFileName };
                BlockList existing = (from item in blockLists where item.Id == list.Id select item).FirstOrDefault();
                // Clearing LastUpdated marks the list as due for the queued update pass. That
                // happens for a new list, a changed source or auto-update flag, or a list with no
                // ranges yet.
                if (existing == null || existing.AutoUpdate != list.AutoUpdate || existing.UrlFileName != list.UrlFileName || existing.Ranges == null || existing.Ranges.Length == 0)
                {
                    list.LastUpdated = null;
                }
                if (existing != null)
                {
                    // Ranges are carried over by Id, so an unchanged list stays usable without a
                    // reload.
                    list.Ranges = existing.Ranges;
                }
                lists.Add(list);
            }
            blockLists = lists.ToArray();
            ThreadPool.QueueUserWorkItem(state => UpdateOutdatedLists());
        }
    }

    public static void AddBlockList(BlockListInfo info)
    {
        isDirty = true;
        blockLists = blockLists.Concat(new[] { new BlockList { Id = info.Id, Name = info.Name, AutoUpdate = info.AutoUpdate, LastUpdated = info.LastUpdated, UrlFileName = info.UrlFileName } }).ToArray();
        ThreadPool.QueueUserWorkItem(state => UpdateOutdatedLists());
    }

    public static void EditBlockList(BlockListInfo info)
    {
        BlockList list = (from item in blockLists where item.Id == info.Id select item).FirstOrDefault();
        if (list == null)
        {
            return;
        }
        isDirty = true;
        // Only switching auto-update on or changing the source forces a refresh; renaming or
        // switching auto-update off keeps the current ranges and timestamp.
        bool needsUpdate = !list.AutoUpdate && info.AutoUpdate || list.UrlFileName != info.UrlFileName;
        list.Name = info.Name;
        list.AutoUpdate = info.AutoUpdate;
        list.UrlFileName = info.UrlFileName;
        if (needsUpdate)
        {
            list.LastUpdated = null;
            ThreadPool.QueueUserWorkItem(state => UpdateOutdatedLists());
        }
    }

    public static void RemoveBlockList(Guid id)
    {
        isDirty = true;
        blockLists = (from item in blockLists where item.Id != id select item).ToArray();
    }

    public static void Clear()
    {
        isDirty = true;
        blockLists = new BlockList[0];
    }

    /// <summary>
    /// Writes the lists to the storage file if they changed.
    /// </summary>
    public static void Close()
    {
        // Without a storage path nothing is written and the dirty flag stays set.
        if (isDirty && storagePath != null)
        {
            DataStorer.SaveToFile(blockLists, storagePath);
            isDirty = false;
        }
    }

    public static void SetStoragePath(string path)
    {
        storagePath = Path.Combine(path, StorageFileName);
    }

    public static void Load()
    {
        try
        {
            // A missing file keeps the current lists, which start empty; read failures are
            // reported and also leave them unchanged.
            if (File.Exists(storagePath))
            {
                blockLists = DataStorer.Load(storagePath, new BlockList[0], false);
            }
        }
        catch (Exception ex)
        {
            ex.Report();
        }
    }

    public static BlockList FindBlockList(Guid id)
    {
        foreach (BlockList list in blockLists)
        {
            if (list.Id == id)
            {
                return list;
            }
        }
        return null;
    }

    public static void UpdateOutdatedLists()
    {
        try
        {
            lock (updateLock)
            {
                // foreach reads the array field once, so lists added or removed during the pass
                // are seen only by a later pass.
                foreach (BlockList list in blockLists)
                {
                    // A list is due when it was never updated, was stamped before a fixed cutoff
                    // date, or is set to auto-update and is older than one day.
                    if (!list.LastUpdated.HasValue || list.LastUpdated.Value < new DateTime(2014, 1, 1) || (list.AutoUpdate && list.LastUpdated.Value < DateTime.Now.AddDays(-1)))
                    {
                        DateTime started = DateTime.Now;
                        string.Format("Updating block list '{0}'...", list.Name).Info();
                        UpdateList(list);
                        string.Format("Updated block list '{0}' in {1:0} ms.", list.Name, (DateTime.Now - started).TotalMilliseconds).Info();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ex.Report("Update");
        }
    }

    static void UpdateList(BlockList list)
    {
        try
        {
            list.Ranges = BlockList.LoadRanges(list.UrlFileName).ToArray();
        }
        catch (Exception ex)
        {
            ex.Report("Update");
        }
        finally
        {
            // The list is stamped even after a failed load, so its old ranges stay. A failed
            // auto-update list is retried once a day has passed; other lists wait until their
            // timestamp is cleared.
            list.LastUpdated = DateTime.Now;
        }
    }
}
