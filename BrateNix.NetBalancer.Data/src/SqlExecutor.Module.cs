using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using NLog;

/// <summary>
/// The module values of SqlExecutor, the steps that start SqliteStore.cs's closures, and the SQL
/// of every command.
/// </summary>
public static partial class SqlExecutor
{
    private static string databasePath;
    /// <summary>
    /// This task has already completed with 0, so waiting on it never blocks.
    /// </summary>
    private static readonly Task<int> idleTask = Task.FromResult(0);
    /// <summary>
    /// MinValue lets the first full queue start a batch at once, because any DateTime.Now minus
    /// ThrottleSeconds is later.
    /// </summary>
    private static DateTime lastThrottleTime = DateTime.MinValue;
    private static readonly Logger logger = LoggerHolder.Log;
    // "db_enabled": while false, the commands in filteredCommands are dropped
    private static bool databaseEnabled = true;
    // "db_flush_interval" until the stored setting is read
    private static int throttleSeconds = 10;
    private static readonly ConcurrentQueue<Tuple<SqlCommand, FSharpList<object>>> pendingCommands = new ConcurrentQueue<Tuple<SqlCommand, FSharpList<object>>>();

    /// <summary>
    /// The commands that record what the machine does.
    /// </summary>
    private static readonly FSharpList<SqlCommand> filteredCommands = ListModule.OfArray(new[]
    {
        SqlCommand.InsertIcon, SqlCommand.InsertUser, SqlCommand.InsertExecutable, SqlCommand.InsertProcess,
        SqlCommand.UpdateProcess, SqlCommand.InsertAdapter, SqlCommand.InsertSession, SqlCommand.UpdateSession,
        SqlCommand.InsertConnection, SqlCommand.StopConnection, SqlCommand.UpdateConnectionAdapter, SqlCommand.InsertTraffic
    });

    internal static FSharpAsync<SubCommandResult> ProcessQueue(SQLiteCommand sqliteCommand, ConcurrentQueue<Tuple<SqlCommand, FSharpList<object>>> commands, int expiration, int returnValue)
    {
        // Invoke(null) runs the closure's body as soon as it is called. The Async wrappers in
        // SqlExecutor.cs put these calls inside Delay, so that only happens once the async starts.
        return new CommandQueueWorker(sqliteCommand, commands, expiration, returnValue).Invoke(null);
    }

    internal static FSharpAsync<int> ExecuteWithSpeed(SQLiteCommand sqliteCommand, int index, int count, double elapsed, Speed speed)
    {
        return new ThrottledFlush(sqliteCommand, index, count, elapsed, speed).Invoke(null);
    }

    internal static FSharpAsync<int> RunBatch(Speed speed)
    {
        return new DatabaseFlushRunner(speed).Invoke(null);
    }

    internal static FSharpAsync<Unit> UpgradeDatabase(string fileName)
    {
        return new SchemaInitializer(fileName).Invoke(null);
    }

    /// <summary>
    /// Binds a function under the name its SQLiteFunction attribute gives.
    /// </summary>
    internal static void BindFunction(SQLiteConnection connection, SQLiteFunction function)
    {
        // First throws InvalidOperationException when the function's type has no
        // SQLiteFunctionAttribute, so only attributed types can be bound.
        var attribute = (SQLiteFunctionAttribute)GetAttributes(function.GetType(), GetTypeFromHandle(typeof(SQLiteFunctionAttribute).TypeHandle)).First();
        BindFunction(connection, attribute, function);
    }

    /// <summary>
    /// Binds the values of a command as @1, @2, ... in list order.
    /// </summary>
    [Serializable]
    internal class CommandParameterBinder : OptimizedClosures.FSharpFunc<int, object, Unit>
    {
        private readonly SQLiteCommand command;

        internal CommandParameterBinder(SQLiteCommand command)
        {
            this.command = command;
        }

        public override Unit Invoke(int index, object value)
        {
            // index is zero-based, so the first value becomes @1 and the tenth becomes @10.
            command.Parameters.AddWithValue("@" + (index + 1), value);
            // The F# unit value is represented by null.
            return null;
        }
    }

    /// <summary>
    /// Adds no behaviour to CommandParameterBinder.
    /// </summary>
    [Serializable]
    internal class ScalarParameterBinder : CommandParameterBinder
    {
        internal ScalarParameterBinder(SQLiteCommand command) : base(command)
        {
        }
    }

