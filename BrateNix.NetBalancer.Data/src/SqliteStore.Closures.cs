using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using ConcurrentCommandQueue = System.Collections.Concurrent.ConcurrentQueue<System.Tuple<SqlExecutor.SqlCommand, Microsoft.FSharp.Collections.FSharpList<object>>>;
using ResultRows = System.Collections.Generic.List<System.Collections.Generic.List<object>>;

/// <summary>
/// The captured values of SqliteStore.cs's closures and the steps whose bodies it lacks.
/// </summary>
public static partial class SqlExecutor
{
  internal partial class DurationFormatter
  {
    /// <summary>
    /// This is the formatter left after the count was applied. It still needs the elapsed
    /// milliseconds.
    /// </summary>
    internal FSharpFunc<double, string> innerFormatter;

    public override string Invoke(double elapsed)
    {
      return innerFormatter.Invoke(elapsed);
    }
  }

  internal partial class CountDurationFormatter
  {
    internal FSharpFunc<int, FSharpFunc<double, string>> innerFormatter;

    public override FSharpFunc<double, string> Invoke(int affected)
    {
      // Printf formats are applied one argument at a time, so each argument yields a new wrapper:
      // first the affected count, then the duration.
      return new DurationFormatter(innerFormatter.Invoke(affected));
    }
  }

  internal partial class NextBatchContinuation
  {
    internal SQLiteCommand sqlCommand;
    internal ConcurrentCommandQueue commandsQueue;
    /// <summary>
    /// count is the room left in the transaction and acc the number of commands already run in it.
    /// A command is counted only after it has run.
    /// </summary>
    internal int count;
    internal int acc;
  }

  internal partial class BatchLogContinuation
  {
    internal SQLiteCommand sqlCommand;
    internal ConcurrentCommandQueue commandsQueue;
    internal int count;
    internal int acc;
    internal DateTime now;
  }

  internal partial class CommandExecution
  {
    internal SQLiteCommand sqlCommand;
    internal ConcurrentCommandQueue commandsQueue;
    internal int count;
    internal int acc;
    internal DateTime now;
    /// <summary>
    /// pars and sqlQuery come from the dequeued entry and belong to this one command only.
    /// </summary>
    internal FSharpList<object> pars;
    internal string sqlQuery;
  }

  internal partial class ParamsTextFormatter
  {
    internal FSharpFunc<FSharpList<object>, string> innerFormatter;

    public override string Invoke(FSharpList<object> parameters)
    {
      return innerFormatter.Invoke(parameters);
    }
  }

  internal partial class ParamsQueryFormatter
  {
    internal FSharpFunc<string, FSharpFunc<FSharpList<object>, string>> innerFormatter;

    public override FSharpFunc<FSharpList<object>, string> Invoke(string query)
    {
      return new ParamsTextFormatter(innerFormatter.Invoke(query));
    }
  }

  internal partial class ErrorQueryFormatter
  {
    internal FSharpFunc<string, FSharpFunc<string, FSharpFunc<FSharpList<object>, string>>> innerFormatter;

    public override FSharpFunc<string, FSharpFunc<FSharpList<object>, string>> Invoke(string message)
    {
      // The error format takes the message first, then the SQL text, then the parameter list.
      return new ParamsQueryFormatter(innerFormatter.Invoke(message));
    }
  }

  internal partial class CommandErrorHandler
  {
    internal FSharpList<object> pars;
    internal string sqlQuery;
  }

  internal partial class CommandQueueWorker
  {
    internal SQLiteCommand sqlCommand;
    internal ConcurrentCommandQueue commandsQueue;
    internal int count;
    internal int acc;
  }

  internal partial class FlushBatchContinuation
  {
    internal SQLiteCommand command;
    internal int count;
    internal int acc;
    internal Speed speed;
    internal DateTime now;

