using System;
using System.Linq;
using BrateNix.NetBalancer.Core.Filters;

/// <summary>
/// The traffic filters: kept in the filters file, and loaded into the driver's filter table while
/// filtering is on, with only the filters whose schedule allows them now.
/// </summary>
public static class FilterManager
{
    private static TrafficFilter[] filters = new TrafficFilter[0];
    private static bool active;
    private static string appliedState;

    public static uint? ToNullable(uint value)
    {
        return value;
    }

    public static TrafficFilter[] GetTrafficFilters(IntPtr driver)
    {
        return filters;
    }

    public static void SetTrafficFilters(TrafficFilter[] value, IntPtr driver)
    {
        filters = value ?? new TrafficFilter[0];
        UpdateFilters(driver);
    }

    public static void SetTrafficFiltersActive(bool value)
    {
        active = value;
    }

    /// <summary>A filter's schedule, the list or the on/off state changed since the last load</summary>
    public static bool ShouldUpdateFilters(IntPtr driver)
    {
        return CurrentState() != appliedState;
    }

    /// <summary>Loads the filters that apply now into the driver</summary>
    public static void UpdateFilters(IntPtr driver)
    {
        var current = Current();
        var list = new NativeAdapterApi.AdapterList();
        NativeAdapterApi.EnumAdapters(driver, ref list);
        NativeAdapterApi.SetPacketFilterTable(driver, current.Select(f => new NativeAdapterApi.StaticFilter
        {
            AdapterHandle = f.Adapter.HasValue && f.Adapter.Value < list.Count ? list.Handle[f.Adapter.Value] : IntPtr.Zero,
            Direction = f.Direction,
            Action = f.Action,
            DataLinkFilter = f.EthernetFilter == null ? default(NativeAdapterApi.DataLinkLayerFilter) : f.EthernetFilter.ToDataLinkFilter(),
            TransportFilter = f.TransportFilter == null ? default(NativeAdapterApi.TransportLayerFilter) : f.TransportFilter.ToTransportLayerFilter()
        }).ToArray());
        appliedState = CurrentState();
    }

    public static void LoadFiltersFile(IntPtr driver, string file, bool throwOnError)
    {
        var loaded = DataStorer.Load(file, (TrafficFilter[])null, throwOnError);
        if (loaded != null)
            SetTrafficFilters(loaded, driver);
    }

    /// <summary>With a file, takes its filters; without, writes the filters to the filters file</summary>
    public static void SyncFilters(string file)
    {
        if (file == null)
            DataStorer.SaveToFile(filters, AppConstants.FiltersFilePath);
        else
            filters = DataStorer.Load(file, filters, false) ?? filters;
    }

    /// <summary>What the driver counted for each loaded filter</summary>
    public static FilterStats[] GetFilterStats(IntPtr driver)
    {
        var table = NativeAdapterApi.GetPacketFilterTable(driver);
        return Current().Select((f, i) => new FilterStats
        {
            Id = f.Id,
            Packets = i < table.Length ? table[i].Packets : 0,
            Bytes = i < table.Length ? table[i].Bytes : 0
        }).ToArray();
    }

    private static TrafficFilter[] Current()
    {
        var now = DateTime.Now;
        return active ? filters.Where(f => f.Enabled && IsScheduled(f, now)).ToArray() : new TrafficFilter[0];
    }

    private static string CurrentState()
    {
        return string.Join(",", Current().Select(f => f.Id));
    }

    /// <summary>
    /// Time holds minutes after midnight (start, end; an end before the start runs over
    /// midnight); DayWeek, DayMonth and Month have a flag per day or month.
    /// </summary>
    private static bool IsScheduled(TrafficFilter f, DateTime now)
    {
        var minutes = now.Hour * 60 + now.Minute;
        if (f.Time != null && !(f.Time[1] >= f.Time[0]
                ? minutes >= f.Time[0] && minutes <= f.Time[1]
                : minutes <= f.Time[1] || minutes >= f.Time[0]))
            return false;
        return (f.DayWeek == null || f.DayWeek[(int)now.DayOfWeek])
            && (f.DayMonth == null || f.DayMonth[now.Day - 1])
            && (f.Month == null || f.Month[now.Month - 1]);
    }
}
