/*
 * Queues database write commands, starts throttled batch runs, runs queries and schema setup
 * against a SQLite file, and defines scalar SQL functions for IP and path values. Enqueue adds a
 * command and its parameter list to the shared PendingCommands queue unless the command is
 * filtered out. Once the queue holds QueueLimit items and ThrottleSeconds have passed since
 * LastThrottleTime, it starts RunBatchAsync with a Speed picked from ThrottleSeconds; otherwise it
 * hands back IdleTask. Initialize sets DatabasePath, then either queues BuildSchema for a missing
 * file or synchronously runs an upgrade on an existing one. SqlCommand, Speed and SubCommandResult
 * are tagged case types whose equality, ordering and hashing follow the case tag and, for Result,
 * its integer.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using NLog;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

public static partial class SqlExecutor
{
    /// <summary>
    /// Initialize sets this path before it checks whether the file exists, and HandleExceptionAsync
    /// deletes the file it names, so the path must be set before either runs.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static string DatabasePath
    {
        get
        {
            return databasePath;
        }
        set
        {
            databasePath = value;
        }
    }
    /// <summary>
    /// Enqueue returns this task whenever it does not start a batch, so callers always get a
    /// Task&lt;int&gt; back. Initialize blocks on it when queuing BuildSchema does not trigger a
    /// batch.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static Task<int> IdleTask
    {
        get
        {
            return idleTask;
        }
    }
    /// <summary>
    /// Enqueue stamps this with local DateTime.Now each time it starts a batch. It starts another
    /// one only after this stamp is older than ThrottleSeconds.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static DateTime LastThrottleTime
    {
        get
        {
            return lastThrottleTime;
        }
        set
        {
            lastThrottleTime = value;
        }
    }
    /// <summary>
    /// LogErrorAsync writes its formatted database errors to this logger.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static Logger Logger
    {
        get
        {
            return logger;
        }
    }
    /// <summary>
    /// When true, every command is queued. When false, any command found in FilteredCommands is
    /// dropped by Enqueue.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static bool DatabaseEnabled
    {
        get
        {
            return databaseEnabled;
        }
        set
        {
            databaseEnabled = value;
        }
    }
    /// <summary>
    /// A value of zero or less means Enqueue never starts a batch, so commands only pile up in
    /// PendingCommands. Values below 30 choose Speed.Fast and 30 or more choose Speed.Slow.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static int ThrottleSeconds
    {
        get
        {
            return throttleSeconds;
        }
        set
        {
            throttleSeconds = value;
        }
    }
    /// <summary>
    /// Fixed at 100. Enqueue starts a batch only once the queue count is at least this value, so 99
    /// pending commands never trigger one on their own.
    /// </summary>
    internal static int QueueLimit
    {
        [DebuggerNonUserCode]
        get
        {
            return 100;
        }
    }
    /// <summary>
    /// Shared by every caller of Enqueue. ConcurrentQueue lets several threads add commands without
    /// extra locking. Each entry pairs a command with its positional parameter list.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static ConcurrentQueue<Tuple<SqlCommand, FSharpList<object>>> PendingCommands
    {
        get
        {
            return pendingCommands;
        }
    }
    /// <summary>
    /// Uses the inner exception's message when there is one, because a wrapping exception such as
    /// one from a task wait carries the real database error inside it. Only one level is unwrapped.
    /// The message, the SQL text and the parameters printed with %A go to Logger at error level. It
    /// always returns an already completed Failure result, so a caller can treat a logged error as
    /// a normal outcome.
    /// </summary>
    internal static FSharpAsync<SubCommandResult> LogErrorAsync(
        FSharpList<object> parameters,
        string query,
        Exception exn)
    {
        var innerIfAny = exn.InnerException == null ? exn : exn.InnerException;
        var msg = innerIfAny.Message;
        // The three placeholders are filled in order by msg, query and parameters in the
        // InvokeFast call below. Changing a placeholder means changing the matching type arguments
        // as well.
        var format = new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<FSharpList<object>, string>>>, Unit, string, string, Tuple<string, string, FSharpList<object>>>(
            "DB ERROR: %s\r\nSQL: %s \r\nParams: %A");
        LogError(Logger, FSharpFunc<string, string>.InvokeFast(ExtraTopLevelOperators.PrintFormatToString(format), msg, query, parameters));
        return GetAsyncBuilder().Return(SubCommandResult.Failure);
    }
    /// <summary>
    /// Delay makes ProcessQueue run only when the returned async is started, and anew on every
    /// start, rather than when this wrapper is called.
    /// </summary>
    internal static FSharpAsync<SubCommandResult> ProcessQueueAsync(
        SQLiteCommand sqliteCommand,
        ConcurrentQueue<Tuple<SqlCommand, FSharpList<object>>> commands,
        int expiration,
        int returnValue)
    {
        return GetAsyncBuilder().Delay(FSharpFunc<Unit, FSharpAsync<SubCommandResult>>.FromConverter(_ =>
            ProcessQueue(sqliteCommand, commands, expiration, returnValue)));
    }
    /// <summary>
    /// Delay defers the call to ExecuteWithSpeed until the async runs, so building the value has no
    /// effect on the database by itself.
    /// </summary>
    internal static FSharpAsync<int> ExecuteWithSpeedAsync(
        SQLiteCommand sqliteCommand,
        int index,
        int count,
        double elapsed,
        Speed speed)
    {
        return GetAsyncBuilder().Delay(FSharpFunc<Unit, FSharpAsync<int>>.FromConverter(_ =>
            ExecuteWithSpeed(sqliteCommand, index, count, elapsed, speed)));
    }
    /// <summary>
    /// Wraps RunBatch in a deferred async and starts it at once as a Task. The two null arguments
    /// select the default task creation options and cancellation token, so the batch cannot be
    /// cancelled from here.
    /// </summary>
    public static Task<int> RunBatchAsync(Speed speed)
    {
        FSharpAsync<int> batch = GetAsyncBuilder().Delay(FSharpFunc<Unit, FSharpAsync<int>>.FromConverter(_ => RunBatch(speed)));
        return FSharpAsync.StartAsTask(batch, null, null);
    }
    /// <summary>
    /// Enqueue drops commands found in this list while DatabaseEnabled is false.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpList<SqlCommand> FilteredCommands
    {
        get
        {
            return filteredCommands;
        }
    }
    /// <summary>
    /// Walks the list from head to tail and returns on the first match, so a duplicate later in the
    /// list changes nothing. An empty list gives false. Equality is structural, which for
    /// SqlCommand means comparing case tags: InsertTraffic (tag 13) matches any InsertTraffic value
    /// in the list.
    /// </summary>
    internal static bool ListContains<T0>(T0 value, FSharpList<T0> list)
    {
        while (true)
        {
            if (list.IsEmpty)
            {
                return false;
            }
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T0>(value, list.Head))
            {
                return true;
            }
            list = list.Tail;
        }
    }
    /// <summary>
    /// Queues the command, then decides whether to start a batch. A command that is filtered out is
    /// still followed by the throttle check, so a dropped command can still trigger a batch of the
    /// commands already queued. The returned task is either the new batch's task or IdleTask.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static Task<int> Enqueue(SqlCommand command, FSharpList<object> parameters)
    {
        // The command is queued if the database is enabled, or if the command is not in the filter
        // list. Only a filtered command with the database disabled is dropped.
        if (DatabaseEnabled || !ListContains(command, FilteredCommands))
        {
            PendingCommands.Enqueue(new Tuple<SqlCommand, FSharpList<object>>(command, parameters));
        }
        if (ThrottleSeconds > 0)
        {
            // Example with ThrottleSeconds = 10 and 100 commands queued: if LastThrottleTime was
            // 15 seconds ago, it is earlier than now minus 10 seconds, so the check passes. If it
            // was 5 seconds ago, the check fails and IdleTask is returned.
            bool lapsed = PendingCommands.Count >= QueueLimit && LastThrottleTime < DateTime.Now.AddSeconds(-(double)ThrottleSeconds);
            if (lapsed)
            {
                // The stamp is set before the batch starts, so a second Enqueue arriving during
                // the batch sees a fresh time and does not start another one until the window
                // passes.
                LastThrottleTime = DateTime.Now;
                // For example, ThrottleSeconds = 10 gives Fast and ThrottleSeconds = 45 gives
                // Slow.
                Speed speed = ThrottleSeconds < 30 ? Speed.Fast : Speed.Slow;
                return RunBatchAsync(speed);
            }
        }
        return IdleTask;
    }
    /// <summary>
    /// Builds a deferred async around a function object that captures the query and parameters.
    /// Nothing touches the database until the returned async is started.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpAsync<object> QueryObjectAsync(string query, FSharpList<object> parameters)
    {
        return GetAsyncBuilder().Delay(new ScalarFlushStart(query, parameters));
    }
    /// <summary>
    /// Deferred like QueryObjectAsync, and it yields the rows as a list of rows, each a list of
    /// column values.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpAsync<List<List<object>>> QueryRowsAsync(string query, FSharpList<object> parameters)
    {
        return GetAsyncBuilder().Delay(new QueryStartRunner(query, parameters));
    }
    /// <summary>
    /// An AggregateException makes it delete the file at DatabasePath and call Initialize again
    /// with fileName, which rebuilds the schema if that path no longer exists. Any other exception
    /// is rethrown with its original stack trace. The deleted path comes from DatabasePath, not
    /// from fileName, so the two may differ.
    /// </summary>
    internal static FSharpAsync<Unit> HandleExceptionAsync(string fileName, Exception exn)
    {
        if (exn is AggregateException)
        {
            DeleteFile(DatabasePath);
            Initialize(fileName);
            return GetAsyncBuilder().Zero();
        }
        // ExceptionDispatchInfo.Throw always throws, so the following return is never reached.
        ExceptionDispatchInfo.Capture(exn).Throw();
        return (FSharpAsync<Unit>)null;
    }
    /// <summary>
    /// Sets DatabasePath first, because both branches depend on it. A missing file queues
    /// BuildSchema and blocks until the returned task finishes. An existing file runs
    /// UpgradeDatabase synchronously on the calling thread.
    /// </summary>
    public static void Initialize(string fileName)
    {
        DatabasePath = fileName;
        if (!File.Exists(DatabasePath))
        {
            // Goes through Enqueue, so BuildSchema obeys DatabaseEnabled and FilteredCommands.
            // Wait blocks on either a batch task or IdleTask, depending on the throttle check.
            Enqueue(SqlCommand.BuildSchema, FSharpList<object>.Empty).Wait();
            return;
        }
        // Delay plus RunSynchronously runs the upgrade to completion before Initialize returns.
        // Any exception it raises propagates to the caller.
        FSharpAsync<Unit> upgrade = GetAsyncBuilder().Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => UpgradeDatabase(fileName)));
        FSharpAsync.RunSynchronously(upgrade, null, null);
    }
    internal static Assembly CurrentAssembly()
    {
        return Assembly.GetExecutingAssembly();
    }
    /// <summary>
    /// GetManifestResourceStream returns null when no embedded resource has the given name, so
    /// callers must check for null before reading.
    /// </summary>
    internal static Stream GetResourceStream(Assembly assembly, string path)
    {
        return assembly.GetManifestResourceStream(path);
    }
    internal static StreamReader CreateStreamReader(Stream stream)
    {
        return new StreamReader(stream);
    }
    /// <summary>
    /// Reads from the reader's current position to the end of its text.
    /// </summary>
    internal static string ReadText(TextReader reader)
    {
        return reader.ReadToEnd();
    }
    internal static void DisposeResource(IDisposable disposable)
    {
        disposable.Dispose();
    }
    internal static Exception GetInnerException(Exception _this)
    {
        return _this.InnerException;
    }
    internal static string GetMessage(Exception _this)
    {
        return _this.Message;
    }
    internal static void LogError(Logger _this, string message)
    {
        _this.Error(message);
    }
    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
        return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
    internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
    {
        return Type.GetTypeFromHandle(handle);
    }
    internal static IEnumerable<Attribute> GetAttributes(MemberInfo _this, Type type)
    {
        return _this.GetCustomAttributes(type);
    }
    /// <summary>
    /// Attaches a SQLiteFunction to this one connection under the name and argument count given in
    /// the attribute.
    /// </summary>
    internal static void BindFunction(SQLiteConnection connection, SQLiteFunctionAttribute attribute, SQLiteFunction function)
    {
        connection.BindFunction(attribute, function);
    }
    /// <summary>
    /// File.Delete does not throw when the file is absent, but it does throw when the directory
    /// part of the path does not exist.
    /// </summary>
    internal static void DeleteFile(string path)
    {
        File.Delete(path);
    }
    /// <summary>
    /// Capturing keeps the original stack trace, so ThrowCaptured can rethrow the exception later
    /// without losing where it started.
    /// </summary>
    internal static ExceptionDispatchInfo CaptureException(Exception exn)
    {
        return ExceptionDispatchInfo.Capture(exn);
    }
    internal static void ThrowCaptured(ExceptionDispatchInfo info)
    {
        info.Throw();
    }
    /// <summary>
    /// File.Exists returns false instead of throwing for a null, invalid or inaccessible path.
    /// </summary>
    internal static bool FileExists(string path)
    {
        return File.Exists(path);
    }
    /// <summary>
    /// A faulted task makes Wait throw an AggregateException, which is the type
    /// HandleExceptionAsync tests for.
    /// </summary>
    internal static void WaitForTask(Task task)
    {
        task.Wait();
    }
    /// <summary>
    /// String concatenation treats null parts as empty strings.
    /// </summary>
    internal static string ConcatStrings(string first, string second, string third)
    {
        return first + second + third;
    }
    /// <summary>
    /// parseViaFramework is passed straight to SQLiteConnection and selects how the connection
    /// string is parsed.
    /// </summary>
    internal static SQLiteConnection CreateConnection(string connectionString, bool parseViaFramework)
    {
        return new SQLiteConnection(connectionString, parseViaFramework);
    }
    internal static void OpenConnection(DbConnection connection)
    {
        connection.Open();
    }
    internal static SQLiteCommand CreateSqlCommand(SQLiteConnection connection)
    {
        return connection.CreateCommand();
    }
    internal static void SetCommandText(DbCommand command, string text)
    {
        command.CommandText = text;
    }
    /// <summary>
    /// Returns the number of rows the command affected.
    /// </summary>
    internal static int RunNonQuery(DbCommand command)
    {
        return command.ExecuteNonQuery();
    }

    // auxiliary classes
    [Serializable]
    [SQLiteFunction(Name = "IPTOCOUNTRY", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IpToCountrySqlFunction : SQLiteFunction
    {
        /// <summary>
        /// The first SQL argument must be a blob holding a raw address. A non-byte-array value
        /// makes the cast throw. The result is whatever Geo.code returns for that address.
        /// </summary>
        public override object Invoke(object[] parameters)
        {
            var ip = BytesToIpAddress((byte[])parameters[0]);
            return Geo.code(ip);
        }
        /// <summary>
        /// IPAddress accepts 4 bytes for IPv4 or 16 bytes for IPv6. Any other length throws
        /// ArgumentException.
        /// </summary>
        internal static IPAddress BytesToIpAddress(byte[] bytes)
        {
            return new IPAddress(bytes);
        }
    }

    [Serializable]
    [SQLiteFunction(Name = "IPTOSTR", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IpToStrSqlFunction : SQLiteFunction
    {
        public override object Invoke(object[] parameters)
        {
            var ip = BytesToIpAddress((byte[])parameters[0]);
            return ip.ToString();
        }
        internal static IPAddress BytesToIpAddress(byte[] bytes)
        {
            return new IPAddress(bytes);
        }
    }

    [Serializable]
    [SQLiteFunction(Name = "FILENAME", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class FileNameSqlFunction : SQLiteFunction
    {
        /// <summary>
        /// The argument must be a string, so a non-string value makes the cast throw. For example,
        /// "C:\\Apps\\tool.exe" yields "tool.exe".
        /// </summary>
        public override object Invoke(object[] parameters)
        {
            string path = ((string)parameters[0]);
            return GetFileNameOnly(path);
        }
        /// <summary>
        /// Path.GetFileName returns the text after the last directory separator, an empty string
        /// when the path ends in a separator, and null for a null path.
        /// </summary>
        internal static string GetFileNameOnly(string path)
        {
            return Path.GetFileName(path);
        }
    }

    /// <summary>
    /// Names one SQL command per case, tags 0 to 22, with a single shared instance for each case.
    /// Equality, ordering and hashing use only the tag, so the order of the _unique_ fields below
    /// fixes how commands sort.
    /// </summary>
    [Serializable]
    [StructuralEquality]
    [StructuralComparison]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{GetDebugText(),nq}")]
    public sealed class SqlCommand : IEquatable<SqlCommand>, IComparable<SqlCommand>, IStructuralEquatable, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The case number, assigned once in the constructor. Every Is property and comparison
        /// reads it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// One instance per case is created at type load. The public case properties return these
        /// same instances, so two values of one case are also the same reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_BuildSchema = new SqlCommand(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertIcon = new SqlCommand(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertUser = new SqlCommand(2);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertExecutable = new SqlCommand(3);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertProcess = new SqlCommand(4);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_UpdateProcess = new SqlCommand(5);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertAdapter = new SqlCommand(6);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertSession = new SqlCommand(7);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_UpdateSession = new SqlCommand(8);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertConnection = new SqlCommand(9);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_PruneEmptyConnections = new SqlCommand(10);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_StopConnection = new SqlCommand(11);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_UpdateConnectionAdapter = new SqlCommand(12);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertTraffic = new SqlCommand(13);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertTelemetry = new SqlCommand(14);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_DeleteTelemetry = new SqlCommand(15);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_InsertSetting = new SqlCommand(16);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_ResetSettings = new SqlCommand(17);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_AggregateOldTraffic = new SqlCommand(18);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_PruneOldData = new SqlCommand(19);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_MigrateSchemaTo2 = new SqlCommand(20);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_MigrateSchemaTo3 = new SqlCommand(21);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SqlCommand _unique_MigrateSchemaTo4 = new SqlCommand(22);

        /// <summary>
        /// Internal, so outside code can only get the fixed case instances and never a value with
        /// an unknown tag.
        /// </summary>
        [DebuggerNonUserCode]
        internal SqlCommand(int tag)
        {
            _tag = tag;
        }

        public static SqlCommand BuildSchema
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get
            {
                return _unique_BuildSchema;
            }
        }
        public bool IsBuildSchema
        {
            get
            {
                return Tag == 0;
            }
        }

        public static SqlCommand InsertIcon
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return _unique_InsertIcon;
            }
        }
        public bool IsInsertIcon
        {
            get
            {
                return Tag == 1;
            }
        }

        public static SqlCommand InsertUser
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            get
            {
                return _unique_InsertUser;
            }
        }
        public bool IsInsertUser
        {
            get
            {
                return Tag == 2;
            }
        }

        public static SqlCommand InsertExecutable
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            get
            {
                return _unique_InsertExecutable;
            }
        }
        public bool IsInsertExecutable
        {
            get
            {
                return Tag == 3;
            }
        }

        public static SqlCommand InsertProcess
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            get
            {
                return _unique_InsertProcess;
            }
        }
        public bool IsInsertProcess
        {
            get
            {
                return Tag == 4;
            }
        }

        public static SqlCommand UpdateProcess
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            get
            {
                return _unique_UpdateProcess;
            }
        }
        public bool IsUpdateProcess
        {
            get
            {
                return Tag == 5;
            }
        }

        public static SqlCommand InsertAdapter
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            get
            {
                return _unique_InsertAdapter;
            }
        }
        public bool IsInsertAdapter
        {
            get
            {
                return Tag == 6;
            }
        }

        public static SqlCommand InsertSession
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            get
            {
                return _unique_InsertSession;
            }
        }
        public bool IsInsertSession
        {
            get
            {
                return Tag == 7;
            }
        }

        public static SqlCommand UpdateSession
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
            get
            {
                return _unique_UpdateSession;
            }
        }
        public bool IsUpdateSession
        {
            get
            {
                return Tag == 8;
            }
        }

        public static SqlCommand InsertConnection
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
            get
            {
                return _unique_InsertConnection;
            }
        }
        public bool IsInsertConnection
        {
            get
            {
                return Tag == 9;
            }
        }

        public static SqlCommand PruneEmptyConnections
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
            get
            {
                return _unique_PruneEmptyConnections;
            }
        }
        public bool IsPruneEmptyConnections
        {
            get
            {
                return Tag == 10;
            }
        }

        public static SqlCommand StopConnection
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 11)]
            get
            {
                return _unique_StopConnection;
            }
        }
        public bool IsStopConnection
        {
            get
            {
                return Tag == 11;
            }
        }

        public static SqlCommand UpdateConnectionAdapter
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 12)]
            get
            {
                return _unique_UpdateConnectionAdapter;
            }
        }
        public bool IsUpdateConnectionAdapter
        {
            get
            {
                return Tag == 12;
            }
        }

        public static SqlCommand InsertTraffic
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 13)]
            get
            {
                return _unique_InsertTraffic;
            }
        }
        public bool IsInsertTraffic
        {
            get
            {
                return Tag == 13;
            }
        }

        public static SqlCommand InsertTelemetry
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 14)]
            get
            {
                return _unique_InsertTelemetry;
            }
        }
        public bool IsInsertTelemetry
        {
            get
            {
                return Tag == 14;
            }
        }

        public static SqlCommand DeleteTelemetry
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 15)]
            get
            {
                return _unique_DeleteTelemetry;
            }
        }
        public bool IsDeleteTelemetry
        {
            get
            {
                return Tag == 15;
            }
        }

        public static SqlCommand InsertSetting
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 16)]
            get
            {
                return _unique_InsertSetting;
            }
        }
        public bool IsInsertSetting
        {
            get
            {
                return Tag == 16;
            }
        }

        public static SqlCommand ResetSettings
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 17)]
            get
            {
                return _unique_ResetSettings;
            }
        }
        public bool IsResetSettings
        {
            get
            {
                return Tag == 17;
            }
        }

        public static SqlCommand AggregateOldTraffic
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 18)]
            get
            {
                return _unique_AggregateOldTraffic;
            }
        }
        public bool IsAggregateOldTraffic
        {
            get
            {
                return Tag == 18;
            }
        }

        public static SqlCommand PruneOldData
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 19)]
            get
            {
                return _unique_PruneOldData;
            }
        }
        public bool IsPruneOldData
        {
            get
            {
                return Tag == 19;
            }
        }

        public static SqlCommand MigrateSchemaTo2
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 20)]
            get
            {
                return _unique_MigrateSchemaTo2;
            }
        }
        public bool IsMigrateSchemaTo2
        {
            get
            {
                return Tag == 20;
            }
        }

        public static SqlCommand MigrateSchemaTo3
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 21)]
            get
            {
                return _unique_MigrateSchemaTo3;
            }
        }
        public bool IsMigrateSchemaTo3
        {
            get
            {
                return Tag == 21;
            }
        }

        public static SqlCommand MigrateSchemaTo4
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 22)]
            get
            {
                return _unique_MigrateSchemaTo4;
            }
        }
        public bool IsMigrateSchemaTo4
        {
            get
            {
                return Tag == 22;
            }
        }

        /// <summary>
        /// Returns the case number. A switch on it must stay in step with the tag passed to each
        /// _unique_ field.
        /// </summary>
        public int Tag
        {
            get
            {
                return _tag;
            }
        }

        /// <summary>
        /// Gives the debugger text named in the DebuggerDisplay attribute, using the %+0.8A
        /// structured format.
        /// </summary>
        [DebuggerNonUserCode]
        internal object GetDebugText()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SqlCommand, string>, Unit, string, string>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// Uses %+A structured formatting, so the text shows the case name.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SqlCommand, string>, Unit, string, string>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by tag difference. For example, InsertIcon (1) against PruneOldData (19) gives
        /// -18, so callers should test only the sign. A null argument makes this value sort after
        /// it.
        /// </summary>
        public int CompareTo(SqlCommand obj)
        {
            if (this == null)
            {
                return (obj != null) ? -1 : 0;
            }
            else
            {
                if (obj != null)
                {
                    int num = this._tag;
                    int tag = obj._tag;
                    return (num != tag) ? (num - tag) : 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException when obj is not a SqlCommand.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((SqlCommand)obj);
        }

        /// <summary>
        /// Ignores the comparer and orders by tag, as the typed CompareTo does. It likewise throws
        /// when obj is not a SqlCommand.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            SqlCommand other = (SqlCommand)obj;
            bool flag = this == null;
            int result;
            if (flag)
            {
                result = ((other != null) ? -1 : 0);
            }
            else
            {
                bool flag2 = other != null;
                if (flag2)
                {
                    int num = this._tag;
                    int tag = other._tag;
                    result = ((num != tag) ? (num - tag) : 0);
                }
                else
                {
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// The hash is the tag itself, for example 13 for InsertTraffic, so each case hashes
        /// differently and equal cases hash alike.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return (this == null) ? 0 : this._tag;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(GetEqualityComparer());
        }

        /// <summary>
        /// A non-SqlCommand object, or a null one, is never equal. Otherwise the two tags decide.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            bool flag = this == null;
            bool result;
            if (flag)
            {
                result = (obj == null);
            }
            else
            {
                SqlCommand other = obj as SqlCommand;
                result = ((other != null) ? (this._tag == other._tag) : false);
            }
            return result;
        }

        /// <summary>
        /// Two commands are equal exactly when their tags match, which agrees with CompareTo
        /// returning 0.
        /// </summary>
        public bool Equals(SqlCommand obj)
        {
            bool flag = this == null;
            bool result;
            if (flag)
            {
                result = (obj == null);
            }
            else
            {
                bool flag2 = obj != null;
                result = (flag2 && this._tag == obj._tag);
            }
            return result;
        }

        /// <summary>
        /// The type check means an object of any other type gives false instead of throwing.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            return obj is SqlCommand && Equals((SqlCommand)obj);
        }

        internal static IEqualityComparer GetEqualityComparer()
        {
            return LanguagePrimitives.GenericEqualityComparer;
        }
    }

    /// <summary>
    /// Two-case tag type that picks the batch pace. Slow is tag 0 and Fast is tag 1, with one
    /// shared instance per case. Enqueue chooses the case from ThrottleSeconds.
    /// </summary>
    [Serializable]
    [StructuralEquality]
    [StructuralComparison]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{GetDebugText(),nq}")]
    public sealed class Speed : IEquatable<Speed>, IComparable<Speed>, IStructuralEquatable, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The case number that every Is property, comparison and hash reads.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// These two instances are the only values the public properties hand out, because the
        /// constructor is internal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Speed _unique_Slow = new Speed(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Speed _unique_Fast = new Speed(1);

        [DebuggerNonUserCode]
        internal Speed(int tag)
        {
            _tag = tag;
        }

        public static Speed Slow
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get
            {
                return _unique_Slow;
            }
        }
        public bool IsSlow
        {
            get
            {
                return Tag == 0;
            }
        }

        public static Speed Fast
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return _unique_Fast;
            }
        }
        public bool IsFast
        {
            get
            {
                return Tag == 1;
            }
        }

        public int Tag
        {
            get
            {
                return _tag;
            }
        }

        [DebuggerNonUserCode]
        internal object GetDebugText()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Speed, string>, Unit, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Speed, string>, Unit, string, string>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Ordering is by tag, so Slow sorts before Fast: Slow against Fast gives 0 - 1 = -1.
        /// </summary>
        public int CompareTo(Speed obj)
        {
            if (this == null)
            {
                return (obj != null) ? -1 : 0;
            }
            else
            {
                if (obj != null)
                {
                    int num = this._tag;
                    int tag = obj._tag;
                    return (num != tag) ? (num - tag) : 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException when obj is not a Speed.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((Speed)obj);
        }

        /// <summary>
        /// Ignores the comparer and orders by tag, like the typed overload.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            Speed other = (Speed)obj;
            bool flag = this == null;
            int result;
            if (flag)
            {
                result = ((other != null) ? -1 : 0);
            }
            else
            {
                bool flag2 = other != null;
                if (flag2)
                {
                    int num = this._tag;
                    int tag = other._tag;
                    result = ((num != tag) ? (num - tag) : 0);
                }
                else
                {
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// The hash equals the tag: 0 for Slow and 1 for Fast.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return (this == null) ? 0 : this._tag;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(GetEqualityComparer());
        }

        /// <summary>
        /// A null or non-Speed object is never equal. Otherwise tags are compared.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            bool flag = this == null;
            bool result;
            if (flag)
            {
                result = (obj == null);
            }
            else
            {
                Speed other = obj as Speed;
                result = ((other != null) ? (this._tag == other._tag) : false);
            }
            return result;
        }

        /// <summary>
        /// Equal exactly when the tags match, which agrees with CompareTo returning 0.
        /// </summary>
        public bool Equals(Speed obj)
        {
            bool flag = this == null;
            bool result;
            if (flag)
            {
                result = (obj == null);
            }
            else
            {
                bool flag2 = obj != null;
                result = (flag2 && this._tag == obj._tag);
            }
            return result;
        }

        /// <summary>
        /// The type check turns any foreign object into false instead of an exception.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            return obj is Speed && Equals((Speed)obj);
        }

        internal static IEqualityComparer GetEqualityComparer()
        {
            return LanguagePrimitives.GenericEqualityComparer;
        }
    }

    /// <summary>
    /// Outcome of one command step: either Result carrying an integer (tag 0) or the shared Failure
    /// (tag 1). LogErrorAsync returns Failure. Comparison puts any Result before Failure and orders
    /// Results by their integer.
    /// </summary>
    [Serializable]
    [StructuralEquality]
    [StructuralComparison]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    [DebuggerDisplay("{GetDebugText(),nq}")]
    internal abstract class SubCommandResult : IEquatable<SubCommandResult>, IComparable<SubCommandResult>, IStructuralEquatable, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Failure has no data, so one shared instance is enough and every failure compares equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SubCommandResult _unique_Failure = new SubCommandResult._Failure();

        [DebuggerNonUserCode]
        internal SubCommandResult()
        {
        }

        /// <summary>
        /// Builds the Result case. Every call allocates a new instance, unlike Failure.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        internal static SubCommandResult CreateSuccess(int item)
        {
            return new SubCommandResult.Result(item);
        }

        internal bool IsResult
        {
            get
            {
                return this is Result;
            }
        }

        internal static SubCommandResult Failure
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return _unique_Failure;
            }
        }

        internal bool IsFailure
        {
            get
            {
                return this is _Failure;
            }
        }

        /// <summary>
        /// The tag is worked out from the runtime subclass, not stored: 1 for _Failure and 0 for
        /// Result.
        /// </summary>
        internal int Tag
        {
            get
            {
                return this is _Failure ? 1 : 0;
            }
        }

        [DebuggerNonUserCode]
        internal object GetDebugText()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SubCommandResult, string>, Unit, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SubCommandResult, string>, Unit, string, string>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Compares tags first, then, for two Results, their integers. For example, Result 2
        /// against Result 9 gives -1, and Failure against Result 3 gives 1 - 0 = 1. A null argument
        /// sorts before this value.
        /// </summary>
        public int CompareTo(SubCommandResult obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int thisTag = Tag;
                    int otherTag = obj.Tag;
                    if (thisTag == otherTag)
                    {
                        if (this is Result)
                        {
                            // The cast of obj to Result holds here because equal tags mean obj is
                            // a Result too.
                            int left = ((Result)this).item;
                            int right = ((Result)obj).item;
                            if (left < right)
                            {
                                return -1;
                            }
                            return left > right ? 1 : 0;
                        }
                        return 0;
                    }
                    return thisTag - otherTag;
                }
                return 1;
            }
            return (obj != null) ? -1 : 0;
        }

        /// <summary>
        /// The cast throws InvalidCastException when obj is not a SubCommandResult.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((SubCommandResult)obj);
        }

        /// <summary>
        /// The comparer is ignored. The typed comparison handles every case, including the item
        /// comparison for Results.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            return this.CompareTo((SubCommandResult)obj);
        }

        /// <summary>
        /// A Result hashes to -1640531527 plus its item, because the shift terms are zero while
        /// hash starts at 0. For example, Result 5 gives -1640531522. Failure hashes to its tag, 1.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                if (this is Result)
                {
                    int hash = 0;
                    // Integer addition here wraps silently on overflow, so a large item gives a
                    // negative or shifted hash without error.
                    hash = -1640531527 + (((Result)this).item + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return Tag;
            }
            return 0;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(GetEqualityComparer());
        }

        /// <summary>
        /// A null or foreign object gives false. Otherwise it defers to the typed Equals, so the
        /// comparer argument plays no part.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                SubCommandResult other = obj as SubCommandResult;
                return other != null && Equals(other);
            }
            return obj == null;
        }

        /// <summary>
        /// Equal when the tags match and, for two Results, the items match. Two Failure values are
        /// always equal.
        /// </summary>
        public bool Equals(SubCommandResult obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (Tag == obj.Tag)
                    {
                        if (this is Result)
                        {
                            return ((Result)this).item == ((Result)obj).item;
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            return obj is SubCommandResult && Equals((SubCommandResult)obj);
        }

        internal static IComparer GetComparer()
        {
            return LanguagePrimitives.GenericComparer;
        }

        internal static IEqualityComparer GetEqualityComparer()
        {
            return LanguagePrimitives.GenericEqualityComparer;
        }

        /// <summary>
        /// The Result case. Its single integer is the only data compared, hashed and shown in the
        /// debugger.
        /// </summary>
        [Serializable]
        [DebuggerTypeProxy(typeof(SuccessDebugView))]
        [DebuggerDisplay("{GetDebugText(),nq}")]
        internal class Result : SubCommandResult
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int item;

            [DebuggerNonUserCode]
            internal Result(int item)
            {
                this.item = item;
            }

            /// <summary>
            /// Read-only access to the integer, which is fixed at construction.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            internal int Item
            {
                get
                {
                    return item;
                }
            }
        }

        /// <summary>
        /// The Failure case. It carries no data, and only the shared _unique_Failure instance is
        /// created in this code.
        /// </summary>
        [Serializable]
        [DebuggerTypeProxy(typeof(FailureDebugView))]
        [DebuggerDisplay("{GetDebugText(),nq}")]
        internal class _Failure : SubCommandResult
        {
            [DebuggerNonUserCode]
            internal _Failure()
            {
            }
        }

        /// <summary>
        /// Debugger view for Result, named in the DebuggerTypeProxy attribute. It shows the integer
        /// as Value instead of the hidden item field.
        /// </summary>
        internal class SuccessDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Result result;

            [DebuggerNonUserCode]
            public SuccessDebugView(Result result)
            {
                this.result = result;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public int Value
            {
                get
                {
                    return result.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for the Failure case. It keeps the instance but shows no members, since
        /// the case has no data.
        /// </summary>
        internal class FailureDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal _Failure failure;

            [DebuggerNonUserCode]
            public FailureDebugView(_Failure failure)
            {
                this.failure = failure;
            }
        }
    }
}