    /// <summary>
    /// After a ROLLBACK the loop goes on with the running total unchanged.
    /// </summary>
    public override FSharpAsync<int> Invoke(int affected)
    {
      // The duration still includes the failed commands and the ROLLBACK, and it sets the next
      // slow-mode pause. Nothing is logged for a rolled-back round.
      return ExecuteWithSpeedAsync(command, count, acc, (DateTime.Now - now).TotalMilliseconds, speed);
    }
  }

  internal partial class FlushMessageFormatter
  {
    internal FSharpFunc<int, string> innerFormatter;

    public override string Invoke(int elapsed)
    {
      return innerFormatter.Invoke(elapsed);
    }
  }

  internal partial class FlushCountFormatter
  {
    internal FSharpFunc<int, FSharpFunc<int, string>> innerFormatter;

    public override FSharpFunc<int, string> Invoke(int flushed)
    {
      return new FlushMessageFormatter(innerFormatter.Invoke(flushed));
    }
  }

  internal partial class FlushLogContinuation
  {
    internal SQLiteCommand command;
    internal int count;
    internal int acc;
    internal Speed speed;
    internal DateTime now;
    /// <summary>
    /// flushedCount is the number of commands committed in this transaction. It is added to acc
    /// only after COMMIT.
    /// </summary>
    internal int flushedCount;
  }

  internal partial class TransactionEndContinuation
  {
    internal SQLiteCommand command;
    internal int count;
    internal int acc;
    internal Speed speed;
    internal DateTime now;
  }

  internal partial class QueueDrainStart
  {
    internal SQLiteCommand command;
    internal int count;
    internal int acc;
    internal Speed speed;
    internal DateTime now;
  }

  internal partial class TransactionOpen
  {
    internal SQLiteCommand command;
    internal int count;
    internal int acc;
    internal Speed speed;
  }

  internal partial class ThrottledFlush
  {
    internal SQLiteCommand command;
    internal int count;
    internal int acc;
    /// <summary>
    /// prevDuration is in milliseconds and is 0 on the first round of a flush.
    /// </summary>
    internal double prevDuration;
    internal Speed speed;
  }

  internal partial class BatchSizeSelector
  {
    internal Speed speed;
  }

  internal partial class ConnectionCommandRunner
  {
    internal Speed speed;
    internal SQLiteConnection connection;
  }

  internal partial class ConnectionOpener
  {
    internal Speed speed;

    public override FSharpAsync<int> Invoke(SQLiteConnection connection)
    {
      // OpenAsync is awaited before ConnectionCommandRunner runs, so the functions are bound and
      // the command is created only on an open connection.
      return GetAsyncBuilder().Bind<Unit, int>(FSharpAsync.AwaitTask(OpenConnectionAsync(connection)), new ConnectionCommandRunner(speed, connection));
    }
  }

  internal partial class DatabaseFlushRunner
  {
    internal Speed speed;
  }

  internal partial class ScalarResultContinuation
  {
    internal DateTime now;

    public override FSharpAsync<object> Invoke(object value)
    {
      // The scalar is passed on as it is, so a NULL column arrives as DBNull. Rows read by the
      // query path turn DBNull into null instead.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(value);
    }
  }

  internal partial class ScalarQueryExecutor
  {
    internal string sql;
    internal FSharpList<object> pars;
    internal DateTime now;
  }

  internal partial class ScalarCommandRunner
  {
    internal string sql;
    internal FSharpList<object> pars;
    internal DateTime now;
    internal SQLiteConnection connection;
  }

  internal partial class ScalarConnectionOpener
  {
    internal string sql;
    internal FSharpList<object> pars;
    internal DateTime now;

    public override FSharpAsync<object> Invoke(SQLiteConnection connection)
    {
      return GetAsyncBuilder().Bind<Unit, object>(FSharpAsync.AwaitTask(OpenAsync(connection)), new ScalarCommandRunner(sql, pars, now, connection));
    }
  }

  internal partial class ScalarConnectionFactory
  {
    internal string sql;
    internal FSharpList<object> pars;
    internal DateTime now;
  }

