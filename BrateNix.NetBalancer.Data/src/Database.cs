/*
 * Records and reads network activity: executables, processes, connections, traffic, sessions,
 * telemetry and settings. Each call turns its arguments into an ordered object list and hands it
 * to SqlExecutor with a command identifier. Writes return the Task<int> from SqlExecutor.Enqueue;
 * reads start SqlExecutor.QueryRowsAsync as a task of rows. Before queuing, DateTimes go through
 * TimeUtil.ToUnix, blank optional strings become null and IP endpoints become raw address bytes
 * plus a port. The session start is shared state held in LoggerHolder.EventSequence, so
 * SetSessionStart has to run before AddProcess and AddTelemetry for their rows to carry the
 * current session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Globalization;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

public static partial class Database {
    /// <summary>
    /// The session start has no field of its own here: it lives in LoggerHolder.EventSequence, so
    /// anything else that writes that property changes the value AddProcess and AddTelemetry stamp
    /// onto new rows.
    /// </summary>
    public static long SessionStart {
        get {
            return LoggerHolder.EventSequence;
        }
        set {
            LoggerHolder.EventSequence = value;
        }
    }
    /// <summary>
    /// NLog logger held by LoggerHolder; LogException writes to it.
    /// </summary>
    internal static NLog.Logger Logger {
        get {
            return LoggerHolder.Log;
        }
    }
    /// <summary>
    /// Stores the start in the same Unix form as every other timestamp column. Rows queued before
    /// this call carry whatever value EventSequence held then, because AddProcess and AddTelemetry
    /// read SessionStart when they are called, not when the command runs.
    /// </summary>
    public static void SetSessionStart(DateTime startedAt) {
        SessionStart = TimeUtil.ToUnix(startedAt);
    }
    /// <summary>
    /// The object list is positional, so its order has to match the parameter order of the command
    /// text in SqlExecutor, not the order of this method's parameters.
    /// </summary>
    public static Task<int> AddIcon(string id, byte[] body) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.InsertIcon, ListModule.OfArray(new object[] {id, body}));
    }
    public static Task<int> AddUser(string id, string name) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.InsertUser, ListModule.OfArray(new object[] {id, name}));
    }
    /// <summary>
    /// The list order differs from the parameter order: icon moves to the end, and fileName and
    /// path come first. Keep the two in step when adding a column.
    /// </summary>
    public static Task<int> AddExecutable(string fileName, string icon, string path, DateTime createdAt, DateTime modifiedAt, string description, string version, long size, string company, string owner) {
        var command = SqlExecutor.SqlCommand.InsertExecutable;
        var created = TimeUtil.ToUnix(createdAt);
        var modified = TimeUtil.ToUnix(modifiedAt);
        string descriptionValue;
        // Whitespace-only or empty descriptions and companies are sent as null, so "", "  " and
        // null all reach the command the same way. version and owner are sent unchanged.
        if (IsBlank(description)) {
            descriptionValue = null;
        }
        else {
            descriptionValue = description;
        }
        string companyValue;
        if (IsBlank(company)) {
            companyValue = null;
        }
        else {
            companyValue = company;
        }
        return SqlExecutor.Enqueue(command, ListModule.OfArray(new object[] {fileName, path, created, modified, descriptionValue, version, size, companyValue, owner, icon}));
    }
    /// <summary>
    /// The current SessionStart is appended as the last value, tying the process row to the session
    /// active at call time.
    /// </summary>
    public static Task<int> AddProcess(long pid, string executable, string user, string arguments, DateTime executableModified, DateTime startedAt, DateTime stoppedAt) {
        var started = TimeUtil.ToUnix(startedAt);
        var stopped = TimeUtil.ToUnix(stoppedAt);
        var modified = TimeUtil.ToUnix(executableModified);
        var command = SqlExecutor.SqlCommand.InsertProcess;
        string argumentsValue;
        if (IsBlank(arguments)) {
            argumentsValue = null;
        }
        else {
            argumentsValue = arguments;
        }
        return SqlExecutor.Enqueue(command, ListModule.OfArray(new object[] {pid, modified, executable, started, stopped, user, argumentsValue, SessionStart}));
    }
    /// <summary>
    /// Takes the three values in method order: pid first, then the Unix start and stop times.
    /// </summary>
    public static Task<int> UpdateProcess(long pid, DateTime startedAt, DateTime stoppedAt) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.UpdateProcess, ListModule.OfArray(new object[] {pid, TimeUtil.ToUnix(startedAt), TimeUtil.ToUnix(stoppedAt)}));
    }
    /// <summary>
    /// Only description is blanked to null; name, mac and the other values are passed as given.
    /// guid stays a Guid object in the list.
    /// </summary>
    public static Task<int> AddAdapter(string id, string name, int type, string mac, int index, Guid guid, string description, DateTime detectedAt) {
        var command = SqlExecutor.SqlCommand.InsertAdapter;
        string descriptionValue;
        if (IsBlank(description)) {
            descriptionValue = null;
        }
        else {
            descriptionValue = description;
        }
        return SqlExecutor.Enqueue(command, ListModule.OfArray(new object[] {id, name, type, mac, index, guid, descriptionValue, TimeUtil.ToUnix(detectedAt)}));
    }
    public static Task<int> AddSession(DateTime startedAt, string user) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.InsertSession, ListModule.OfArray(new object[] {TimeUtil.ToUnix(startedAt), user}));
    }
    /// <summary>
    /// The list puts the stop time first and the start time second, the reverse of the parameter
    /// order, to match the command's placeholders; swapping them here would write the wrong column.
    /// </summary>
    public static Task<int> UpdateSession(DateTime startedAt, DateTime stoppedAt) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.UpdateSession, ListModule.OfArray(new object[] {TimeUtil.ToUnix(stoppedAt), TimeUtil.ToUnix(startedAt)}));
    }
    public static Task<int> AddConnection(Guid id, long processId, DateTime startedAt, int protocol, string adapter, int state, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, DateTime stoppedAt, string user) {
        byte[] localAddress = null;
        int? localPort = null;
        if (localEndPoint != null) {
            localAddress = GetAddressBytes(GetAddress(localEndPoint));
            localPort = GetPort(localEndPoint);
        }
        byte[] remoteAddress = null;
        int? remotePort = null;
        if (remoteEndPoint != null) {
            remoteAddress = GetAddressBytes(GetAddress(remoteEndPoint));
            remotePort = GetPort(remoteEndPoint);
        }
        // The list starts with protocol, adapter and state, ahead of id, which is the command's
        // expected order, not the method's.
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.InsertConnection, ListModule.OfArray(new object[] {protocol, adapter, state, id, processId, TimeUtil.ToUnix(startedAt), localAddress, localPort, remoteAddress, remotePort, TimeUtil.ToUnix(stoppedAt), user}));
    }
    /// <summary>
    /// Takes no parameters, so it queues an empty F# list.
    /// </summary>
    public static Task<int> PruneEmptyConnections() {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.PruneEmptyConnections, FSharpList<object>.Empty);
    }
    public static Task<int> StopConnection(Guid id, DateTime stoppedAt) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.StopConnection, ListModule.OfArray(new object[] {id, TimeUtil.ToUnix(stoppedAt)}));
    }
    public static Task<int> UpdateConnectionAdapter(Guid id, string adapter) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.UpdateConnectionAdapter, ListModule.OfArray(new object[] {id, adapter}));
    }
    /// <summary>
    /// Values are queued in the same order as the parameters. protocol, up, down and packets keep
    /// their unsigned types in the list.
    /// </summary>
    public static Task<int> AddTraffic(string adapter, Guid connectionId, ushort protocol, string direction, int pid, DateTime at, uint up, uint down, uint packets) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.InsertTraffic, ListModule.OfArray(new object[] {adapter, connectionId, protocol, direction, pid, TimeUtil.ToUnix(at), up, down, packets}));
    }
    /// <summary>
    /// The category comes from the union case tag: tags 1 to 4 map to UI, User, Settings and Error,
    /// and any other tag, including 0, is recorded as "Service". The timestamp is taken from
    /// DateTime.Now at call time rather than passed in.
    /// </summary>
    internal static Task<int> AddTelemetry(TimeUtil.TelemetryType type, string name, string value) {
        string category;
        switch (type.Tag) {
            case 1:
                category = "UI";
                break;
            case 2:
                category = "User";
                break;
            case 3:
                category = "Settings";
                break;
            case 4:
                category = "Error";
                break;
            default:
                category = "Service";
                break;
        }
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.InsertTelemetry, ListModule.OfArray(new object[] {TimeUtil.ToUnix(DateTime.Now), category, name, value, SessionStart}));
    }
    public static Task<int> SaveSetting<T0>(string name, T0 value) {
        // Saving "db_flush_interval" also updates SqlExecutor.ThrottleSeconds right away, so the new
        // interval applies without rereading settings. The value must be convertible to int:
        // Convert.ChangeType throws for values it cannot convert, and in that case the setting is
        // not written.
        if (AreEqual(name, "db_flush_interval")) {
            // Boxed so Convert.ChangeType can take any T0. For example, a string "30" or a long 30
            // both become the int 30. The throttle changes at this call, before the setting row is
            // even queued.
            object boxed = value;
            var intType = ToType(typeof(int).TypeHandle);
            var targetType = IsGeneric(intType) ? GetGenericDefinition(intType) : intType;
            SqlExecutor.ThrottleSeconds = (int)ConvertValue(boxed, targetType);
        }
        // The value is stored as passed, not in its converted int form.
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.InsertSetting, ListModule.OfArray(new object[] {name, value}));
    }
    public static Task<int> ResetSettings() {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.ResetSettings, FSharpList<object>.Empty);
    }
    /// <summary>
    /// The error is logged right away, when this method is called, not when the returned async
    /// runs. The async it returns yields an empty event sequence built through EmptyEventsBody.
    /// </summary>
    internal static FSharpAsync<IEnumerable<Tuple<string, object>>> LogException(Exception error) {
        LogError(Logger, error);
        var events = SeqModule.Empty<Tuple<string, object>>();
        return AsyncPrimitives.MakeAsync<IEnumerable<Tuple<string, object>>>(new EmptyEventsBody(events));
    }
    /// <summary>
    /// Delay defers the work: EventsFactory.Instance is only invoked when the returned async is
    /// started, so building this value has no effect by itself.
    /// </summary>
    public static FSharpAsync<IEnumerable<Tuple<string, object>>> GetEvents() {
        return GetAsyncBuilder().Delay<IEnumerable<Tuple<string, object>>>(EventsFactory.Instance);
    }
    /// <summary>
    /// The cutoff is now minus age in Unix time. With age 86400, only traffic older than one day
    /// before the call qualifies. interval is passed through unchanged as the first parameter.
    /// </summary>
    public static Task<int> AggregateOldTraffic(long interval, long age) {
        var before = TimeUtil.ToUnix(DateTime.Now) - age;
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.AggregateOldTraffic, ListModule.OfArray(new object[] {interval, before}));
    }
    /// <summary>
    /// Sends one parameter, the cutoff now minus age, computed when the method is called.
    /// </summary>
    public static Task<int> PruneOldData(long age) {
        return SqlExecutor.Enqueue(SqlExecutor.SqlCommand.PruneOldData, ListModule.OfArray(new object[] {TimeUtil.ToUnix(DateTime.Now) - age}));
    }
    /// <summary>
    /// Returns each row as a list in select order: time bucket, remote_ip, remote_port, name,
    /// description, summed up and summed down.
    /// </summary>
    public static Task<List<List<object>>> QueryTraffic(DateTime from, DateTime to, TimeUtil.Resolution resolution) {
        long bucketSeconds;
        // Seconds to weeks are buckets of a fixed width; months and years start on the calendar,
        // from SQLite's "start of month" / "start of year".
        string calendarStart = null;
        // Tags 0 to 4 give bucket widths of a second, minute, hour, day and week. Tags 5 and 6
        // keep a width of 1 only to fill @3, which the calendar form of the query no longer
        // references.
        switch (resolution.Tag) {
            case 0:
                bucketSeconds = 1L;
                break;
            case 1:
                bucketSeconds = 60L;
                break;
            case 2:
                bucketSeconds = 3600L;
                break;
            case 3:
                bucketSeconds = 86400L;
                break;
            case 4:
                // 604800 seconds is seven days. Because buckets are multiples of the width counted
                // from the Unix epoch, weekly buckets begin on Thursdays in UTC, not on the
                // culture's first day of the week.
                bucketSeconds = 604800L;
                break;
            case 5:
                bucketSeconds = 1L;
                calendarStart = "start of month";
                break;
            case 6:
                bucketSeconds = 1L;
                calendarStart = "start of year";
                break;
            default:
                throw CreateException("Unsupported resolution");
        }
        var fromUnix = TimeUtil.ToUnix(from);
        var toUnix = TimeUtil.ToUnix(to);
        // at/@3*@3 floors each time to the start of its bucket through integer division. With
        // hourly buckets, at = 3725 gives 3725/3600 = 1, so the bucket is 3600. Grouping by bucket
        // and connection_id yields one summed row per connection per bucket, and both range ends
        // are inclusive. The LEFT JOINs keep traffic rows whose connection, process or file name
        // is missing, with nulls in those columns.
        var sql = "\r\n        SELECT at/@3*@3 time, remote_ip, remote_port, name, description, SUM(up) up, SUM(down) down\r\n        FROM traffic\r\n        LEFT JOIN connections ON connections.id = traffic.connection_id\r\n        LEFT JOIN processes ON processes.id = connections.process_id\r\n        LEFT JOIN executables ON executables.id = processes.executable_id\r\n        LEFT JOIN file_names ON file_names.id = executables.file_name_id\r\n        WHERE at >= @1 AND at <= @2\r\n        GROUP BY at/@3, connection_id\r\n        ORDER BY time\r\n    ";
        if (calendarStart != null) {
            // strftime with 'unixepoch' reads at as Unix seconds in UTC, and @4 ('start of month'
            // or 'start of year') moves it to midnight on the first day of that month or year. The
            // result is cast back to an integer so buckets compare and sort as numbers.
            var start = "CAST(strftime('%s', at, 'unixepoch', @4) AS INTEGER)";
            // Both the selected bucket and the GROUP BY expression are replaced, so rows are
            // grouped by the same calendar start they report. Replacing only one would mix the two
            // bucketings.
            sql = sql.Replace("at/@3*@3", start).Replace("GROUP BY at/@3", "GROUP BY " + start);
        }
        // calendarStart is always sent as @4, as null for fixed-width buckets, where the SQL does
        // not use it.
        var query = SqlExecutor.QueryRowsAsync(sql, ListModule.OfArray(new object[] {fromUnix, toUnix, bucketSeconds, calendarStart}));
        return FSharpAsync.StartAsTask(query, null, null);
    }
    public static Task<List<List<object>>> QueryEvents(DateTime from, DateTime to, bool processes, bool connections, bool traffic, bool executables, bool sessions, uint limit) {
        // The inner JOIN on icons drops processes whose executable has no icon row from both the
        // start and stop events.
        var processEvents = processes ? "\r\n            SELECT\r\n\t\t        0 Event,  --Process started\r\n\t\t        processes.started_at Time,\r\n\t\t        processes.pid Pid,\r\n\t\t        file_names.id File,\r\n\t\t        icons.id Icon,\r\n\t\t        NULL IP,\r\n\t\t        NULL Port,\r\n\t\t        NULL Down,\r\n\t\t        NULL Up,\r\n\t\t        NULL Protocol,\r\n            NULL Adapter\r\n\t        FROM processes\r\n\t        JOIN executables on processes.executable_id = executables.id\r\n\t        JOIN file_names on executables.file_name_id = file_names.id\r\n\t        JOIN icons on executables.icon_id = icons.id\r\n\t        WHERE Time BETWEEN @1 and @2\r\n\r\n\t        UNION ALL\r\n\r\n\t        SELECT\r\n\t\t        1 Event,  --Process stopped\r\n\t\t        processes.stopped_at Time,\r\n\t\t        processes.pid Pid,\r\n\t\t        file_names.id File,\r\n\t\t        icons.id Icon,\r\n\t\t        NULL IP,\r\n\t\t        NULL Port,\r\n\t\t        NULL Down,\r\n\t\t        NULL Up,\r\n\t\t        NULL Protocol,\r\n            NULL Adapter\r\n\t        FROM processes\r\n\t        JOIN executables on processes.executable_id = executables.id\r\n\t        JOIN file_names on executables.file_name_id = file_names.id\r\n\t        JOIN icons on executables.icon_id = icons.id\r\n\t        WHERE Time BETWEEN @1 and @2" : "";
        // Adapter is a LEFT OUTER JOIN, so connections with no known adapter still appear with a
        // null Adapter; executables without an icon are still dropped by the inner JOIN.
        var connectionEvents = connections ? "\r\n            SELECT\r\n\t            2 Event, --Connection oppened\r\n\t            connections.started_at Time,\r\n\t            processes.pid Pid,\r\n\t            file_names.id File,\r\n\t            icons.id Icon,\r\n\t            connections.remote_ip IP,\r\n\t            connections.remote_port Port,\r\n\t            NULL Down,\r\n\t            NULL Up,\r\n\t            NULL Protocol,\r\n              adapters.name Adapter\r\n            FROM connections\r\n            JOIN processes on connections.process_id = processes.id\r\n            JOIN executables on processes.executable_id = executables.id\r\n            JOIN file_names on executables.file_name_id = file_names.id\r\n            JOIN icons on executables.icon_id = icons.id\r\n            LEFT OUTER JOIN adapters on connections.adapter_id = adapters.id\r\n            WHERE Time BETWEEN @1 and @2\r\n\r\n            UNION ALL\r\n\r\n            SELECT\r\n\t            3 Event, --Connection closed\r\n\t            connections.stopped_at Time,\r\n\t            processes.pid Pid,\r\n\t            file_names.id File,\r\n\t            icons.id Icon,\r\n\t            connections.remote_ip IP,\r\n\t            connections.remote_port Port,\r\n\t            NULL Down,\r\n\t            NULL Up,\r\n\t            NULL Protocol,\r\n              adapters.name Adapter\r\n            FROM connections\r\n            JOIN processes on connections.process_id = processes.id\r\n            JOIN executables on processes.executable_id = executables.id\r\n            JOIN file_names on executables.file_name_id = file_names.id\r\n            JOIN icons on executables.icon_id = icons.id\r\n            LEFT OUTER JOIN adapters on connections.adapter_id = adapters.id\r\n            WHERE Time BETWEEN @1 and @2" : "";
        // Only protocols is an inner join here: traffic with no matching connection or process
        // still appears, with null Pid, File, Icon, IP and Port.
        var trafficEvents = traffic ? "\r\n            SELECT\r\n\t            4 Event, --Data transferred\r\n\t            traffic.at Time,\r\n\t            processes.pid Pid,\r\n\t            file_names.id File,\r\n\t            icons.id Icon,\r\n\t            connections.remote_ip IP,\r\n\t            connections.remote_port Port,\r\n\t            traffic.down Down,\r\n\t            traffic.up Up,\r\n\t            protocols.name Protocol,\r\n              adapters.name Adapter\r\n            FROM traffic\r\n            JOIN protocols on traffic.protocol_id = protocols.id\r\n            LEFT JOIN connections on traffic.connection_id = connections.id\r\n            LEFT JOIN processes on connections.process_id = processes.id\r\n            LEFT JOIN executables on processes.executable_id = executables.id\r\n            LEFT JOIN file_names on executables.file_name_id = file_names.id\r\n            LEFT JOIN icons on executables.icon_id = icons.id\r\n            LEFT JOIN adapters on traffic.adapter_id = adapters.id\r\n            WHERE Time BETWEEN @1 and @2" : "";
        // A modified event is emitted only when modified_at differs from created_at, so an
        // executable never changed after creation yields just the created event.
        var executableEvents = executables ? "\r\n            SELECT\r\n\t            5 Event, --Executable created\r\n\t            executables.created_at Time,\r\n\t            NULL Pid,\r\n\t            file_names.id File,\r\n\t            icons.id Icon,\r\n\t            NULL IP,\r\n\t            NULL Port,\r\n\t            NULL Down,\r\n\t            NULL Up,\r\n\t            NULL Protocol,\r\n\t            NULL Adapter\r\n            FROM executables\r\n            JOIN file_names ON executables.file_name_id = file_names.id\r\n            LEFT JOIN icons on executables.icon_id = icons.id\r\n            WHERE Time BETWEEN @1 and @2\r\n\r\n            UNION ALL\r\n\r\n            SELECT\r\n\t            6 Event, --Executable modified\r\n\t            executables.modified_at time,\r\n\t            NULL Pid,\r\n\t            file_names.id File,\r\n\t            icons.id Icon,\r\n\t            NULL IP,\r\n\t            NULL Port,\r\n\t            NULL Down,\r\n\t            NULL Up,\r\n\t            NULL Protocol,\r\n\t            NULL Adapter\r\n            FROM executables\r\n            JOIN file_names ON executables.file_name_id = file_names.id\r\n            LEFT JOIN icons on executables.icon_id = icons.id\r\n            WHERE Time BETWEEN @1 and @2 AND executables.created_at <> executables.modified_at" : "";
        var sessionEvents = sessions ? "\r\n            SELECT\r\n\t            7 Event, --Session started\r\n\t            sessions.started_at Time,\r\n\t            NULL Pid,\r\n\t            NULL File,\r\n\t            NULL Icon,\r\n\t            NULL IP,\r\n\t            NULL Port,\r\n\t            NULL Down,\r\n\t            NULL Up,\r\n\t            NULL Protocol,\r\n\t            NULL Adapter\r\n            FROM sessions\r\n            WHERE Time BETWEEN @1 and @2\r\n\r\n            UNION ALL\r\n\r\n            SELECT\r\n\t            8 Event, --Session stopped\r\n\t            sessions.stopped_at Time,\r\n\t            NULL Pid,\r\n\t            NULL File,\r\n\t            NULL Icon,\r\n\t            NULL IP,\r\n\t            NULL Port,\r\n\t            NULL Down,\r\n\t            NULL Up,\r\n\t            NULL Protocol,\r\n\t            NULL Adapter\r\n            FROM sessions\r\n            WHERE Time BETWEEN @1 and @2" : "";
        var parts = ListModule.OfArray(new [] {processEvents, connectionEvents, trafficEvents, executableEvents, sessionEvents});
        var head = "SELECT * FROM ( ";
        // The five strings pass through NonEmptyFilter.Instance and the remaining blocks are
        // joined with UNION ALL, so only the enabled kinds reach the query.
        var body = JoinStrings(" UNION ALL ", ListModule.Filter<string>(NonEmptyFilter.Instance, parts));
        var tail = ") ORDER BY Time DESC ";
        string limitClause;
        // A limit of 0 means no LIMIT clause. A limit of 100, for example, appends " LIMIT 100"
        // after ORDER BY Time DESC, which keeps the newest 100 events.
        if (limit > 0U) {
            limitClause = Concat(" LIMIT ", limit.ToString());
        }
        else {
            limitClause = "";
        }
        var sql = ConcatAll(head, body, tail, limitClause);
        var fromUnix = TimeUtil.ToUnix(from);
        var toUnix = TimeUtil.ToUnix(to);
        var query = SqlExecutor.QueryRowsAsync(sql, ListModule.OfArray(new object[] {fromUnix, toUnix}));
        return FSharpAsync.StartAsTask(query, null, null);
    }
    /// <summary>
    /// Reads the whole table with no filter; each row is [id, name].
    /// </summary>
    public static Task<List<List<object>>> GetFileNames() {
        var query = SqlExecutor.QueryRowsAsync("SELECT id, name FROM file_names", FSharpList<object>.Empty);
        return FSharpAsync.StartAsTask(query, null, null);
    }
    /// <summary>
    /// Each row is [id, body], with body holding the icon bytes as stored by AddIcon.
    /// </summary>
    public static Task<List<List<object>>> GetIcons() {
        var query = SqlExecutor.QueryRowsAsync("SELECT id, body FROM icons", FSharpList<object>.Empty);
        return FSharpAsync.StartAsTask(query, null, null);
    }
    /// <summary>
    /// Each row is [id, name, mac], with no filter or ordering.
    /// </summary>
    public static Task<List<List<object>>> GetAdapters() {
        var query = SqlExecutor.QueryRowsAsync("SELECT id, name, mac FROM adapters", FSharpList<object>.Empty);
        return FSharpAsync.StartAsTask(query, null, null);
    }
    /// <summary>
    /// True for null, for "" and for any string made only of whitespace.
    /// </summary>
    internal static bool IsBlank(string value) {
        return String.IsNullOrWhiteSpace(value);
    }
    internal static IPAddress GetAddress(IPEndPoint endPoint) {
        return endPoint.Address;
    }
    /// <summary>
    /// Returns 4 bytes for IPv4 and 16 for IPv6, in network order.
    /// </summary>
    internal static byte[] GetAddressBytes(IPAddress address) {
        return address.GetAddressBytes();
    }
    internal static int GetPort(IPEndPoint endPoint) {
        return endPoint.Port;
    }
    /// <summary>
    /// Ordinal and case-sensitive, and accepts null on either side, so "DB_FLUSH_INTERVAL" does not
    /// match "db_flush_interval".
    /// </summary>
    internal static bool AreEqual(string first, string second) {
        return String.Equals(first, second);
    }
    internal static Type ToType(RuntimeTypeHandle handle) {
        return Type.GetTypeFromHandle(handle);
    }
    internal static bool IsGeneric(Type type) {
        return type.IsGenericType;
    }
    internal static Type GetGenericDefinition(Type type) {
        return type.GetGenericTypeDefinition();
    }
    /// <summary>
    /// Throws when the value cannot be converted, for example InvalidCastException for null or
    /// FormatException for "abc" when the target is int.
    /// </summary>
    internal static object ConvertValue(object value, Type type) {
        return Convert.ChangeType(value, type);
    }
    internal static void LogError(NLog.Logger logger, object message) {
        logger.Error(message);
    }
    /// <summary>
    /// The default F# async builder, used by GetEvents to build its delayed workflow.
    /// </summary>
    internal static FSharpAsyncBuilder GetAsyncBuilder() {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
    internal static Thread GetCurrentThread() {
        return Thread.CurrentThread;
    }
    internal static CultureInfo GetCulture(Thread thread) {
        return thread.CurrentCulture;
    }
    internal static DateTimeFormatInfo GetDateFormat(CultureInfo culture) {
        return culture.DateTimeFormat;
    }
    internal static DayOfWeek GetFirstDayOfWeek(DateTimeFormatInfo format) {
        return format.FirstDayOfWeek;
    }
    /// <summary>
    /// Builds a plain System.Exception; QueryTraffic throws it for unknown resolution tags.
    /// </summary>
    internal static Exception CreateException(string message) {
        return new Exception(message);
    }
    /// <summary>
    /// An empty sequence gives an empty string, since String.Join adds no separator when there are
    /// no elements.
    /// </summary>
    internal static string JoinStrings(string separator, IEnumerable<string> values) {
        return String.Join(separator, values);
    }
    internal static string Concat(string first, string second) {
        return first + second;
    }
    /// <summary>
    /// The + operator treats null parts as empty strings, so a null piece adds nothing rather than
    /// throwing.
    /// </summary>
    internal static string ConcatAll(string first, string second, string third, string fourth) {
        return first + second + third + fourth;
    }
}
