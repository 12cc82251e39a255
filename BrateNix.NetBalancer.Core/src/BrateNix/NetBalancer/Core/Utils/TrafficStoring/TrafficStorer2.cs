/*
 * Keeps a rolling traffic history in four tiers (seconds, minutes, hours, days), storing each
 * process path once as an integer ID in a shared table. AppendTraffic converts raw items into one
 * per-call sample and puts it at the front of Seconds. Each Store step can then fold the newest
 * entries of its tier into one entry for the next tier, so data cascades from seconds up to days.
 * A single lock guards every public entry point, and the private Store methods rely on being
 * called while it is held. Save and Load write and read the whole object as XML inside a zip
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Ionic.Zip;
using BrateNix.NetBalancer.Core.xc;

namespace BrateNix.NetBalancer.Core.Utils.TrafficStoring
{
  [Serializable]
  [XmlType("TD")]
  public class NormalizedTrafficData
  {
    [XmlArray("I")]
    public NormalizedTrafficItem[] Items { get; set; }

    [XmlElement("Date")]
    public DateTime Date { get; set; }

    /// <summary>
    /// Builds a sample with no items, used by Init to pad the history with blank entries.
    /// </summary>
    public static NormalizedTrafficData GetEmpty(DateTime date)
    {
      var emptyData1 = new NormalizedTrafficData();
      emptyData1.Date = date;
      emptyData1.Items = new NormalizedTrafficItem[0];
      return emptyData1;
    }
  }
  [Serializable]
  public class TrafficItem
  {
    public string Path { get; set; }

    public long In { get; set; }

    public long Out { get; set; }
  }

  [Serializable]
  public class TrafficStorer2
  {
    /// <summary>
    /// Every tier list holds at most this many entries, although the methods below repeat the
    /// literal 1001 instead of using this constant.
    /// </summary>
    private const int ARR_SIZE = 1001;

    [XmlElement("LastMinute")]
    public DateTime LastMinute { get; set; }

    [XmlElement("LastHour")]
    public DateTime LastHour { get; set; }

    [XmlElement("LastDay")]
    public DateTime LastDay { get; set; }

    [XmlArray("Seconds")]
    public List<NormalizedTrafficData> Seconds { get; set; }

    [XmlArray("Minutes")]
    public List<NormalizedTrafficData> Minutes { get; set; }

    [XmlArray("Hours")]
    public List<NormalizedTrafficData> Hours { get; set; }

    [XmlArray("Days")]
    public List<NormalizedTrafficData> Days { get; set; }

    /// <summary>
    /// Maps paths to IDs for every stored sample, so it must be serialized together with the tiers
    /// or the saved IDs could not be resolved back to paths.
    /// </summary>
    [XmlElement("Table")]
    public NormalizedCollection Table { get; set; }

    private readonly object lockObject = new object();

    public TrafficStorer2()
    {
      Seconds = new List<NormalizedTrafficData>(1001);
      Minutes = new List<NormalizedTrafficData>(1001);
      Hours = new List<NormalizedTrafficData>(1001);
      Days = new List<NormalizedTrafficData>(1001);
      Table = new NormalizedCollection();
      LastMinute = DateTime.Now;
      LastHour = DateTime.Now;
      LastDay = DateTime.Now;
    }

    public void AppendTraffic(IEnumerable<TrafficItem> trafficData)
    {
      lock (lockObject)
      {
        var newData1 = new NormalizedTrafficData();
        newData1.Date = DateTime.Now;
        // Normalize registers each path in Table, so new paths get IDs while the lock is held.
        newData1.Items = trafficData.Select(Normalize).ToArray();
        var newData2 = newData1;
        SecondStore(newData2);
      }
    }

    /// <summary>
    /// Each tier list keeps its newest entry at index 0; at 1001 entries the oldest, at the end, is
    /// dropped before the insert, so the count never goes above 1001.
    /// </summary>
    private void SecondStore(NormalizedTrafficData newData)
    {
      if (Seconds.Count >= 1001)
        Seconds.RemoveAt(Seconds.Count - 1);
      Seconds.Insert(0, newData);
      // When aj.b returns true for LastMinute and now, no roll-up happens; otherwise LastMinute is
      // reset and the seconds within the last minute go to the minute tier.
      if (aj.b(LastMinute, DateTime.Now))
        return;
      LastMinute = DateTime.Now;
      var oneMinuteToLeftAjusted = GetOneMinuteToLeftAjusted(Seconds, DateTime.Now.AddMinutes(-1.0));
      MinuteStore(oneMinuteToLeftAjusted);
    }

    /// <summary>
    /// TakeWhile walks from index 0, the newest entry, and stops at the first entry not newer than
    /// toLeft, so only the leading entries inside the window reach r.a.
    /// </summary>
    private NormalizedTrafficData GetOneMinuteToLeftAjusted(IEnumerable<NormalizedTrafficData> currentItems, DateTime toLeft)
    {
      return r.a(currentItems.TakeWhile(d => d.Date > toLeft), DateTime.Now);
    }

    private void MinuteStore(NormalizedTrafficData arg)
    {
      if (Minutes.Count >= 1001)
        Minutes.RemoveAt(Minutes.Count - 1);
      Minutes.Insert(0, arg);
      // Same cascade as SecondStore: aj.a decides whether the last hour of minute entries is
      // passed up to HourStore.
      if (aj.a(LastHour, DateTime.Now))
        return;
      LastHour = DateTime.Now;
      var oneDayThenminuteBackConcat = GetOneMinuteToLeftAjusted(Minutes, DateTime.Now.AddHours(-1.0));
      HourStore(oneDayThenminuteBackConcat);
    }
    private void HourStore(NormalizedTrafficData arg)
    {
      if (Hours.Count >= 1001)
        Hours.RemoveAt(Hours.Count - 1);
      Hours.Insert(0, arg);
      // The day roll-up fires only when today's calendar date differs from LastDay's, not after a
      // full 24 hours.
      if (!(LastDay.Date != DateTime.Now.Date))
        return;
      LastDay = DateTime.Now;
      var oneWeekThenminuteBackConcat = GetOneMinuteToLeftAjusted(Hours, DateTime.Now.AddDays(-1.0));
      DayStore(oneWeekThenminuteBackConcat);
    }


    private void DayStore(NormalizedTrafficData arg)
    {
      if (Days.Count >= 1001)
        Days.RemoveAt(Days.Count - 1);
      Days.Insert(0, arg);
    }

    public TrafficData[] Get(Details detailsMode, int itemCount)
    {
      lock (lockObject)
      {
        IEnumerable<NormalizedTrafficData> source;
        switch (detailsMode)
        {
          case Details.Seconds:
            source = Seconds;
            break;
          case Details.Minutes:
            source = Minutes;
            break;
          case Details.Hours:
            source = Hours;
            break;
          default:
            source = Days;
            break;
        }
        // Entries come back newest first, and Take caps them at itemCount; a count of zero or less
        // yields an empty array.
        var array = source.Select(Denormalize).Take(itemCount).ToArray();
        return array;
      }
    }

    public void Save(string fileName)
    {
      var serializer=new XmlSerializer(typeof(TrafficStorer2));
      var zipOutputStream = new ZipOutputStream(fileName);
      try
      {
        Monitor.Enter(lockObject);
        try
        {
          // The serializer writes into the zip entry opened here, so this call has to come before
          // Serialize.
          zipOutputStream.PutNextEntry("");
          serializer.Serialize(zipOutputStream, this);
        }
        finally { Monitor.Exit(lockObject); }
      }
      finally
      {
        if (zipOutputStream != null)
          zipOutputStream.Dispose();
      }
    }

    public static TrafficStorer2 Load(string fileName)
    {
      TrafficStorer2 trafficStorer2;
      try
      {
        // A missing file and any failure while reading both give a fresh empty storer, so callers
        // always get an instance back.
        if (System.IO.File.Exists(fileName))
        {
          var xmlSerializer = new XmlSerializer(typeof(TrafficStorer2));
          var zipInputStream = new ZipInputStream(fileName);
          try
          {
            zipInputStream.GetNextEntry();
            var fromFile = (TrafficStorer2)xmlSerializer.Deserialize(zipInputStream);
            // The gap between now and the newest saved second is filled with empty samples so the
            // timeline has no hole.
            if (fromFile.Seconds.Count > 0)
              fromFile.Init(DateTime.Now - fromFile.Seconds[0].Date);
            trafficStorer2 = fromFile;
          }
          finally
          {
            if (zipInputStream != null)
              zipInputStream.Dispose();
          }
        }
        else
          trafficStorer2 = new TrafficStorer2();
      }
      catch (Exception ex)
      {
        ii.c(ex);
        trafficStorer2 = new TrafficStorer2();
      }
      return trafficStorer2;
    }

    /// <summary>
    /// Pads each tier with blank samples for a gap. For a 30-second gap num is 30 and the loop
    /// inserts samples dated 30 down to 1 second ago; as each goes to the front, the newest ends
    /// first. Calls go through the Store methods, so roll-ups can run too.
    /// </summary>
    private void Init(TimeSpan ds)
    {
      lock (lockObject)
      {
        var num = ds.TotalSeconds < 1001.0 ? ds.TotalSeconds : 1001.0;
        for (var index = 0; index < ds.TotalSeconds && index < 1001; ++index)
        {
          var now = DateTime.Now;
          SecondStore(NormalizedTrafficData.GetEmpty(now.AddSeconds(index - num)));
        }
        // Gaps no longer than 1001 seconds fit in the seconds tier alone; longer ones continue to
        // the coarser tiers.
        if (!(ds.TotalSeconds > 1001.0))
          return;

        num = ds.TotalMinutes < 1001.0 ? ds.TotalMinutes : 1001.0;
        ds = ds.Subtract(new TimeSpan(0, 0, 0, 1001));
        for (var index = 0; index < ds.TotalMinutes && index < 1001; ++index)
        {
          var now = DateTime.Now;
          MinuteStore(NormalizedTrafficData.GetEmpty(now.AddMinutes(index - num)));
        }
        if (!(ds.TotalMinutes > 1001.0))
          return;

        num = ds.TotalHours < 1001.0 ? ds.TotalHours : 1001.0;
        ds = ds.Subtract(new TimeSpan(0, 0, 1001, 0));
        for (var index = 0; index < ds.TotalHours && index < 1001; ++index)
        {
          var now = DateTime.Now;
          HourStore(NormalizedTrafficData.GetEmpty(now.AddHours(index - num)));
        }
        if (!(ds.TotalHours > 1001.0))
          return;

        num = ds.TotalDays < 1001.0 ? ds.TotalDays : 1001.0;
        ds = ds.Subtract(new TimeSpan(0, 1001, 0, 0));
        for (var index = 0; index < ds.TotalDays && index < 1001; ++index)
        {
          var now = DateTime.Now;
          DayStore(NormalizedTrafficData.GetEmpty(now.AddDays(index - num)));
        }
      }
    }

    public void Flush()
    {
      lock (lockObject)
      {
        // Table is cleared, but its Max counter is not, so paths added later get IDs that continue
        // from the old counter.
        LastDay = LastHour = LastMinute = DateTime.Now;
        this.Table.Clear();
        Seconds.Clear();
        Minutes.Clear();
        Hours.Clear();
        Days.Clear();
      }
    }

    private NormalizedTrafficItem Normalize(TrafficItem item)
    {
      var normalizedTrafficItem = new NormalizedTrafficItem();
      normalizedTrafficItem.Process = Table.Add(item.Path);
      normalizedTrafficItem.In = item.In;
      normalizedTrafficItem.Out = item.Out;
      return normalizedTrafficItem;
    }

    private TrafficData Denormalize(NormalizedTrafficData normalizedData)
    {
      return new TrafficData(normalizedData, Table);
    }
  }
  [Serializable]
  [XmlType("TI")]
  public class NormalizedTrafficItem
  {
    [XmlElement("P")]
    public int Process { get; set; }

    [XmlElement("I")]
    public long In { get; set; }

    [XmlElement("O")]
    public long Out { get; set; }
  }

  [Serializable]
  public class NormalizedCollection
  {
    /// <summary>
    /// Not serialized itself; its contents travel through the Records property and Max.
    /// </summary>
    private readonly Dictionary<string, int> collection;

    [XmlElement("Max")]
    public int Max { get; set; }

    public NormalizedCollection()
    {
      collection = new Dictionary<string, int>();
    }

    /// <summary>
    /// Returns the existing ID for a known path, or gives out Max and then increments it. Starting
    /// empty, Add("a") returns 0, Add("b") returns 1, and a repeated Add("a") returns 0 again.
    /// </summary>
    public int Add(string path)
    {
      int num;
      if (collection.TryGetValue(path, out num))
        return num;
      num = Max;
      collection[path] = (Max++);
      return num;
    }

    /// <summary>
    /// Looks up by value with a linear scan, so cost grows with the number of paths; an ID with no
    /// match gets a fixed fallback string.
    /// </summary>
    public string GetPath(int process)
    {
      foreach (var keyValuePair in collection)
      {
        if (keyValuePair.Value == process)
          return keyValuePair.Key;
      }
      return "";
    }

    [XmlArray("Records")]
    public CollPair[] Records
    {
      get
      {
        var collPairList = new List<CollPair>();
        foreach (var keyValuePair in collection)
          collPairList.Add(new CollPair() { ID = keyValuePair.Value, Name = keyValuePair.Key });
        return collPairList.ToArray();
      }
      set
      {
        // The setter replaces the whole map; duplicate names make Dictionary.Add throw. Max ends
        // one past the highest ID seen, so IDs 0 and 3 leave Max at 4 and new paths cannot
        // collide.
        collection.Clear();
        if (value == null)
          return;
        if (value.Length <= 0)
          return;
        var pairArray = value;
        var index = 0;
        while (index < pairArray.Length)
        {
          var collPair = pairArray[index];
          collection.Add(collPair.Name, collPair.ID);
          if (Max < collPair.ID)
            Max = collPair.ID;
          checked { ++index; }
        }
        Max = Max + 1;
      }
    }

    public void Dump()
    {
      foreach (var keyValuePair in collection)
         Console.WriteLine("{0}: {1}", keyValuePair.Value, keyValuePair.Key);
    }

    public void Clear()
    {
      collection.Clear();
    }

    [Serializable]
    [XmlType("C")]
    public class CollPair
    {
      [XmlElement("I")]
      public int ID { get; set; }

      [XmlElement("N")]
      public string Name { get; set; }
    }
  }
  [Serializable]
  public class TrafficData
  {
    public TrafficItem[] Items { get; set; }

    public DateTime Date { get; set; }

    public TrafficData()
    {
    }

    /// <summary>
    /// Resolves each item's process ID through the given table, so it must be the table that
    /// produced the IDs.
    /// </summary>
    public TrafficData(NormalizedTrafficData data, NormalizedCollection collection)
    {
      Items = data.Items.Select(r =>
      {
          var trafficItem = new TrafficItem();
          trafficItem.Path = collection.GetPath(r.Process);
          trafficItem.In = r.In;
          trafficItem.Out = r.Out;
          return trafficItem;
        }
      ).ToArray();
      Date = data.Date;
    }
  }
}
