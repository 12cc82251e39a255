using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// The reports the clients ask the service for, read from its database.
/// </summary>
public static class ReportQueries
{
    public static Task<List<List<object>>> GetStatsAsync(DateTime startDate, DateTime endDate, TimeUtil.Resolution resolution)
    {
        return Database.QueryTraffic(startDate, endDate, resolution);
    }

    public static Task<List<List<object>>> GetDetailedStatsAsync(DateTime startDate, TimeUtil.Resolution resolution, TimeUtil.DetailsGrouping grouping, int? topEntryCount)
    {
        // The range always ends at the current local time.
        return Database.QueryTraffic(startDate, DateTime.Now, resolution);
    }

    public static Task<List<List<object>>> GetTopEntryStatsAsync(DateTime startDate, DateTime endDate, TimeUtil.TopCategory category, int topEntryCount)
    {
        // A negative topEntryCount wraps to a large value in the uint cast.
        return Database.QueryEvents(startDate, endDate, true, true, true, true, true, (uint)topEntryCount);
    }

    public static Task<List<List<object>>> GetLiveEntryStatsAsync(DateTime startDate, DateTime endDate, bool sortByInDelta, bool sortByInTotal,
        bool sortByOutDelta, bool sortByOutTotal, bool topOnly, uint topEntryCount)
    {
        // Zero is passed as the count whenever topOnly is false.
        return Database.QueryEvents(startDate, endDate, false, true, true, false, false, topOnly ? topEntryCount : 0u);
    }

    public static Task<List<List<object>>> GetProcessesAccessedInternetAsync()
    {
        return Database.GetFileNames();
    }

    public static Task<List<List<object>>> GetProcessesAccessedNetworkAsync()
    {
        return Database.GetIcons();
    }
}
