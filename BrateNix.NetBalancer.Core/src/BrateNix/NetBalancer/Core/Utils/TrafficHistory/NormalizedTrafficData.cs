using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BrateNix.NetBalancer.Core.Utils.TrafficHistory
{
    /// <summary>
    /// The traffic of one period, with items keyed by the integer IDs of a NormalizedCollection.
    /// </summary>
    [Serializable]
    [XmlType("TD")]
    public class NormalizedTrafficData
    {
        [XmlArray("I")]
        public NormalizedTrafficItem[] Items { get; set; }

        [XmlElement("Date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// An empty period starting at date.
        /// </summary>
        public static NormalizedTrafficData Empty(DateTime date)
        {
            return new NormalizedTrafficData { Date = date, Items = new NormalizedTrafficItem[0] };
        }
    }

    [Serializable]
    [XmlType("TI")]
    public class NormalizedTrafficItem
    {
        [XmlElement("P")]
        public int ID { get; set; }

        [XmlElement("I")]
        public ulong In { get; set; }

        [XmlElement("O")]
        public ulong Out { get; set; }
    }

    /// <summary>
    /// Gives each key a stable integer ID, so history periods store small numbers.
    /// </summary>
    [Serializable]
    public class NormalizedCollection<T>
    {
        private readonly Dictionary<T, int> collection = new Dictionary<T, int>();

        [XmlElement("Max")]
        public int Max { get; set; }

        /// <summary>
        /// The ID of the key; a new key gets the next free one.
        /// </summary>
        public int GetId(T key)
        {
            lock (collection)
            {
                int id;
                if (!collection.TryGetValue(key, out id))
                {
                    id = Max++;
                    collection[key] = id;
                }
                return id;
            }
        }

        public T GetKey(int id)
        {
            lock (collection)
            {
                return collection.Where(p => p.Value == id).Select(p => p.Key).FirstOrDefault();
            }
        }

        /// <summary>
        /// Forgets every key.
        /// </summary>
        public void Clear()
        {
            lock (collection)
            {
                collection.Clear();
                Max = 0;
            }
        }

        [XmlArray("Records")]
        public CollPair[] Records
        {
            get
            {
                lock (collection)
                {
                    return collection.Select(p => new CollPair { ID = p.Value, Name = p.Key }).ToArray();
                }
            }
            set
            {
                lock (collection)
                {
                    collection.Clear();
                    foreach (var pair in value ?? new CollPair[0])
                    {
                        collection[pair.Name] = pair.ID;
                        Max = Math.Max(Max, pair.ID + 1);
                    }
                }
            }
        }

        [Serializable]
        [XmlType("C")]
        public class CollPair
        {
            [XmlElement("I")]
            public int ID { get; set; }

            [XmlElement("N")]
            public T Name { get; set; }
        }
    }

    /// <summary>
    /// The traffic of one period with the items under their keys.
    /// </summary>
    [Serializable]
    public class TrafficData<T>
    {
        public TrafficItem<T>[] Items { get; set; }

        public DateTime Date { get; set; }

        public TrafficData()
        {
        }

        public TrafficData(NormalizedTrafficData data, NormalizedCollection<T> collection)
        {
            Items = data.Items.Select(p => new TrafficItem<T> { ID = collection.GetKey(p.ID), In = p.In, Out = p.Out }).ToArray();
            Date = data.Date;
        }
    }

    internal static class TrafficRollup
    {
        /// <summary>
        /// One period stamped date with the traffic of the given periods summed per item.
        /// </summary>
        public static NormalizedTrafficData Sum(IEnumerable<NormalizedTrafficData> source, DateTime date)
        {
            var items = source.Where(p => p != null && p.Items != null).SelectMany(p => p.Items)
                .GroupBy(p => p.ID)
                .Select(g => new NormalizedTrafficItem
                {
                    ID = g.Key,
                    In = g.Aggregate(0UL, (sum, p) => sum + p.In),
                    Out = g.Aggregate(0UL, (sum, p) => sum + p.Out)
                })
                .ToArray();
            return new NormalizedTrafficData { Date = date, Items = items };
        }
    }
}
