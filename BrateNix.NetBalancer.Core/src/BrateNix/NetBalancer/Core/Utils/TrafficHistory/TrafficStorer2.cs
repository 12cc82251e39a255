/*
 * Keeps a rolling, newest-first traffic history per key at five resolutions, from seconds to
 * months, with each list capped at the capacity and saved or loaded through the XML-attributed
 * properties. Record turns each sample's keys into integer IDs through Table and pushes the sample
 * into Seconds. AddSecond then opens new buckets in the coarser lists and rebuilds their open
 * heads from the list below on a fixed schedule. Readers take the same lock to fetch the newest
 * second, a snapshot of one list, or sums that combine whole older buckets with the current
 * unfinished period from the finer lists. Load pads the lists with empty entries for the time the
 * history was not running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BrateNix.NetBalancer.Core.Utils.TrafficHistory
{
    [Serializable]
    public class TrafficStorer2<T>
    {
        /// <summary>
        /// Largest number of entries each of the five lists keeps; pushing onto a full list drops
        /// its oldest entry from the end.
        /// </summary>
        readonly int maxSize;
        /// <summary>
        /// Guards the five lists and the snapshot buffer.
        /// </summary>
        readonly object lockObject = new object();
        /// <summary>
        /// Buffer that GetSnapshot fills and returns, so calls with the same count get the same
        /// array back, overwritten. Record drops it once no snapshot has been taken for 10 seconds.
        /// </summary>
        TrafficData<T>[] memcache;
        DateTime lastMemcacheUse = DateTime.Now;

        // Default ctor for serialization
        public TrafficStorer2()
        {
            // Parameterless construction gives capacity 1000, the same default Load uses.
            maxSize = 1000;
            Initialize();
        }

        public TrafficStorer2(int capacity)
        {
            // Capacity becomes the cap on every list, not only the initial size of each list.
            maxSize = capacity;
            Initialize();
        }

        /// <summary>
        /// Each list holds entries newest first. In Minutes through Months, index 0 is the
        /// still-open current bucket, rebuilt as samples arrive.
        /// </summary>
        [XmlArray("Seconds")]
        public List<NormalizedTrafficData> Seconds { get; set; }

        [XmlArray("Minutes")]
        public List<NormalizedTrafficData> Minutes { get; set; }

        [XmlArray("Hours")]
        public List<NormalizedTrafficData> Hours { get; set; }

        [XmlArray("Days")]
        public List<NormalizedTrafficData> Days { get; set; }

        [XmlArray("Months")]
        public List<NormalizedTrafficData> Months { get; set; }

        /// <summary>
        /// Maps keys of type T to the integer IDs stored in the items, so stored items can only be
        /// read back through this table.
        /// </summary>
        [XmlElement("Table")]
        public NormalizedCollection<T> Table { get; set; }

        /// <summary>
        /// Both constructors run this to create the five empty lists, pre-sized to maxSize, and an
        /// empty key table.
        /// </summary>
        void Initialize()
        {
            Seconds = new List<NormalizedTrafficData>(maxSize);
            Minutes = new List<NormalizedTrafficData>(maxSize);
            Hours = new List<NormalizedTrafficData>(maxSize);
            Days = new List<NormalizedTrafficData>(maxSize);
            Months = new List<NormalizedTrafficData>(maxSize);
            Table = new NormalizedCollection<T>();
        }

        #region Real time push

        public void Record(TrafficItem<T>[] traffic)
        {
            if (memcache != null)
            {
                lock (lockObject)
                {
                    // After 10 seconds without a GetSnapshot call the buffer is released, and the
                    // next snapshot allocates a fresh one.
                    if (lastMemcacheUse < DateTime.Now.AddSeconds(-10))
                    {
                        memcache = null;
                    }
                }
            }

            // Builds one item per input entry, in input order, storing the table ID instead of the
            // key.
            var items = new NormalizedTrafficItem[traffic.Length];
            for (var i = 0; i < items.Length; i++)
            {
                items[i] = new NormalizedTrafficItem
                {
                    ID = Table.GetId(traffic[i].ID),
                    In = traffic[i].In,
                    Out = traffic[i].Out
                };
            }

            // The local time at recording decides which minute, hour, day and month buckets the
            // sample lands in.
            var res = new NormalizedTrafficData
            {
                Date = DateTime.Now,
                Items = items
            };

            // AddSecond changes all five lists, so it runs under the same lock the readers use.
            lock (lockObject)
            {
                AddSecond(res);
            }
        }

        /// <summary>
        /// Reads only the newest second. It returns In plus Out when outOnly is null, Out when it
        /// is true and In when it is false. It gives 0 when there is no second yet or when the key
        /// has no item in that second.
        /// </summary>
        public ulong GetTotal(T key, bool? outOnly)
        {
            lock (lockObject)
            {
                if (Seconds.Count == 0)
                {
                    return 0;
                }

                var id = Table.GetId(key);
                for (var i = 0; i < Seconds[0].Items.Length; i++)
                {
                    if (Seconds[0].Items[i].ID != id)
                    {
                        continue;
                    }

                    return !outOnly.HasValue
                               ? Seconds[0].Items[i].In + Seconds[0].Items[i].Out
                               : (outOnly.Value
                                      ? Seconds[0].Items[i].Out
                                      : Seconds[0].Items[i].In);
                }
            }

            return 0;
        }

        #endregion

        #region Clean and public get

        /// <summary>
        /// Copies up to count of the newest entries of the chosen list into TrafficData, resolving
        /// IDs through Table. Slots past the list's end stay null. Example: count 60 with 25
        /// seconds stored gives 25 filled entries followed by 35 nulls.
        /// </summary>
        public TrafficData<T>[] GetSnapshot(TimeUnit unit, int count)
        {
            lock (lockObject)
            {
                var lst = GetList(unit);

                if (memcache == null)
                {
                    memcache = new TrafficData<T>[count];
                }
                else if (memcache.Length != count)
                {
                    // Array.Resize creates a new array, so an array handed out earlier with a
                    // different length is no longer written to.
                    Array.Resize(ref memcache, count);
                }

                // Clearing first makes slots beyond the list's length null instead of leaving
                // entries from an earlier snapshot.
                Array.Clear(memcache, 0, memcache.Length);
                // Marks the buffer as used, so Record keeps it for another 10 seconds.
                lastMemcacheUse = DateTime.Now;
                for (var i = 0; i < lst.Count && i < memcache.Length; i++)
                {
                    memcache[i] = new TrafficData<T>(lst[i], Table);
                }

                return memcache;
            }
        }
        
        #endregion

        #region From file and To file

        public static TrafficStorer2<T> Load(string path, int capacity = 1000)
        {
            try
            {
                // Capacity is used only when nothing is loaded or an exception occurs. In both
                // cases an empty history is returned.
                var result = DataStorer.Load(path, (TrafficStorer2<T>)null, false) ?? new TrafficStorer2<T>(capacity);
                if (result.Seconds.Count > 0)
                {
                    // Fills the time since the newest stored second with empty entries, so list
                    // positions line up with the present again.
                    result.RecreateGap(DateTime.Now - result.Seconds[0].Date);
                }

                return result;
            }
            catch (Exception)
            {
                return new TrafficStorer2<T>(capacity);
            }
        }
        
        /// <summary>
        /// Writes the history to a file, in the format its name gives.
        /// </summary>
        public void Save(string path)
        {
            lock (lockObject)
            {
                // The lock is held during the write, so no sample is added partway through
                // serialization.
                DataStorer.SaveToFile(this, path);
            }
        }

        #endregion

        /// <summary>
        /// With no keys, empties the table and every list. With keys, removes each key's items from
        /// every bucket of every list, while the buckets and their dates stay in place.
        /// </summary>
        public void RemoveItems(T[] keys = null)
        {
            lock (lockObject)
            {
                if (keys == null)
                {
                    Table.Clear();
                    Seconds.Clear();
                    Minutes.Clear();
                    Hours.Clear();
                    Days.Clear();
                    Months.Clear();
                }
                else
                {
                    foreach (var item in keys)
                    {
                        var id = Table.GetId(item);

                        foreach (var secs in Seconds)
                        {
                            // Each pass replaces a bucket's Items array with a filtered copy.
                            secs.Items =
                                (from n in secs.Items
                                 where n.ID != id
                                 select n).ToArray();
                        }

                        foreach (var mins in Minutes)
                        {
                            mins.Items =
                                (from n in mins.Items
                                 where n.ID != id
                                 select n).ToArray();
                        }

                        foreach (var hours in Hours)
                        {
                            hours.Items =
                                (from n in hours.Items
                                 where n.ID != id
                                 select n).ToArray();
                        }

                        foreach (var days in Days)
                        {
                            days.Items =
                                (from n in days.Items
                                 where n.ID != id
                                 select n).ToArray();
                        }

                        foreach (var months in Months)
                        {
                            months.Items =
                                (from n in months.Items
                                 where n.ID != id
                                 select n).ToArray();
                        }
                    }
                }
            }
        }

        #region Alternative second algo

        /// <summary>
        /// Sums count-1 whole older buckets of the given unit and adds the current unfinished
        /// period from the finer lists. Example: unit Hour, count 3 gives the two Hours entries
        /// before this hour's open one plus this hour's whole minutes plus this minute's seconds.
        /// </summary>
        public ulong SumPeriod(T key, int count, TimeUnit unit, bool? outOnly)
        {
            lock (lockObject)
            {
                // Now is read once, so every open-period check below compares against the same
                // instant.
                var now = DateTime.Now;
                ulong rIn = 0, rOut = 0;
                var id = Table.GetId(key);
                switch (unit)
                {
                    case TimeUnit.Month:
                        SumFirst(id, Months, count, ref rIn, ref rOut, n => global::TimeBuckets.IsSameMonth(n.Date, now));
                        break;

                    case TimeUnit.Day:
                        SumFirst(id, Days, count, ref rIn, ref rOut, n => global::TimeBuckets.IsSameDay(n.Date, now));
                        break;

                    case TimeUnit.Hour:
                        SumFirst(id, Hours, count, ref rIn, ref rOut, n => global::TimeBuckets.IsSameHour(n.Date, now));
                        break;

                    case TimeUnit.Minute:
                        SumFirst(id, Minutes, count, ref rIn, ref rOut, n => global::TimeBuckets.IsSameMinute(n.Date, now));
                        break;

                    case TimeUnit.Second:
                        // Seconds has no open entry, so the count - 1 newest seconds are summed
                        // starting from the head.
                        SumFirst(id, Seconds, count, ref rIn, ref rOut, n => false);
                        break;
                }

                // The passes below add the current unfinished period. Each pass skips its own open
                // head, which the next finer list covers, and stops at the first entry outside the
                // period. Example at 14:30:15 with unit Day and count 2: yesterday's Days entry,
                // today's Hours entries before 14:00, the Minutes entries of hour 14 before 14:30,
                // and the seconds whose minute is 30.
                if (unit >= TimeUnit.Month)
                {
                    SumWhile(id, Days, ref rIn, ref rOut, n => n.Date.Year == now.Year && n.Date.Month == now.Month, n => global::TimeBuckets.IsSameDay(n.Date, now));
                }

                if (unit >= TimeUnit.Day)
                {
                    SumWhile(id, Hours, ref rIn, ref rOut, n => n.Date.Day == now.Day, n => global::TimeBuckets.IsSameHour(n.Date, now));
                }

                if (unit >= TimeUnit.Hour)
                {
                    SumWhile(id, Minutes, ref rIn, ref rOut, n => n.Date.Hour == now.Hour, n => global::TimeBuckets.IsSameMinute(n.Date, now));
                }

                if (unit >= TimeUnit.Minute)
                {
                    SumWhile(id, Seconds, ref rIn, ref rOut, n => n.Date.Minute == now.Minute, n => false);
                }

                // OutOnly picks the direction the same way GetTotal does.
                return !outOnly.HasValue
                           ? rIn + rOut
                           : (outOnly.Value
                                  ? rOut
                                  : rIn);
            }
        }

        /// <summary>
        /// Selects buckets like SumPeriod, except that SkipWhile drops every leading open entry.
        /// The result is built as one lazy LINQ sequence, which is enumerated only when Aggregate
        /// runs, still inside the lock.
        /// </summary>
        public ulong SumHistory(T key, int count, TimeUnit unit, bool? outOnly)
        {
            lock (lockObject)
            {
                var now = DateTime.Now;
                // Starting from an empty sequence lets every case just Concat onto it.
                IEnumerable<NormalizedTrafficData> searchIn = new NormalizedTrafficData[0];
                switch (unit)
                {
                    case TimeUnit.Month:
                        // Take(count - 1) takes nothing when count is 1 or less, so only the
                        // current partial period is counted. The open head, the current period,
                        // is skipped: the finer lists hold it.
                        searchIn = searchIn.Concat(Months.SkipWhile(n => global::TimeBuckets.IsSameMonth(n.Date, now)).Take(count - 1));
                        break;

                    case TimeUnit.Day:
                        searchIn = searchIn.Concat(Days.SkipWhile(n => global::TimeBuckets.IsSameDay(n.Date, now)).Take(count - 1));
                        break;

                    case TimeUnit.Hour:
                        searchIn = searchIn.Concat(Hours.SkipWhile(n => global::TimeBuckets.IsSameHour(n.Date, now)).Take(count - 1));
                        break;

                    case TimeUnit.Minute:
                        searchIn = searchIn.Concat(Minutes.SkipWhile(n => global::TimeBuckets.IsSameMinute(n.Date, now)).Take(count - 1));
                        break;

                    case TimeUnit.Second:
                        searchIn = searchIn.Concat(Seconds.Take(count - 1));
                        break;
                }

                if (unit >= TimeUnit.Month)
                {
                    searchIn = searchIn.Concat(Days.SkipWhile(n => global::TimeBuckets.IsSameDay(n.Date, now)).TakeWhile(n => n.Date.Year == now.Year && n.Date.Month == now.Month));
                }

                if (unit >= TimeUnit.Day)
                {
                    searchIn = searchIn.Concat(Hours.SkipWhile(n => global::TimeBuckets.IsSameHour(n.Date, now)).TakeWhile(n => n.Date.Day == now.Day));
                }

                if (unit >= TimeUnit.Hour)
                {
                    searchIn = searchIn.Concat(Minutes.SkipWhile(n => global::TimeBuckets.IsSameMinute(n.Date, now)).TakeWhile(n => n.Date.Hour == now.Hour));
                }

                if (unit >= TimeUnit.Minute)
                {
                    // Seconds entries are complete, so none is skipped; TakeWhile keeps those in
                    // the current minute.
                    searchIn = searchIn.Concat(Seconds.TakeWhile(n => n.Date.Minute == now.Minute));
                }

                // The key is re-resolved for every item; Table.GetId must return the same ID for the
                // same key each time.
                return searchIn.SelectMany(n => n.Items.Where(n2 => n2.ID == Table.GetId(key))).Aggregate(
                    (ulong)0,
                    (p1, x1) => p1 + (!outOnly.HasValue ? x1.In + x1.Out : (outOnly.Value ? x1.Out : x1.In)));
            }
        }

        #endregion

        #region Clean and private part

        /// <summary>
        /// Pushes a sample to the head of Seconds, dropping the oldest when full. With fillOnly it
        /// stops there, which RecreateGap relies on for padding. Otherwise it opens coarser buckets
        /// when the period changes and refreshes their heads on a schedule set by the sample's
        /// second.
        /// </summary>
        void AddSecond(NormalizedTrafficData data, bool fillOnly = false)
        {
            if (Seconds.Count >= maxSize)
            {
                Seconds.RemoveAt(Seconds.Count - 1);
            }

            Seconds.Insert(0, data);

            if (fillOnly)
            {
                return;
            }

            // A sample in a new minute, or the first one ever (DateTime.MinValue never matches),
            // opens a minute bucket. That bucket is seeded with this sample's items and dated with
            // the second field removed, and adding it can in turn open hour, day and month
            // buckets.
            if (!global::TimeBuckets.IsSameMinute(Minutes.Count > 0 ? Minutes[0].Date : DateTime.MinValue, data.Date))
            {
                AddMinute(new NormalizedTrafficData { Date = data.Date.AddSeconds(-data.Date.Second), Items = data.Items });
            }

            // Every third second the open minute is rebuilt as the sum of the Seconds entries
            // since its start. Example: samples at :00, :03 … :57 refresh it, and the samples in
            // between do not.
            if (data.Date.Second % 3 == 0)
            {
                if (Minutes.Count == 0)
                {
                    Minutes.Add(null);
                }

                Minutes[0] = AggregateSince(Seconds, Minutes[0].Date, Minutes[0].Date);
            }

            // At :00, :20 and :40, the hour, day and month heads are rebuilt in that order, each
            // from the list just below. Each therefore uses the head refreshed a moment before. At
            // :20 and :40 the minute head was last rebuilt at :18 or :39, because 20 and 40 are
            // not multiples of 3.
            if (data.Date.Second % 20 == 0)
            {
                if (Hours.Count == 0)
                {
                    Hours.Add(null);
                }

                Hours[0] = AggregateSince(Minutes, Hours[0].Date, Hours[0].Date);

                if (Days.Count == 0)
                {
                    Days.Add(null);
                }

                Days[0] = AggregateSince(Hours, Days[0].Date, Days[0].Date);

                if (Months.Count == 0)
                {
                    Months.Add(null);
                }

                Months[0] = AggregateSince(Days, Months[0].Date, Months[0].Date);
            }
        }

        static NormalizedTrafficData AggregateSince(IEnumerable<NormalizedTrafficData> source, DateTime cutoff, DateTime date)
        {
            // TakeWhile relies on the newest-first order and stops at the first entry older
            // than the cutoff.
            return TrafficRollup.Sum(source.TakeWhile(n => n.Date >= cutoff), date);
        }

        /// <summary>
        /// Same capped push for Minutes. A minute in a new hour opens an hour bucket dated with the
        /// minute field removed.
        /// </summary>
        void AddMinute(NormalizedTrafficData data, bool fillOnly = false)
        {
            if (Minutes.Count >= maxSize)
            {
                Minutes.RemoveAt(Minutes.Count - 1);
            }

            Minutes.Insert(0, data);

            if (fillOnly)
            {
                return;
            }

            if (!global::TimeBuckets.IsSameHour(Hours.Count > 0 ? Hours[0].Date : DateTime.MinValue, data.Date))
            {
                AddHour(new NormalizedTrafficData { Date = data.Date.AddMinutes(-data.Date.Minute), Items = data.Items });
            }
        }

        /// <summary>
        /// Same capped push for Hours. An hour on a new day opens a day bucket dated with the hour
        /// field removed.
        /// </summary>
        void AddHour(NormalizedTrafficData data, bool fillOnly = false)
        {
            if (Hours.Count >= maxSize)
            {
                Hours.RemoveAt(Hours.Count - 1);
            }

            Hours.Insert(0, data);

            if (fillOnly)
            {
                return;
            }

            if (!global::TimeBuckets.IsSameDay(Days.Count > 0 ? Days[0].Date : DateTime.MinValue, data.Date))
            {
                AddDay(new NormalizedTrafficData { Date = data.Date.AddHours(-data.Date.Hour), Items = data.Items });
            }
        }

        /// <summary>
        /// Same capped push for Days. A day in a new month opens a month bucket.
        /// </summary>
        void AddDay(NormalizedTrafficData data, bool fillOnly = false)
        {
            if (Days.Count >= maxSize)
            {
                Days.RemoveAt(Days.Count - 1);
            }

            Days.Insert(0, data);

            if (fillOnly)
            {
                return;
            }

            if (!global::TimeBuckets.IsSameMonth(Months.Count > 0 ? Months[0].Date : DateTime.MinValue, data.Date))
            {
                // AddDays(1 - Day) moves back to the 1st of the same month.
                // Example: 15 May gives 1 May.
                AddMonth(new NormalizedTrafficData { Date = data.Date.AddDays(1 - data.Date.Day), Items = data.Items });
            }
        }

        /// <summary>
        /// Months is the coarsest list, so a push here only inserts and enforces the cap.
        /// </summary>
        void AddMonth(NormalizedTrafficData data)
        {
            if (Months.Count >= maxSize)
            {
                Months.RemoveAt(Months.Count - 1);
            }

            Months.Insert(0, data);
        }

        /// <summary>
        /// Any unit other than the four listed, Month included, maps to Months.
        /// </summary>
        List<NormalizedTrafficData> GetList(TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.Second:
                    return Seconds;
                case TimeUnit.Minute:
                    return Minutes;
                case TimeUnit.Hour:
                    return Hours;
                case TimeUnit.Day:
                    return Days;
                default:
                    return Months;
            }
        }

        /// <summary>
        /// Pushes empty entries for the gap between the newest stored second and now, oldest first,
        /// so the newest ends up at the head. FillOnly keeps these entries from opening or
        /// rebuilding coarser buckets.
        /// </summary>
        void RecreateGap(TimeSpan gap)
        {
            lock (lockObject)
            {
                // recreate seconds
                var tlen = (int)(gap.TotalSeconds < maxSize ? gap.TotalSeconds - 1 : maxSize);
                // For a gap under maxSize seconds, the count is the gap minus one, truncated.
                // Example: a 5.5 s gap gives (int)4.5 = 4 entries, dated now-4 s to now-1 s. A gap
                // under one second gives none. A gap of maxSize or more pushes maxSize entries,
                // which drops every older second.
                for (var i = 0; i < tlen; i++)
                {
                    var now = DateTime.Now;
                    // I - tlen runs from -tlen to -1, so the first push is the oldest and the last
                    // one lands at the head.
                    AddSecond(NormalizedTrafficData.Empty(now.AddSeconds(i - tlen)), true);
                }

                // recreate minutes
                tlen = (int)(gap.TotalMinutes < maxSize ? gap.TotalMinutes - 1 : maxSize);
                for (var i = 0; i < tlen; i++)
                {
                    var now = DateTime.Now;
                    // Minute and hour padding is dated at the start of each period through
                    // TimeBuckets, and day padding at midnight.
                    AddMinute(NormalizedTrafficData.Empty(global::TimeBuckets.GetMinuteStart(now.AddMinutes(i - tlen))), true);
                }

                // recreate hours
                tlen = (int)(gap.TotalHours < maxSize ? gap.TotalHours - 1 : maxSize);
                for (var i = 0; i < tlen; i++)
                {
                    var now = DateTime.Now;
                    AddHour(NormalizedTrafficData.Empty(global::TimeBuckets.GetHourStart(now.AddHours(i - tlen))), true);
                }

                // recreate days
                tlen = (int)(gap.TotalDays < maxSize ? gap.TotalDays - 1 : maxSize);
                for (var i = 0; i < tlen; i++)
                {
                    var now = DateTime.Now;
                    now = now.AddDays(i - tlen);
                    AddDay(NormalizedTrafficData.Empty(now.Date), true);
                }

                // recreate Months
                var doTlen = gap.TotalDays / 30.0;
                // Months counts 30-day spans and subtracts nothing. Example: a 75-day gap gives
                // (int)2.5 = 2 entries.
                tlen = (int)(doTlen < maxSize ? doTlen : maxSize);
                for (var i = 0; i < tlen; i++)
                {
                    var now = DateTime.Now;
                    // Each entry is today's date moved back whole months. Example: on 15 May with
                    // 2 entries, 15 March is pushed and then 15 April.
                    now = now.AddMonths(i - tlen);
                    AddMonth(NormalizedTrafficData.Empty(now.Date));
                }
            }
        }

        /// <summary>
        /// Example: with the Hours head open at 14:00 and a predicate of today's day, summing
        /// starts at index 1 and stops at the first hour from yesterday.
        /// </summary>
        static void SumWhile(int id, List<NormalizedTrafficData> list, ref ulong totalIn, ref ulong totalOut, Func<NormalizedTrafficData, bool> func, Func<NormalizedTrafficData, bool> open)
        {
            // Stops at the first entry that fails the predicate, so only the newest contiguous run
            // is summed; an open head is left to the finer lists.
            for (var i = list.Count > 0 && open(list[0]) ? 1 : 0; list.Count > i && func(list[i]); i++)
            {
                foreach (var iitem in list[i].Items)
                {
                    if (iitem.ID != id)
                    {
                        continue;
                    }

                    totalIn += iitem.In;
                    totalOut += iitem.Out;
                }
            }
        }

        static void SumFirst(int id, List<NormalizedTrafficData> list, int count, ref ulong totalIn, ref ulong totalOut, Func<NormalizedTrafficData, bool> open)
        {
            // count - 1 whole buckets after the open head, as in SumHistory, leaving the current
            // period to the finer lists.
            var first = list.Count > 0 && open(list[0]) ? 1 : 0;
            // Example: with an open head and count 3 the indexes are 1 and 2. Without an open head
            // they are 0 and 1. Count 1 or less sums nothing.
            for (var i = first; i < list.Count && i < first + count - 1; i++)
            {
                var month = list[i];
                for (var j = 0; j < month.Items.Length; j++)
                {
                    var item = list[i].Items[j];
                    if (item.ID != id)
                    {
                        continue;
                    }

                    totalIn += item.In;
                    totalOut += item.Out;
                }
            }
        } 

        #endregion
    }
}
