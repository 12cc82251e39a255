/*
 * Maps a dotted IPv4 string to a result string: it turns the address into a number, finds which of
 * a fixed list of numeric ranges holds it, and queries the SQLite table named by that range.
 * LookupAsn is the entry point. It returns null for blank input, answers from a shared concurrent
 * cache when the number is already a key, and otherwise calls ResolveIp, which picks the table
 * through FindRangeTable and passes the query to QueryRangeTable. AsnData holds all shared state,
 * built once by its static constructor: the cache, the database path and connection, and the range
 * list. That constructor only creates the connection; OpenConnection opens it.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.IO;
using System.Data.Common;
using System.Data.SQLite;
using System.Collections.Concurrent;
using System.Reflection;

public static partial class IpAsnLookup
{
    /// <summary>
    /// Splits on '.' and parses each part with byte.Parse, so a part that is not a number, or is
    /// above 255, throws. The result has one byte per part, whatever the count.
    /// </summary>
    internal static byte[] ParseAddressBytes(string ip)
    {
        var array = SplitString(ip, new char[]{'.'});
        if (array == null)
            throw CreateArgumentNullException("array");

        var bytes = new byte[array.Length];
        for(var i = 0; i < bytes.Length; i++) {
            bytes[i] = byte.Parse(array[i]);
        }
        return bytes;
    }

    internal static long IpToNumber(string ip)
    {
        var ipBytes = ParseAddressBytes(ip);
        // Each byte is cast through uint to long before shifting, so a first byte of 128 or more
        // gives a positive value and not a negative int.
        return 0L | ((long)(uint)ipBytes[0] << 24) | ((long)(uint)ipBytes[1] << 16)
                  | ((long)(uint)ipBytes[2] << 8) | (uint)ipBytes[3];
    }

    /// <summary>
    /// Keyed by the numeric address from IpToNumber, so different spellings that parse to the same
    /// number share one entry.
    /// </summary>
    internal static ConcurrentDictionary<long, string> LookupCache
    {
        get
        {
            return AsnData.ResultCache;
        }
    }

    internal static string BaseDirectory
    {
        get
        {
            return AsnData.BaseDirectory;
        }
    }

    internal static string ConnectionString
    {
        get
        {
            return AsnData.ConnectionString;
        }
    }

    internal static SQLiteConnection Database
    {
        get
        {
            return AsnData.Connection;
        }
    }

    /// <summary>
    /// AsnData's constructor creates the shared connection but does not open it, so this must run
    /// before any query uses Database.
    /// </summary>
    public static void OpenConnection()
    {
        Database.Open();
    }

    internal static FSharpList<Tuple<long, long, string>> IpRanges
    {
        get
        {
            return AsnData.IpRanges;
        }
    }

    internal static string FindRangeTable(long ip)
    {
        var option = ListModule.TryFind<Tuple<long, long, string>>(
                        new IpRangeMatcher(ip),
                        IpRanges);
        if (option != null)
        {
            return option.Value.Item3;
        }
        return null;
    }

    internal static string ResolveIp(long ip)
    {
        string name;
        try
        {
            // The time is read before the range search and passed unchanged to QueryRangeTable.
            var dateTime = DateTime.Now;
            var database = FindRangeTable(ip);
            // No range matched, so the database is not queried and the result is null.
            if (IsEqual(database, null))
            {
                name = null;
            }
            else
            {
                name = QueryRangeTable(ip, dateTime, database, null);
            }
        }
        catch (Exception)
        {
            // Any failure, including a missing database file, leaves no cache entry for this
            // address, so a later call runs the query again.
            string cached;
            LookupCache.TryRemove(ip, out cached);
            name = null;
        }
        return name;
    }

    /// <summary>
    /// Parse errors from IpToNumber are not caught here and reach the caller; only failures inside
    /// ResolveIp are turned into null.
    /// </summary>
    public static string LookupAsn(string ip)
    {
        if (IsBlank(ip))
        {
            return null;
        }
        var n = IpToNumber(ip);
        string name;
        // A cached null still makes TryGetValue return true, so an address with a cached null
        // result returns null here without a new lookup.
        if (LookupCache.TryGetValue(n, out name))
        {
            return name;
        }
        // On a cache miss the result comes straight from ResolveIp. Nothing shown here stores it
        // in the cache.
        return ResolveIp(n);
    }

    /// <summary>
    /// The methods from here to the end of the class are one-line pass-throughs to the framework or
    /// SQLite calls they wrap.
    /// </summary>
    internal static string[] SplitString(string text, char[] separators)
    {
        return text.Split(separators);
    }

    internal static ArgumentNullException CreateArgumentNullException(string paramName)
    {
        return new ArgumentNullException(paramName);
    }

    internal static SQLiteCommand CreateCommand(string query, SQLiteConnection connection)
    {
        return new SQLiteCommand(query, connection);
    }

    internal static SQLiteParameterCollection GetParameters(SQLiteCommand command)
    {
        return command.Parameters;
    }

    internal static SQLiteParameter AddParameter(SQLiteParameterCollection parameters, string name, object value)
    {
        return parameters.AddWithValue(name, value);
    }

    internal static SQLiteDataReader ExecuteReader(SQLiteCommand command)
    {
        return command.ExecuteReader();
    }

    internal static bool ReadNext(DbDataReader reader)
    {
        return reader.Read();
    }

    internal static long GetLongColumn(DbDataReader reader, int index)
    {
        return reader.GetInt64(index);
    }

    internal static string GetStringColumn(DbDataReader reader, int index)
    {
        return reader.GetString(index);
    }

    internal static TextWriter GetConsoleWriter()
    {
        return Console.Out;
    }

    /// <summary>
    /// string.Equals is ordinal and returns true when both arguments are null. ResolveIp uses this
    /// to test for a missing table name.
    /// </summary>
    internal static bool IsEqual(string first, string second)
    {
        return string.Equals(first, second);
    }

    /// <summary>
    /// True for null, empty, or whitespace-only text.
    /// </summary>
    internal static bool IsBlank(string text)
    {
        return string.IsNullOrWhiteSpace(text);
    }

    /// <summary>
    /// Wraps ip as an F# function value so it can be passed to ListModule.TryFind as its predicate.
    /// </summary>
    internal sealed class IpRangeMatcher : FSharpFunc<Tuple<long, long, string>, bool>
    {
        private readonly long ip;

        public IpRangeMatcher(long ip)
        {
            this.ip = ip;
        }

        public override bool Invoke(Tuple<long, long, string> range)
        {
            return range.Item1 <= ip && ip <= range.Item2;
        }
    }
}

/// <summary>
/// Every field is assigned once in the static constructor, and later reads share those instances
/// across threads.
/// </summary>
internal static class AsnData
{
    /// <summary>
    /// A ConcurrentDictionary, so lookups and removals from several threads need no extra locking.
    /// </summary>
    internal static readonly ConcurrentDictionary<long, string> ResultCache;
    internal static readonly string BaseDirectory;
    internal static readonly string ConnectionString;
    internal static readonly SQLiteConnection Connection;
    internal static readonly FSharpList<Tuple<long, long, string>> IpRanges;

    /// <summary>
    /// The order of these assignments matters. ConnectionString reads BaseDirectory back through
    /// IpAsnLookup, and Connection reads ConnectionString, while this constructor is still running.
    /// A field read before its assignment would still be null. Any exception thrown here reaches
    /// callers as a TypeInitializationException on the first use of AsnData.
    /// </summary>
    static AsnData()
    {
        ResultCache = new ConcurrentDictionary<long, string>();
        // The database is found relative to the folder of the entry assembly's file, not the
        // current working directory.
        BaseDirectory = GetDirectoryPath(GetLocation(GetEntryAssembly()));
        // For example, a base directory of C:\App gives "Data
        // Source=C:\App\Geo\ip2asn.db;Version=3;". The separators are hard-coded backslashes.
        ConnectionString = JoinConnectionText("Data Source=", IpAsnLookup.BaseDirectory, "\\Geo\\ip2asn.db;Version=3;");
        Connection = CreateConnection(IpAsnLookup.ConnectionString);
        // The list has 100 ranges in ascending order of start value, each naming its own table, so
        // a lookup tests at most 100 ranges one after another. An address above the last range's
        // end, 3758096127, matches none of them.
        IpRanges = ListModule.OfArray(new[]
        {
            Tuple.Create(16777216L, 54525951L, "ip_to_asn_1"),
            Tuple.Create(54525952L, 91619327L, "ip_to_asn_2"),
            Tuple.Create(91619328L, 130147839L, "ip_to_asn_3"),
            Tuple.Create(130147840L, 184549375L, "ip_to_asn_4"),
            Tuple.Create(184549376L, 203861247L, "ip_to_asn_5"),
            Tuple.Create(203861248L, 241296639L, "ip_to_asn_6"),
            Tuple.Create(241296640L, 279052287L, "ip_to_asn_7"),
            Tuple.Create(279052288L, 316145663L, "ip_to_asn_8"),
            Tuple.Create(316145664L, 353830143L, "ip_to_asn_9"),
            Tuple.Create(353830144L, 390909439L, "ip_to_asn_10"),
            Tuple.Create(390909440L, 436207615L, "ip_to_asn_11"),
            Tuple.Create(436207616L, 467664895L, "ip_to_asn_12"),
            Tuple.Create(467664896L, 520093695L, "ip_to_asn_13"),
            Tuple.Create(520093696L, 540671999L, "ip_to_asn_14"),
            Tuple.Create(540672000L, 578027519L, "ip_to_asn_15"),
            Tuple.Create(578027520L, 616428799L, "ip_to_asn_16"),
            Tuple.Create(616428800L, 654311423L, "ip_to_asn_17"),
            Tuple.Create(652879616L, 690339839L, "ip_to_asn_18"),
            Tuple.Create(690339840L, 727711743L, "ip_to_asn_19"),
            Tuple.Create(727711744L, 765041663L, "ip_to_asn_20"),
            Tuple.Create(765041664L, 802455551L, "ip_to_asn_21"),
            Tuple.Create(802455552L, 839909375L, "ip_to_asn_22"),
            Tuple.Create(839909376L, 877658111L, "ip_to_asn_23"),
            Tuple.Create(877658112L, 915406847L, "ip_to_asn_24"),
            Tuple.Create(915406848L, 954925055L, "ip_to_asn_25"),
            Tuple.Create(954925056L, 989524223L, "ip_to_asn_26"),
            Tuple.Create(989524224L, 1027080191L, "ip_to_asn_27"),
            Tuple.Create(1027080192L, 1064368383L, "ip_to_asn_28"),
            Tuple.Create(1064368384L, 1101763071L, "ip_to_asn_29"),
            Tuple.Create(1101763072L, 1139172863L, "ip_to_asn_30"),
            Tuple.Create(1139172864L, 1176600575L, "ip_to_asn_31"),
            Tuple.Create(1176600576L, 1214021631L, "ip_to_asn_32"),
            Tuple.Create(1214021632L, 1251999743L, "ip_to_asn_33"),
            Tuple.Create(1251999744L, 1288896511L, "ip_to_asn_34"),
            Tuple.Create(1288896512L, 1327661055L, "ip_to_asn_35"),
            Tuple.Create(1327661056L, 1363673087L, "ip_to_asn_36"),
            Tuple.Create(1363673088L, 1401094143L, "ip_to_asn_37"),
            Tuple.Create(1401094144L, 1438515199L, "ip_to_asn_38"),
            Tuple.Create(1438515200L, 1475895295L, "ip_to_asn_39"),
            Tuple.Create(1475895296L, 1514143743L, "ip_to_asn_40"),
            Tuple.Create(1514143744L, 1550843903L, "ip_to_asn_41"),
            Tuple.Create(1550843904L, 1588133887L, "ip_to_asn_42"),
            Tuple.Create(1588133888L, 1625571327L, "ip_to_asn_43"),
            Tuple.Create(1625571328L, 1665908735L, "ip_to_asn_44"),
            Tuple.Create(1665908736L, 1700462591L, "ip_to_asn_45"),
            Tuple.Create(1700462592L, 1737783807L, "ip_to_asn_46"),
            Tuple.Create(1737783808L, 1775239167L, "ip_to_asn_47"),
            Tuple.Create(1775239168L, 1812627455L, "ip_to_asn_48"),
            Tuple.Create(1812627456L, 1850212351L, "ip_to_asn_49"),
            Tuple.Create(1850212352L, 1887436799L, "ip_to_asn_50"),
            Tuple.Create(1887436800L, 1925185535L, "ip_to_asn_51"),
            Tuple.Create(1925185536L, 1962278911L, "ip_to_asn_52"),
            Tuple.Create(1962278912L, 2000158719L, "ip_to_asn_53"),
            Tuple.Create(2000158720L, 2037383167L, "ip_to_asn_54"),
            Tuple.Create(2037383168L, 2074574847L, "ip_to_asn_55"),
            Tuple.Create(2074574848L, 2112044031L, "ip_to_asn_56"),
            Tuple.Create(2112044032L, 2149384191L, "ip_to_asn_57"),
            Tuple.Create(2149384192L, 2186805247L, "ip_to_asn_58"),
            Tuple.Create(2186805248L, 2224160767L, "ip_to_asn_59"),
            Tuple.Create(2224160768L, 2261569535L, "ip_to_asn_60"),
            Tuple.Create(2261569536L, 2299002879L, "ip_to_asn_61"),
            Tuple.Create(2299002880L, 2336423935L, "ip_to_asn_62"),
            Tuple.Create(2336423936L, 2373828607L, "ip_to_asn_63"),
            Tuple.Create(2373828608L, 2411342847L, "ip_to_asn_64"),
            Tuple.Create(2411342848L, 2448680959L, "ip_to_asn_65"),
            Tuple.Create(2448680960L, 2486173695L, "ip_to_asn_66"),
            Tuple.Create(2486173696L, 2523463679L, "ip_to_asn_67"),
            Tuple.Create(2523463680L, 2560884735L, "ip_to_asn_68"),
            Tuple.Create(2560884736L, 2598305791L, "ip_to_asn_69"),
            Tuple.Create(2598297600L, 2635705343L, "ip_to_asn_70"),
            Tuple.Create(2635705344L, 2673147903L, "ip_to_asn_71"),
            Tuple.Create(2673147904L, 2710568959L, "ip_to_asn_72"),
            Tuple.Create(2710568960L, 2747962623L, "ip_to_asn_73"),
            Tuple.Create(2747962624L, 2785542143L, "ip_to_asn_74"),
            Tuple.Create(2785542144L, 2822766591L, "ip_to_asn_75"),
            Tuple.Create(2822766592L, 2860186111L, "ip_to_asn_76"),
            Tuple.Create(2860186112L, 2898264063L, "ip_to_asn_77"),
            Tuple.Create(2898264064L, 2935029759L, "ip_to_asn_78"),
            Tuple.Create(2935029760L, 2972427007L, "ip_to_asn_79"),
            Tuple.Create(2972427008L, 3009937407L, "ip_to_asn_80"),
            Tuple.Create(3009937408L, 3047423999L, "ip_to_asn_81"),
            Tuple.Create(3047424000L, 3084669951L, "ip_to_asn_82"),
            Tuple.Create(3084669952L, 3122135039L, "ip_to_asn_83"),
            Tuple.Create(3122135040L, 3159621631L, "ip_to_asn_84"),
            Tuple.Create(3159621632L, 3196902143L, "ip_to_asn_85"),
            Tuple.Create(3196902144L, 3234312703L, "ip_to_asn_86"),
            Tuple.Create(3234312704L, 3271725567L, "ip_to_asn_87"),
            Tuple.Create(3271725568L, 3309305855L, "ip_to_asn_88"),
            Tuple.Create(3309305856L, 3346550783L, "ip_to_asn_89"),
            Tuple.Create(3346550784L, 3384147967L, "ip_to_asn_90"),
            Tuple.Create(3384147968L, 3421381631L, "ip_to_asn_91"),
            Tuple.Create(3421381632L, 3458791423L, "ip_to_asn_92"),
            Tuple.Create(3458791424L, 3496203519L, "ip_to_asn_93"),
            Tuple.Create(3496203520L, 3533619199L, "ip_to_asn_94"),
            Tuple.Create(3533619200L, 3571056639L, "ip_to_asn_95"),
            Tuple.Create(3571056640L, 3611361279L, "ip_to_asn_96"),
            Tuple.Create(3611361280L, 3645856511L, "ip_to_asn_97"),
            Tuple.Create(3645856512L, 3683280383L, "ip_to_asn_98"),
            Tuple.Create(3683280384L, 3720827391L, "ip_to_asn_99"),
            Tuple.Create(3720827392L, 3758096127L, "ip_to_asn_100"),
        });
    }

    internal static Assembly GetEntryAssembly()
    {
        return Assembly.GetEntryAssembly();
    }

    internal static string GetLocation(Assembly assembly)
    {
        return assembly.Location;
    }

    internal static string GetDirectoryPath(string path)
    {
        return Path.GetDirectoryName(path);
    }

    internal static string JoinConnectionText(string prefix, string directory, string suffix)
    {
        return prefix + directory + suffix;
    }

    internal static SQLiteConnection CreateConnection(string connectionString)
    {
        return new SQLiteConnection(connectionString);
    }
}
