/*
 * Combines two traffic snapshots into one dated entry, summing In and Out per key. A shared static
 * dictionary collects the items, and locking on that dictionary lets only one merge run at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BrateNix.NetBalancer.Core.Utils.TrafficHistory;

public static class TrafficMerger<T0>
{
    /// <summary>
    /// Shared by every Merge call for the same T0 and cleared at the start of each call.
    /// </summary>
    static readonly Dictionary<T0, TrafficItem<T0>> tempDictionary = new Dictionary<T0, TrafficItem<T0>>();

    public static TrafficData<T0> Merge(TrafficData<T0> first, TrafficData<T0> second, DateTime date)
    {
        lock (tempDictionary)
        {
            tempDictionary.Clear();

            AddItems(first);
            AddItems(second);

            return new TrafficData<T0>
            {
                Date = date,
                Items = tempDictionary.Values.ToArray()
            };
        }
    }

    static void AddItems(TrafficData<T0> data)
    {
        if (data == null || data.Items == null)
        {
            return;
        }

        foreach (var item in data.Items)
        {
            TrafficItem<T0> tp;
            tempDictionary.TryGetValue(item.ID, out tp);
            if (tp == null)
            {
                // The first item seen for an ID is stored itself, not a copy. The additions below
                // therefore change that item inside the input data, and the result shares it.
                tempDictionary[item.ID] = item;
            }
            else
            {
                tempDictionary[item.ID].In += item.In;
                tempDictionary[item.ID].Out += item.Out;
            }
        }
    }
}
