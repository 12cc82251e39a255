using System;
using System.Data;
using System.IO;
using System.Net;

public static partial class IpAsnLookup
{
    /// <summary>
    /// Looks the address up in one range table and caches the answer; with a log, the time the
    /// lookup took since started is written to it.
    /// </summary>
    internal static string QueryRangeTable(long ip, DateTime started, string table, TextWriter log)
    {
        var name = QueryRange(ip, table, "as_description");
        LookupCache[ip] = name;
        if (log != null)
        {
            log.WriteLine("{0} found in {1} in {2:0} ms", ip, table, (DateTime.Now - started).TotalMilliseconds);
        }
        return name;
    }

    /// <summary>
    /// One column of the range that holds the address, or null where none does.
    /// </summary>
    internal static string QueryRange(long ip, string table, string column)
    {
        using (var command = CreateCommand("SELECT " + column + " FROM " + table + " WHERE range_start <= @ip AND range_end >= @ip", Database))
        {
            AddParameter(GetParameters(command), "@ip", ip);
            using (var reader = ExecuteReader(command))
            {
                return ReadNext(reader) ? GetStringColumn(reader, 0) : null;
            }
        }
    }
}

/// <summary>
/// Country of an address, from the country column of the same ranges that IpAsnLookup reads.
/// </summary>
internal static class Geo
{
    public static string code(IPAddress ip)
    {
        // The ranges cover IPv4 only
        if (ip.GetAddressBytes().Length != 4)
        {
            return null;
        }
        var number = IpAsnLookup.IpToNumber(ip.ToString());
        var table = IpAsnLookup.FindRangeTable(number);
        if (table == null)
        {
            return null;
        }
        if (IpAsnLookup.Database.State != ConnectionState.Open)
        {
            IpAsnLookup.OpenConnection();
        }
        return IpAsnLookup.QueryRange(number, table, "country_code");
    }
}