  internal partial class ScalarFlushStart
  {
    internal string sql;
    internal FSharpList<object> pars;
  }

  internal partial class ReaderReadAsync
  {
    internal DbDataReader reader;
  }

  internal partial class ReaderValueCollector
  {
    internal List<object> line;
  }

  internal partial class ReaderFieldCollector
  {
    internal DbDataReader reader;
    internal List<object> line;
  }

  internal partial class RowResultCollector
  {
    /// <summary>
    /// All row collectors of one query share this reference, so they fill a single list.
    /// </summary>
    internal FSharpRef<ResultRows> result;
    internal List<object> line;
  }

  internal partial class RowReaderLoop
  {
    internal FSharpRef<ResultRows> result;
    internal DbDataReader reader;
  }

  internal partial class QueryResultProvider
  {
    internal DateTime now;
    internal FSharpRef<ResultRows> result;

    public override FSharpAsync<ResultRows> Invoke(Unit unit)
    {
      // This runs only after the read loop has ended, so the list is complete when it is returned.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(result.contents);
    }
  }

  internal partial class QueryReaderHandler
  {
    internal DateTime now;
    internal FSharpRef<ResultRows> result;
  }

  internal partial class QueryCommandExecutor
  {
    internal string sql;
    internal FSharpList<object> pars;
    internal DateTime now;
  }

  internal partial class QueryCommandRunner
  {
    internal string sql;
    internal FSharpList<object> pars;
    internal DateTime now;
    internal SQLiteConnection connection;
  }

  internal partial class QueryConnectionRunner
  {
    internal string sql;
    internal FSharpList<object> pars;
    internal DateTime now;

    public override FSharpAsync<ResultRows> Invoke(SQLiteConnection connection)
    {
      return GetAsyncBuilder().Bind<Unit, ResultRows>(FSharpAsync.AwaitTask(OpenAsync(connection)), new QueryCommandRunner(sql, pars, now, connection));
    }
  }

  internal partial class QueryConnectionFactory
  {
    internal string sql;
    internal FSharpList<object> pars;
    internal DateTime now;
  }

  internal partial class QueryStartRunner
  {
    internal string sql;
    internal FSharpList<object> pars;
  }

  internal partial class MigrationStepContinuation
  {
    internal DateTime now;

    public override FSharpAsync<Unit> Invoke(int affected)
    {
      // {0:0} rounds to whole milliseconds, so 12.6 ms is logged as 13. The flush log truncates
      // instead.
      Logger.Info(string.Format("DB schema migrated in {0:0} ms", (DateTime.Now - now).TotalMilliseconds));
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }
  }

  internal partial class SchemaMigrationTo2
  {
    internal DateTime now;
  }

  internal partial class SchemaMigrationOpener2
  {
    internal DateTime now;
  }

  internal partial class SchemaStepContinuation
  {
    internal DateTime now;

    public override FSharpAsync<Unit> Invoke(int affected)
    {
      Logger.Info(string.Format("DB schema migrated in {0:0} ms", (DateTime.Now - now).TotalMilliseconds));
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }
  }

  internal partial class SchemaMigrationTo3
  {
    internal DateTime now;
  }

  internal partial class SchemaMigrationOpener3
  {
    internal DateTime now;
  }

  internal partial class SchemaVersionStepContinuation
  {
    internal DateTime now;

    public override FSharpAsync<Unit> Invoke(int affected)
    {
      Logger.Info(string.Format("DB schema migrated in {0:0} ms", (DateTime.Now - now).TotalMilliseconds));
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }
  }

  internal partial class SchemaMigrationTo4
  {
    internal DateTime now;
  }

  internal partial class SchemaMigrationOpener4
  {
    internal DateTime now;
  }

  internal partial class DatabaseFileCleanup
  {
    /// <summary>
    /// file is the schema file path used to rebuild the database after the old file has been
    /// deleted.
    /// </summary>
    internal string file;
  }

  internal partial class SchemaInitializer
  {
    internal string file;
  }
}
