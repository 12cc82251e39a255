/*
 * Compares two sequences by a key taken from each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class KeyPartitioning
{
    /// <summary>
    /// updVal gets the items of list1 whose key list2 lacks, and remVal gets those of list2 whose
    /// key list1 lacks; for example, keys a,b against b,c give [a] and [c].
    /// </summary>
    public static void PartitionByKey<TValue, TKey>(
        IEnumerable<TValue> list1, IEnumerable<TValue> list2,
        Func<TValue, TKey> extractKeyFunc, out List<TValue> updVal, out List<TValue> remVal)
    {
        var map1 = list1.ToKeyedDictionary(extractKeyFunc);
        var map2 = list2.ToKeyedDictionary(extractKeyFunc);

        updVal = (from kvp in map1 where !map2.ContainsKey(kvp.Key) select kvp.Value).ToList();
        remVal = (from kvp in map2 where !map1.ContainsKey(kvp.Key) select kvp.Value).ToList();
    }

    public static Dictionary<TKey, TValue> ToKeyedDictionary<TValue, TKey>(
        this IEnumerable<TValue> iterable,
        Func<TValue, TKey> getKeyFunc)
    {
        var map = new Dictionary<TKey, TValue>();
        foreach (var element in iterable)
        {
            // Indexer assignment: a repeated key keeps the last item instead of throwing, while a
            // null key throws.
            map[getKeyFunc(element)] = element;
        }

        return map;
    }
}