    /// <summary>
    /// Adds no behaviour to CommandParameterBinder.
    /// </summary>
    [Serializable]
    internal class QueryParameterBinder : CommandParameterBinder
    {
        internal QueryParameterBinder(SQLiteCommand command) : base(command)
        {
        }
    }

    /// <summary>
    /// The SQL of each command; values come in as @1, @2, ... in the order the callers bind them.
    /// </summary>
    internal static string GetSql(SqlCommand command)
    {
        // Tags follow SqlCommand's declaration order. Any tag above 21 falls to the default
        // branch, which is the MigrateSchemaTo4 SQL.
        switch (command.Tag)
        {
            case 0: // BuildSchema
                // A fresh file is stamped with version 4, so it needs none of the MigrateSchemaTo
                // scripts. This script must match the state the last migration produces.
                return @"
        CREATE TABLE settings (name TEXT PRIMARY KEY, value);
        INSERT INTO settings (name, value) VALUES ('schema_version', '4');
        CREATE TABLE icons (id TEXT PRIMARY KEY, body BLOB);
        CREATE TABLE users (id TEXT PRIMARY KEY, name TEXT);
        CREATE TABLE file_names (id INTEGER PRIMARY KEY, name TEXT UNIQUE);
        CREATE TABLE executables (id INTEGER PRIMARY KEY, file_name_id INTEGER, path TEXT, created_at INTEGER,
            modified_at INTEGER, description TEXT, version TEXT, size INTEGER, company TEXT, owner TEXT, icon_id TEXT,
            UNIQUE (path, modified_at));
        CREATE TABLE sessions (id INTEGER PRIMARY KEY, started_at INTEGER, stopped_at INTEGER, user TEXT);
        CREATE TABLE processes (id INTEGER PRIMARY KEY, pid INTEGER, executable_id INTEGER, started_at INTEGER,
            stopped_at INTEGER, user_id TEXT, arguments TEXT, session INTEGER);
        CREATE TABLE adapters (id TEXT PRIMARY KEY, name TEXT, type INTEGER, mac TEXT, idx INTEGER, guid BLOB,
            description TEXT, detected_at INTEGER);
        CREATE TABLE connections (id BLOB PRIMARY KEY, protocol INTEGER, adapter_id TEXT, state INTEGER,
            process_id INTEGER, started_at INTEGER, local_ip BLOB, local_port INTEGER, remote_ip BLOB,
            remote_port INTEGER, stopped_at INTEGER, user_id TEXT);
        CREATE TABLE telemetry (id INTEGER PRIMARY KEY, at INTEGER, category TEXT, name TEXT, value TEXT, session INTEGER);
        CREATE TABLE protocols (id INTEGER PRIMARY KEY, name TEXT);
        CREATE TABLE traffic (id INTEGER PRIMARY KEY, adapter_id TEXT, connection_id BLOB, protocol_id INTEGER,
            direction TEXT, pid INTEGER, at INTEGER, up INTEGER, down INTEGER, packets INTEGER);
        CREATE INDEX traffic_at ON traffic (at)";
            case 1: // InsertIcon
                // OR IGNORE keeps the first body stored under an id, and later bodies for that id
                // are dropped.
                return "INSERT OR IGNORE INTO icons (id, body) VALUES (@1, @2)";
            case 2: // InsertUser
                // OR REPLACE overwrites the name of an existing id.
                return "INSERT OR REPLACE INTO users (id, name) VALUES (@1, @2)";
            case 3: // InsertExecutable
                // @1, the file name, is used twice: once to insert it and once to look up its id.
                // UNIQUE (path, modified_at) turns a repeat of the same path and time into a
                // no-op.
                return @"
        INSERT OR IGNORE INTO file_names (name) VALUES (@1);
        INSERT OR IGNORE INTO executables (file_name_id, path, created_at, modified_at, description, version, size, company, owner, icon_id)
        VALUES ((SELECT id FROM file_names WHERE name = @1), @2, @3, @4, @5, @6, @7, @8, @9, @10)";
            case 4: // InsertProcess
                // In the executable lookup @3 is the path and @2 is the modification time, so the
                // values must be bound in that order. When no executable matches, executable_id is
                // NULL.
                return @"
        INSERT INTO processes (pid, executable_id, started_at, stopped_at, user_id, arguments, session)
        VALUES (@1, (SELECT id FROM executables WHERE path = @3 AND modified_at = @2), @4, @5, @6, @7, @8)";
            case 5: // UpdateProcess
                // A process is found by pid together with its start time, since the operating
                // system reuses pids.
                return "UPDATE processes SET stopped_at = @3 WHERE pid = @1 AND started_at = @2";
            case 6: // InsertAdapter
                return "INSERT OR REPLACE INTO adapters (id, name, type, mac, idx, guid, description, detected_at) VALUES (@1, @2, @3, @4, @5, @6, @7, @8)";
            case 7: // InsertSession
                return "INSERT INTO sessions (started_at, user) VALUES (@1, @2)";
            case 8: // UpdateSession
                // The session is matched by its start time in @2, and @1 holds the stop time.
                return "UPDATE sessions SET stopped_at = @1 WHERE started_at = @2";
            case 9: // InsertConnection
                return @"
        INSERT OR IGNORE INTO connections (id, protocol, adapter_id, state, process_id, started_at, local_ip, local_port, remote_ip, remote_port, stopped_at, user_id)
        VALUES (@4, @1, @2, @3, (SELECT id FROM processes WHERE pid = @5 ORDER BY started_at DESC LIMIT 1), @6, @7, @8, @9, @10, @11, @12)";
            case 10: // PruneEmptyConnections
                // Deletes every connection that no traffic row refers to. The IS NOT NULL filter
                // matters because NOT IN against a list holding a NULL matches nothing.
                return "DELETE FROM connections WHERE id NOT IN (SELECT connection_id FROM traffic WHERE connection_id IS NOT NULL)";
            case 11: // StopConnection
                return "UPDATE connections SET stopped_at = @2 WHERE id = @1";
            case 12: // UpdateConnectionAdapter
                return "UPDATE connections SET adapter_id = @2 WHERE id = @1";
            case 13: // InsertTraffic: the flow statistics pass the protocol's name as @4
                return @"
        INSERT OR REPLACE INTO protocols (id, name) VALUES (@3, @4);
        INSERT INTO traffic (adapter_id, connection_id, protocol_id, direction, pid, at, up, down, packets)
        VALUES (@1, @2, @3, @4, @5, @6, @7, @8, @9)";
            case 14: // InsertTelemetry
                return "INSERT INTO telemetry (at, category, name, value, session) VALUES (@1, @2, @3, @4, @5)";
            case 15: // DeleteTelemetry
                return "DELETE FROM telemetry";
            case 16: // InsertSetting
                return "INSERT OR REPLACE INTO settings (name, value) VALUES (@1, @2)";
            case 17: // ResetSettings
                // schema_version survives a reset so that the upgrade steps still know the file's
                // version.
                return "DELETE FROM settings WHERE name <> 'schema_version'";
            case 18: // AggregateOldTraffic: rows before @2 become one row per @1 seconds
                // With @1 = 60, a row at 125 lands in the bucket at 120 (125 / 60 * 60 in integer
                // division). The temp table must hold the sums before the DELETE removes the
                // source rows. With @1 = 0 the division yields NULL for every at.
                return @"
        CREATE TEMP TABLE aggregated AS
            SELECT adapter_id, connection_id, protocol_id, direction, pid, at / @1 * @1 at,
                SUM(up) up, SUM(down) down, SUM(packets) packets
            FROM traffic WHERE at < @2
            GROUP BY at / @1, adapter_id, connection_id, protocol_id, direction, pid;
        DELETE FROM traffic WHERE at < @2;
        INSERT INTO traffic (adapter_id, connection_id, protocol_id, direction, pid, at, up, down, packets)
            SELECT adapter_id, connection_id, protocol_id, direction, pid, at, up, down, packets FROM aggregated;
        DROP TABLE aggregated";
            case 19: // PruneOldData
                return @"
        DELETE FROM traffic WHERE at < @1;
        DELETE FROM telemetry WHERE at < @1";
            case 20: // MigrateSchemaTo2
                return @"
        CREATE TABLE IF NOT EXISTS telemetry (id INTEGER PRIMARY KEY, at INTEGER, category TEXT, name TEXT, value TEXT, session INTEGER);
        UPDATE settings SET value = '2' WHERE name = 'schema_version'";
            case 21: // MigrateSchemaTo3
                return @"
        CREATE TABLE IF NOT EXISTS protocols (id INTEGER PRIMARY KEY, name TEXT);
        INSERT OR IGNORE INTO protocols (id) SELECT DISTINCT protocol_id FROM traffic;
        UPDATE settings SET value = '3' WHERE name = 'schema_version'";
            default: // MigrateSchemaTo4
                return @"
        CREATE INDEX IF NOT EXISTS traffic_at ON traffic (at);
        UPDATE settings SET value = '4' WHERE name = 'schema_version'";
        }
    }
}
