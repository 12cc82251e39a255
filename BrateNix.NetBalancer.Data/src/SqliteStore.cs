/*
 * Runs SQL against a SQLite file through chains of F# async steps, where each step is a small
 * function object that captures its inputs and hands the next step to the async builder. Writes
 * wait in the shared PendingCommands queue and are drained in transactions of up to 50 or 10000
 * commands, and each transaction ends with COMMIT or, after a failed command, ROLLBACK. Scalar and
 * row queries first await RunBatchAsync(Speed.Fast) so queued writes land before the read, then
 * use a fresh connection. At startup the stored schema_version selects one migration step, and an
 * AggregateException there deletes the database file and calls Initialize.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using NLog;
using CommandQueue = System.Tuple<SqlExecutor.SqlCommand, Microsoft.FSharp.Collections.FSharpList<object>>;
using ConcurrentCommandQueue = System.Collections.Concurrent.ConcurrentQueue<System.Tuple<SqlExecutor.SqlCommand, Microsoft.FSharp.Collections.FSharpList<object>>>;
using ResultRows = System.Collections.Generic.List<System.Collections.Generic.List<object>>;

public static partial class SqlExecutor
{
  /// <summary>
  /// String identity function built on Operators.Identity; it has the continuation shape
  /// PrintFormatToStringThen expects.
  /// </summary>
  [Serializable]
  internal class IdentityTextOne : FSharpFunc<string, string>
  {
    internal IdentityTextOne()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  /// <summary>
  /// Continuation for PrintFormatToStringThen in BatchLogContinuation: the printf engine passes it
  /// the finished message, and returning it unchanged makes the formatter yield that string.
  /// </summary>
  [Serializable]
  internal class PassThroughText : FSharpFunc<string, string>
  {
    internal PassThroughText()
    {
    }

    public override string Invoke(string text)
    {
      return text;
    }
  }

  [Serializable]
  internal partial class DurationFormatter : FSharpFunc<double, string>
  {
    /// <summary>
    /// Stores the formatter it wraps in innerFormatter; the wrapper has the same double-to-string
    /// shape as the function it holds.
    /// </summary>
    internal DurationFormatter(FSharpFunc<double, string> formatter)
    {
      innerFormatter = formatter;
    }
  }

  [Serializable]
  internal partial class CountDurationFormatter : FSharpFunc<int, FSharpFunc<double, string>>
  {
    /// <summary>
    /// Wraps the curried formatter built from the "Executed 1 command ..." pattern;
    /// BatchLogContinuation applies it to the affected-row count and then to the elapsed
    /// milliseconds through InvokeFast.
    /// </summary>
    internal CountDurationFormatter(FSharpFunc<int, FSharpFunc<double, string>> formatter)
    {
      innerFormatter = formatter;
    }
  }

  [Serializable]
  internal partial class NextBatchContinuation : FSharpFunc<Unit, FSharpAsync<SubCommandResult>>
  {
    /// <summary>
    /// Captures the shared command and queue, plus the batch counters as they stood before the
    /// command that just finished.
    /// </summary>
    internal NextBatchContinuation(SQLiteCommand command, ConcurrentCommandQueue queue, int remaining, int executed)
    {
      this.sqlCommand = command;
      this.commandsQueue = queue;
      this.count = remaining;
      this.acc = executed;
    }

    public override FSharpAsync<SubCommandResult> Invoke(Unit unit)
    {
      // Advances after one successful command: one fewer left in the batch quota and one more
      // counted as executed. With remaining 10000 and executed 0, the next call is
      // ProcessQueueAsync(..., 9999, 1).
      return ProcessQueueAsync(sqlCommand, commandsQueue, count - 1, acc + 1);
    }
  }

  [Serializable]
  internal partial class BatchLogContinuation : FSharpFunc<int, FSharpAsync<SubCommandResult>>
  {
    /// <summary>
    /// started is the moment CommandQueueWorker began handling this entry, so the measured time
    /// covers dequeuing, parameter binding and execution.
    /// </summary>
    internal BatchLogContinuation(SQLiteCommand command, ConcurrentCommandQueue queue, int remaining, int executed, DateTime started)
    {
      this.sqlCommand = command;
      this.commandsQueue = queue;
      this.count = remaining;
      this.acc = executed;
      this.now = started;
    }

    /// <summary>
    /// affected is the row count ExecuteNonQueryAsync reported for this one command; it appears
    /// only in the log text and does not change the executed counter.
    /// </summary>
    public override FSharpAsync<SubCommandResult> Invoke(int affected)
    {
      double elapsed;
      var duration = DateTime.Now - now;
      elapsed = duration.TotalMilliseconds;
      var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      FSharpAsync<Unit> logStep;
      // Only commands taking strictly more than 50 ms are logged. For example, 51.2 ms is logged
      // as "... in 51 ms" because %.0f rounds, while exactly 50 ms is not logged.
      if (elapsed > 50d)
      {
        var logger = Logger;
        var format = PrintfModule.PrintFormatToStringThen<string, FSharpFunc<int, FSharpFunc<double, string>>>(new PassThroughText(),
          new PrintfFormat<FSharpFunc<int, FSharpFunc<double, string>>, Unit, string, string, Tuple<int, double>>("Executed 1 command with %d SQL entities in %.0f ms"));
        logger.Info(FSharpFunc<int, double>.InvokeFast<string>(new CountDurationFormatter(format), affected, elapsed));
        // The SQL text is written as a second Info entry right after the timing line; parameter
        // values are not included in it.
        Logger.Info(sqlCommand.CommandText);
        logStep = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
      else
      {
        logStep = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
      // Both branches yield an empty async, so the branches differ only in the logging side
      // effect. Delay keeps NextBatchContinuation from running until after the log step.
      return builder.Combine<SubCommandResult>(logStep, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<SubCommandResult>(new NextBatchContinuation(sqlCommand, commandsQueue, count, acc)));
    }
  }

  [Serializable]
  internal partial class CommandExecution : FSharpFunc<Unit, FSharpAsync<SubCommandResult>>
  {
    internal CommandExecution(SQLiteCommand command, ConcurrentCommandQueue queue, int remaining, int executed, DateTime started, FSharpList<object> parameters, string query)
    {
      this.sqlCommand = command;
      this.commandsQueue = queue;
      this.count = remaining;
      this.acc = executed;
      this.now = started;
      this.pars = parameters;
      this.sqlQuery = query;
    }

    public override FSharpAsync<SubCommandResult> Invoke(Unit unit)
    {
      // One SQLiteCommand object is reused for every queued entry in the transaction, so the
      // previous entry's parameters are cleared before the new text and values are set. Otherwise
      // stale parameters would stay attached to the next statement.
      ClearParameters(GetParameters(sqlCommand));
      SetCommandText(sqlCommand, sqlQuery);
      // CommandParameterBinder receives each value together with its zero-based position in pars,
      // so the order of the list decides the binding order.
      SeqModule.IterateIndexed<object>(new CommandParameterBinder(sqlCommand), pars);
      // An exception thrown by execution surfaces inside the TryWith that CommandQueueWorker set
      // up, where CommandErrorHandler turns it into SubCommandResult.Failure.
      return GetAsyncBuilder().Bind<int, SubCommandResult>(FSharpAsync.AwaitTask<int>(RunNonQueryAsync(sqlCommand)),
        new BatchLogContinuation(sqlCommand, commandsQueue, count, acc, now));
    }

    internal static SQLiteParameterCollection GetParameters(SQLiteCommand command)
    {
      return command.Parameters;
    }

    internal static void ClearParameters(DbParameterCollection parameters)
    {
      parameters.Clear();
    }

    internal static void SetCommandText(DbCommand command, string text)
    {
      command.CommandText = text;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task<int> RunNonQueryAsync(DbCommand command)
    {
      return command.ExecuteNonQueryAsync();
    }
  }

  /// <summary>
  /// String pass-through used as the PrintFormatToStringThen continuation for the error message in
  /// CommandErrorHandler.
  /// </summary>
  [Serializable]
  internal class ErrorTextPassThrough : FSharpFunc<string, string>
  {
    internal ErrorTextPassThrough()
    {
    }

    public override string Invoke(string text)
    {
      return text;
    }
  }

  [Serializable]
  internal partial class ParamsTextFormatter : FSharpFunc<FSharpList<object>, string>
  {
    /// <summary>
    /// Stores the wrapped formatter that still awaits the parameter list, the last argument of the
    /// error message.
    /// </summary>
    internal ParamsTextFormatter(FSharpFunc<FSharpList<object>, string> formatter)
    {
      innerFormatter = formatter;
    }
  }

  [Serializable]
  internal partial class ParamsQueryFormatter : FSharpFunc<string, FSharpFunc<FSharpList<object>, string>>
  {
    /// <summary>
    /// Stores the wrapped formatter that still awaits the SQL text and then the parameter list.
    /// </summary>
    internal ParamsQueryFormatter(FSharpFunc<string, FSharpFunc<FSharpList<object>, string>> formatter)
    {
      innerFormatter = formatter;
    }
  }

  [Serializable]
  internal partial class ErrorQueryFormatter : FSharpFunc<string, FSharpFunc<string, FSharpFunc<FSharpList<object>, string>>>
  {
    /// <summary>
    /// Wraps the curried three-argument error formatter; CommandErrorHandler applies the message,
    /// the SQL and the parameters to it in one InvokeFast call.
    /// </summary>
    internal ErrorQueryFormatter(FSharpFunc<string, FSharpFunc<string, FSharpFunc<FSharpList<object>, string>>> formatter)
    {
      innerFormatter = formatter;
    }
  }

  [Serializable]
  internal partial class CommandErrorHandler : FSharpFunc<Exception, FSharpAsync<SubCommandResult>>
  {
    /// <summary>
    /// Holds the failing entry's parameters and SQL text so the error log can name the exact
    /// statement and values.
    /// </summary>
    internal CommandErrorHandler(FSharpList<object> parameters, string query)
    {
      this.pars = parameters;
      this.sqlQuery = query;
    }

    public override FSharpAsync<SubCommandResult> Invoke(Exception error)
    {
      string message;
      // When the exception wraps another, the wrapped exception's message is logged; otherwise the
      // exception's own message is used. Only one level of nesting is unwrapped.
      if (GetInnerException(error) != null)
      {
        message = GetMessage(GetInnerException(error));
      }
      else
      {
        message = GetMessage(error);
      }
      var logger = Logger;
      // %A renders the parameter list in F# structured form, for example [1; "x"], and %s inserts
      // the message and SQL unchanged.
      var format = PrintfModule.PrintFormatToStringThen<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<FSharpList<object>, string>>>>(new ErrorTextPassThrough(),
        new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<FSharpList<object>, string>>>, Unit, string, string, Tuple<string, string, FSharpList<object>>>("DB ERROR: %s\r\nSQL: %s \r\nParams: %A"));
      LogError(logger, FSharpFunc<string, string>.InvokeFast<FSharpList<object>, string>(new ErrorQueryFormatter(format), message, sqlQuery, pars));
      // The exception is not rethrown. The failure becomes a value, and TransactionEndContinuation
      // (bound in QueueDrainStart) answers it with ROLLBACK. No further entries are dequeued for
      // this batch.
      return GetAsyncBuilder().Return<SubCommandResult>(SubCommandResult.Failure);
    }

    internal static Exception GetInnerException(Exception error)
    {
      return error.InnerException;
    }

    internal static string GetMessage(Exception error)
    {
      return error.Message;
    }

    internal static void LogError(Logger logger, string message)
    {
      logger.Error(message);
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  [Serializable]
  internal partial class CommandQueueWorker : FSharpFunc<Unit, FSharpAsync<SubCommandResult>>
  {
    /// <summary>
    /// remaining is how many more commands this transaction may run, and executed is how many it
    /// has already run.
    /// </summary>
    internal CommandQueueWorker(SQLiteCommand command, ConcurrentCommandQueue queue, int remaining, int executed)
    {
      this.sqlCommand = command;
      this.commandsQueue = queue;
      this.count = remaining;
      this.acc = executed;
    }

    public override FSharpAsync<SubCommandResult> Invoke(Unit unit)
    {
      // A batch that has used up its quota stops here even if the queue still holds entries; those
      // entries stay queued for the next transaction.
      if (count == 0)
      {
        return GetAsyncBuilder().Return<SubCommandResult>(SubCommandResult.CreateSuccess(acc));
      }
      // Timestamp taken before dequeuing and binding; BatchLogContinuation compares it with the
      // finish time for its 50 ms threshold.
      var started = DateTime.Now;
      CommandQueue entry = null;
      // TryDequeue removes the entry at once. Neither CommandErrorHandler nor
      // TransactionEndContinuation puts it back, so after a failure or ROLLBACK the entry's
      // effects are undone but the entry is no longer queued.
      if (commandsQueue.TryDequeue(out entry))
      {
        SqlCommand queuedCommand = entry.Item1;
        FSharpList<object> parameters = entry.Item2;
        // GetSql maps the queued SqlCommand value to its SQL text. The same text goes to both
        // execution and the error handler, so a failure log shows the statement that ran.
        string sqlText = GetSql(queuedCommand);
        return GetAsyncBuilder().TryWith<SubCommandResult>(
          GetAsyncBuilder().Delay<SubCommandResult>(new CommandExecution(sqlCommand, commandsQueue, count, acc, started, parameters, sqlText)),
          new CommandErrorHandler(parameters, sqlText));
      }
      // An empty queue ends the batch early as a success that carries the commands executed so
      // far, and no transaction failure is signalled.
      return GetAsyncBuilder().Return<SubCommandResult>(SubCommandResult.CreateSuccess(acc));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  /// <summary>
  /// Runs after the slow-mode Sleep and yields unit, so the pause can be combined with the
  /// transaction step.
  /// </summary>
  [Serializable]
  internal class SlowDelayContinuation : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    internal SlowDelayContinuation()
    {
    }

    public override FSharpAsync<Unit> Invoke(Unit unit)
    {
      return GetAsyncBuilder().Return<Unit>(null);
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  /// <summary>
  /// Another string identity function built on Operators.Identity.
  /// </summary>
  [Serializable]
  internal class IdentityTextTwo : FSharpFunc<string, string>
  {
    internal IdentityTextTwo()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  [Serializable]
  internal partial class FlushBatchContinuation : FSharpFunc<int, FSharpAsync<int>>
  {
    /// <summary>
    /// Carries the flush state across the ROLLBACK. acc arrives unchanged from
    /// TransactionEndContinuation, so the rolled-back batch's commands are not added to the running
    /// total at this point.
    /// </summary>
    internal FlushBatchContinuation(SQLiteCommand sqlCommand, int batchSize, int flushed, Speed flushSpeed, DateTime started)
    {
      this.command = sqlCommand;
      this.count = batchSize;
      this.acc = flushed;
      this.speed = flushSpeed;
      this.now = started;
    }
  }

  /// <summary>
  /// String pass-through used as the PrintFormatToStringThen continuation for the "Flushed ..."
  /// message.
  /// </summary>
  [Serializable]
  internal class FlushTextPassThrough : FSharpFunc<string, string>
  {
    internal FlushTextPassThrough()
    {
    }

    public override string Invoke(string text)
    {
      return text;
    }
  }

  [Serializable]
  internal partial class FlushMessageFormatter : FSharpFunc<int, string>
  {
    /// <summary>
    /// Stores the wrapped formatter that still awaits the elapsed milliseconds as an int.
    /// </summary>
    internal FlushMessageFormatter(FSharpFunc<int, string> formatter)
    {
      innerFormatter = formatter;
    }
  }

  [Serializable]
  internal partial class FlushCountFormatter : FSharpFunc<int, FSharpFunc<int, string>>
  {
    /// <summary>
    /// Wraps the curried formatter for "Flushed %d SQL entities in %d ms"; FlushLogContinuation
    /// applies the executed count and then the truncated duration.
    /// </summary>
    internal FlushCountFormatter(FSharpFunc<int, FSharpFunc<int, string>> formatter)
    {
      innerFormatter = formatter;
    }
  }

  [Serializable]
  internal partial class FlushLogContinuation : FSharpFunc<int, FSharpAsync<int>>
  {
    /// <summary>
    /// executed is the number of commands the committed batch ran, taken from the Success value;
    /// acc is the total from earlier batches.
    /// </summary>
    internal FlushLogContinuation(SQLiteCommand sqlCommand, int batchSize, int flushed, Speed flushSpeed, DateTime started, int executed)
    {
      this.command = sqlCommand;
      this.count = batchSize;
      this.acc = flushed;
      this.speed = flushSpeed;
      this.now = started;
      this.flushedCount = executed;
    }

    /// <summary>
    /// affected is the value COMMIT's ExecuteNonQuery reported; the log and the running total use
    /// executed instead.
    /// </summary>
    public override FSharpAsync<int> Invoke(int affected)
    {
      double elapsed;
      // Elapsed time runs from the timestamp taken in TransactionOpen, so it spans BEGIN, every
      // command in the batch and COMMIT.
      var duration = DateTime.Now - now;
      elapsed = duration.TotalMilliseconds;
      var logger = Logger;
      var format = PrintfModule.PrintFormatToStringThen<string, FSharpFunc<int, FSharpFunc<int, string>>>(new FlushTextPassThrough(),
        new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("Flushed %d SQL entities in %d ms"));
      // The (int) cast truncates, so 1234.9 ms is logged as 1234 ms.
      logger.Info(FSharpFunc<int, int>.InvokeFast<string>(new FlushCountFormatter(format), flushedCount, (int)elapsed));
      // Loops back for another batch with the running total raised by this batch and with this
      // batch's duration, which the slow path turns into a pause. For example, acc 10000 plus 2500
      // executed passes 12500.
      return ExecuteWithSpeedAsync(command, count, acc + flushedCount, elapsed, speed);
    }
  }

  [Serializable]
  internal partial class TransactionEndContinuation : FSharpFunc<SubCommandResult, FSharpAsync<int>>
  {
    internal TransactionEndContinuation(SQLiteCommand sqlCommand, int batchSize, int flushed, Speed flushSpeed, DateTime started)
    {
      this.command = sqlCommand;
      this.count = batchSize;
      this.acc = flushed;
      this.speed = flushSpeed;
      this.now = started;
    }

    /// <summary>
    /// Decides how the open transaction ends, based on what the queue drain returned.
    /// </summary>
    public override FSharpAsync<int> Invoke(SubCommandResult outcome)
    {
      // A single failed command rolls back every command in the batch, including those that
      // succeeded before it.
      if (outcome is SubCommandResult._Failure)
      {
        // Parameters left by the last queued entry are cleared so they are not attached to the
        // ROLLBACK statement.
        ClearParameters(GetParameters(command));
        SetCommandText(command, "ROLLBACK;");
        return GetAsyncBuilder().Bind<int, int>(FSharpAsync.AwaitTask<int>(RunNonQueryAsync(command)),
          new FlushBatchContinuation(command, count, acc, speed, now));
      }
      // Any outcome other than _Failure is cast to Result; its item is the number of commands the
      // batch ran, which feeds the commit log and the running total.
      var result = (SubCommandResult.Result)outcome;
      int executed = result.item;
      // Parameters are cleared here as well so the last entry's values do not travel with COMMIT.
      ClearParameters(GetParameters(command));
      SetCommandText(command, "COMMIT;");
      return GetAsyncBuilder().Bind<int, int>(FSharpAsync.AwaitTask<int>(RunNonQueryAsync(command)),
        new FlushLogContinuation(command, count, acc, speed, now, executed));
    }

    internal static SQLiteParameterCollection GetParameters(SQLiteCommand sqlCommand)
    {
      return sqlCommand.Parameters;
    }

    internal static void ClearParameters(DbParameterCollection parameters)
    {
      parameters.Clear();
    }

    internal static void SetCommandText(DbCommand sqlCommand, string text)
    {
      sqlCommand.CommandText = text;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task<int> RunNonQueryAsync(DbCommand sqlCommand)
    {
      return sqlCommand.ExecuteNonQueryAsync();
    }
  }

  [Serializable]
  internal partial class QueueDrainStart : FSharpFunc<Unit, FSharpAsync<int>>
  {
    /// <summary>
    /// started is the transaction start from TransactionOpen, passed on untouched for the
    /// commit-time log.
    /// </summary>
    internal QueueDrainStart(SQLiteCommand sqlCommand, int batchSize, int flushed, Speed flushSpeed, DateTime started)
    {
      this.command = sqlCommand;
      this.count = batchSize;
      this.acc = flushed;
      this.speed = flushSpeed;
      this.now = started;
    }

    public override FSharpAsync<int> Invoke(Unit unit)
    {
      // Drains the shared PendingCommands queue with the batch size as quota and an executed
      // counter of 0. The running total acc is kept separate and is updated only after COMMIT.
      return GetAsyncBuilder().Bind<SubCommandResult, int>(ProcessQueueAsync(command, PendingCommands, count, 0),
        new TransactionEndContinuation(command, count, acc, speed, now));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  [Serializable]
  internal partial class TransactionOpen : FSharpFunc<Unit, FSharpAsync<int>>
  {
    /// <summary>
    /// Holds the batch size, the running total and the speed mode for one transaction cycle.
    /// </summary>
    internal TransactionOpen(SQLiteCommand sqlCommand, int batchSize, int flushed, Speed flushSpeed)
    {
      this.command = sqlCommand;
      this.count = batchSize;
      this.acc = flushed;
      this.speed = flushSpeed;
    }

    public override FSharpAsync<int> Invoke(Unit unit)
    {
      // Timing for the flush log starts here, before BEGIN is sent.
      var started = DateTime.Now;
      ClearParameters(GetParameters(command));
      SetCommandText(command, ConcatSql("PRAGMA encoding = 'UTF-8'; PRAGMA foreign_keys = ON; PRAGMA journal_mode = DELETE; \r\n", "BEGIN;"));
      // Ignore discards the row count; only completion matters before draining begins.
      return GetAsyncBuilder().Bind<Unit, int>(FSharpAsync.Ignore<int>(FSharpAsync.AwaitTask<int>(RunNonQueryAsync(command))),
        new QueueDrainStart(command, count, acc, speed, started));
    }

    internal static SQLiteParameterCollection GetParameters(SQLiteCommand sqlCommand)
    {
      return sqlCommand.Parameters;
    }

    internal static void ClearParameters(DbParameterCollection parameters)
    {
      parameters.Clear();
    }

    internal static string ConcatSql(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static void SetCommandText(DbCommand sqlCommand, string text)
    {
      sqlCommand.CommandText = text;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task<int> RunNonQueryAsync(DbCommand sqlCommand)
    {
      return sqlCommand.ExecuteNonQueryAsync();
    }
  }

  [Serializable]
  internal partial class ThrottledFlush : FSharpFunc<Unit, FSharpAsync<int>>
  {
    /// <summary>
    /// lastDuration is the previous batch's elapsed milliseconds; the slow path uses it to size the
    /// pause.
    /// </summary>
    internal ThrottledFlush(SQLiteCommand sqlCommand, int batchSize, int flushed, double lastDuration, Speed flushSpeed)
    {
      this.command = sqlCommand;
      this.count = batchSize;
      this.acc = flushed;
      this.prevDuration = lastDuration;
      this.speed = flushSpeed;
    }

    public override FSharpAsync<int> Invoke(Unit unit)
    {
      // The loop ends once the shared queue is empty and returns acc, the running total carried
      // through the batches.
      if (PendingCommands.IsEmpty)
      {
        return GetAsyncBuilder().Return<int>(acc);
      }
      var builder = GetAsyncBuilder();
      var slow = Speed.Slow;
      FSharpAsync<Unit> pause;
      // Slow mode pauses for ten times the previous batch's duration before the next transaction.
      // For example, a 35.7 ms batch gives Sleep(357), and a duration of 0 gives Sleep(0). Speed
      // values are compared structurally.
      if (speed.Equals((object)slow, GetEqualityComparer()))
      {
        pause = GetAsyncBuilder().Bind<Unit, Unit>(Sleep((int)(prevDuration * 10d)), new SlowDelayContinuation());
      }
      else
      {
        pause = GetZeroAsync(GetAsyncBuilder());
      }
      // Delay keeps TransactionOpen from running, and so from taking its start time, until the
      // pause has finished.
      return builder.Combine<int>(pause, GetAsyncBuilder().Delay<int>(new TransactionOpen(command, count, acc, speed)));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static System.Collections.IEqualityComparer GetEqualityComparer()
    {
      return LanguagePrimitives.GenericEqualityComparer;
    }

    internal static FSharpAsync<Unit> Sleep(int milliseconds)
    {
      return FSharpAsync.Sleep(milliseconds);
    }

    internal static FSharpAsync<Unit> GetZeroAsync(FSharpAsyncBuilder builder)
    {
      return builder.Zero();
    }
  }

  [Serializable]
  internal partial class BatchSizeSelector : FSharpFunc<SQLiteCommand, FSharpAsync<int>>
  {
    internal BatchSizeSelector(Speed flushSpeed)
    {
      speed = flushSpeed;
    }

    /// <summary>
    /// Slow mode uses transactions of 50 commands and any other speed uses 10000. The loop starts
    /// with a total of 0 and a previous duration of 0.
    /// </summary>
    public override FSharpAsync<int> Invoke(SQLiteCommand sqlCommand)
    {
      var command = sqlCommand;
      var slow = Speed.Slow;
      int batchSize;
      if (speed.Equals((object)slow, GetEqualityComparer()))
      {
        batchSize = 50;
      }
      else
      {
        batchSize = 10000;
      }
      return ExecuteWithSpeedAsync(command, batchSize, 0, 0d, speed);
    }

    internal static System.Collections.IEqualityComparer GetEqualityComparer()
    {
      return LanguagePrimitives.GenericEqualityComparer;
    }
  }

  [Serializable]
  internal partial class ConnectionCommandRunner : FSharpFunc<Unit, FSharpAsync<int>>
  {
    /// <summary>
    /// Holds the speed mode and the connection on which the functions are registered and the shared
    /// command is created.
    /// </summary>
    internal ConnectionCommandRunner(Speed flushSpeed, SQLiteConnection sqlConnection)
    {
      this.speed = flushSpeed;
      this.connection = sqlConnection;
    }

    /// <summary>
    /// The three SQL functions are bound to this connection before the command is created, so the
    /// queued statements run on it can call them. BindFunction registers a function on one
    /// connection only.
    /// </summary>
    public override FSharpAsync<int> Invoke(Unit unit)
    {
      var ipToCountry = new IpToCountrySqlFunction();
      BindFunction(connection, ipToCountry);
      var ipToStr = new IpToStrSqlFunction();
      BindFunction(connection, ipToStr);
      var fileName = new FileNameSqlFunction();
      BindFunction(connection, fileName);
      // Using disposes the command when the whole batch loop finishes or fails; one command object
      // serves every transaction on this connection.
      return GetAsyncBuilder().Using<SQLiteCommand, int>(CreateCommand(connection), new BatchSizeSelector(speed));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static SQLiteCommand CreateCommand(SQLiteConnection sqlConnection)
    {
      return new SQLiteCommand(sqlConnection);
    }
  }

  [Serializable]
  internal partial class ConnectionOpener : FSharpFunc<SQLiteConnection, FSharpAsync<int>>
  {
    /// <summary>
    /// Keeps the speed mode to pass on once the connection is open.
    /// </summary>
    internal ConnectionOpener(Speed flushSpeed)
    {
      speed = flushSpeed;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    /// <summary>
    /// Returns a Task that must complete before any command is created on the connection.
    /// </summary>
    internal static Task OpenConnectionAsync(DbConnection sqlConnection)
    {
      return sqlConnection.OpenAsync();
    }
  }

  [Serializable]
  internal partial class DatabaseFlushRunner : FSharpFunc<Unit, FSharpAsync<int>>
  {
    internal DatabaseFlushRunner(Speed flushSpeed)
    {
      speed = flushSpeed;
    }

    /// <summary>
    /// An empty queue returns 0 without opening or creating the database file.
    /// </summary>
    public override FSharpAsync<int> Invoke(Unit unit)
    {
      if (PendingCommands.IsEmpty)
      {
        return GetAsyncBuilder().Return<int>(0);
      }
      // Builds "Data Source=" + DatabasePath + ";Version=3;", so a path of data.db gives "Data
      // Source=data.db;Version=3;". Using disposes the connection when the flush chain ends,
      // including on error.
      return GetAsyncBuilder().Using<SQLiteConnection, int>(
        CreateConnection(ConcatConnectionString(ConcatConnectionString("Data Source=", DatabasePath), ";Version=3;"), true), new ConnectionOpener(speed));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static string ConcatConnectionString(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static SQLiteConnection CreateConnection(string connectionString, bool parseViaFramework)
    {
      return new SQLiteConnection(connectionString, parseViaFramework);
    }
  }

  /// <summary>
  /// String identity function built on Operators.Identity.
  /// </summary>
  [Serializable]
  internal class ConcatIdentityFunc : FSharpFunc<string, string>
  {
    internal ConcatIdentityFunc()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  /// <summary>
  /// String identity function built on Operators.Identity.
  /// </summary>
  [Serializable]
  internal class ReaderIdentityFunc : FSharpFunc<string, string>
  {
    internal ReaderIdentityFunc()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  [Serializable]
  internal partial class ScalarResultContinuation : FSharpFunc<object, FSharpAsync<object>>
  {
    /// <summary>
    /// Keeps the start time that ScalarFlushStart took before the pre-read flush.
    /// </summary>
    internal ScalarResultContinuation(DateTime started)
    {
      now = started;
    }
  }

  [Serializable]
  internal partial class ScalarQueryExecutor : FSharpFunc<SQLiteCommand, FSharpAsync<object>>
  {
    /// <summary>
    /// Captures the caller's SQL, its positional parameters and the start time for the scalar read.
    /// </summary>
    internal ScalarQueryExecutor(string query, FSharpList<object> parameters, DateTime started)
    {
      this.sql = query;
      this.pars = parameters;
      this.now = started;
    }

    public override FSharpAsync<object> Invoke(SQLiteCommand command)
    {
      SetCommandText(command, ConcatSql(ConcatSql("PRAGMA encoding = 'UTF-8'; PRAGMA foreign_keys = ON;", sql), ";"));
      // Values are bound by their zero-based position through ScalarParameterBinder.
      SeqModule.IterateIndexed<object>(new ScalarParameterBinder(command), pars);
      // ExecuteScalarAsync yields the first column of the first row of the last result set.
      return GetAsyncBuilder().Bind<object, object>(FSharpAsync.AwaitTask<object>(RunScalarAsync(command)),
        new ScalarResultContinuation(now));
    }

    internal static string ConcatSql(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static void SetCommandText(DbCommand command, string text)
    {
      command.CommandText = text;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task<object> RunScalarAsync(DbCommand command)
    {
      return command.ExecuteScalarAsync();
    }
  }

  [Serializable]
  internal partial class ScalarCommandRunner : FSharpFunc<Unit, FSharpAsync<object>>
  {
    internal ScalarCommandRunner(string query, FSharpList<object> parameters, DateTime started, SQLiteConnection sqlConnection)
    {
      this.sql = query;
      this.pars = parameters;
      this.now = started;
      this.connection = sqlConnection;
    }

    public override FSharpAsync<object> Invoke(Unit unit)
    {
      // The command is disposed once the scalar has been produced or execution fails; the
      // connection is disposed by the enclosing Using in ScalarConnectionFactory.
      return GetAsyncBuilder().Using<SQLiteCommand, object>(CreateCommand(connection), new ScalarQueryExecutor(sql, pars, now));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static SQLiteCommand CreateCommand(SQLiteConnection sqlConnection)
    {
      return new SQLiteCommand(sqlConnection);
    }
  }

  [Serializable]
  internal partial class ScalarConnectionOpener : FSharpFunc<SQLiteConnection, FSharpAsync<object>>
  {
    internal ScalarConnectionOpener(string query, FSharpList<object> parameters, DateTime started)
    {
      this.sql = query;
      this.pars = parameters;
      this.now = started;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task OpenAsync(DbConnection sqlConnection)
    {
      return sqlConnection.OpenAsync();
    }
  }

  [Serializable]
  internal partial class ScalarConnectionFactory : FSharpFunc<int, FSharpAsync<object>>
  {
    internal ScalarConnectionFactory(string query, FSharpList<object> parameters, DateTime started)
    {
      this.sql = query;
      this.pars = parameters;
      this.now = started;
    }

    /// <summary>
    /// flushed, the count from the preceding flush, is not used. A new connection to DatabasePath
    /// is created for each scalar read and disposed when the read completes.
    /// </summary>
    public override FSharpAsync<object> Invoke(int flushed)
    {
      return GetAsyncBuilder().Using<SQLiteConnection, object>(
        CreateConnection(ConcatConnectionString(ConcatConnectionString("Data Source=", DatabasePath), ";Version=3;"), true),
        new ScalarConnectionOpener(sql, pars, now));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static string ConcatConnectionString(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static SQLiteConnection CreateConnection(string connectionString, bool parseViaFramework)
    {
      return new SQLiteConnection(connectionString, parseViaFramework);
    }
  }

  [Serializable]
  internal partial class ScalarFlushStart : FSharpFunc<Unit, FSharpAsync<object>>
  {
    /// <summary>
    /// Captures the SQL and parameters; the start time is taken only when the async step actually
    /// runs.
    /// </summary>
    internal ScalarFlushStart(string query, FSharpList<object> parameters)
    {
      sql = query;
      pars = parameters;
    }

    /// <summary>
    /// The timestamp is taken before the flush, so any duration measured from it includes flush
    /// time.
    /// </summary>
    public override FSharpAsync<object> Invoke(Unit unit)
    {
      var started = DateTime.Now;
      // Flushing with Speed.Fast first commits writes still waiting in PendingCommands before the
      // read runs, so the read sees them.
      return GetAsyncBuilder().Bind<int, object>(FSharpAsync.AwaitTask<int>(RunBatchAsync(Speed.Fast)),
        new ScalarConnectionFactory(sql, pars, started));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  /// <summary>
  /// String identity function built on Operators.Identity.
  /// </summary>
  [Serializable]
  internal class ScalarIdentityFunc : FSharpFunc<string, string>
  {
    internal ScalarIdentityFunc()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  [Serializable]
  internal partial class ReaderReadAsync : FSharpFunc<Unit, FSharpAsync<bool>>
  {
    internal ReaderReadAsync(DbDataReader dataReader)
    {
      reader = dataReader;
    }

    /// <summary>
    /// Wraps one ReadAsync call, which yields true when the reader has moved to a row and false
    /// once the rows are exhausted.
    /// </summary>
    public override FSharpAsync<bool> Invoke(Unit unit)
    {
      return FSharpAsync.AwaitTask<bool>(ReadRowAsync(reader));
    }

    internal static Task<bool> ReadRowAsync(DbDataReader dataReader)
    {
      return dataReader.ReadAsync();
    }
  }

  [Serializable]
  internal partial class ReaderValueCollector : FSharpFunc<object, FSharpAsync<Unit>>
  {
    /// <summary>
    /// row is the list for the current result row; each call appends one field to it.
    /// </summary>
    internal ReaderValueCollector(List<object> row)
    {
      this.line = row;
    }

    public override FSharpAsync<Unit> Invoke(object fieldValue)
    {
      object stored;
      // DBNull is turned into null, so a SQL NULL appears as a null reference in the row list.
      if (fieldValue is DBNull)
      {
        stored = null;
      }
      else
      {
        stored = fieldValue;
      }
      object value = stored;
      // Values are appended in call order, so column order relies on fields being visited one at a
      // time from index 0 upward, as the For loop in RowReaderLoop does.
      line.Add(value);
      return GetAsyncBuilder().Zero();
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  [Serializable]
  internal partial class ReaderFieldCollector : FSharpFunc<int, FSharpAsync<Unit>>
  {
    internal ReaderFieldCollector(DbDataReader dataReader, List<object> row)
    {
      reader = dataReader;
      line = row;
    }

    public override FSharpAsync<Unit> Invoke(int index)
    {
      // GetFieldValueAsync<object> reads column index of the current row; ReaderValueCollector
      // then appends the value.
      return GetAsyncBuilder().Bind<object, Unit>(FSharpAsync.AwaitTask<object>(reader.GetFieldValueAsync<object>(index)),
        new ReaderValueCollector(line));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  [Serializable]
  internal partial class RowResultCollector : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    internal RowResultCollector(FSharpRef<ResultRows> rows, List<object> row)
    {
      result = rows;
      line = row;
    }

    public override FSharpAsync<Unit> Invoke(Unit unit)
    {
      // A row is added to the shared result only after all its fields are read, so a failure
      // partway through a row leaves no partial row in the result.
      result.contents.Add(line);
      return GetAsyncBuilder().Zero();
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  [Serializable]
  internal partial class RowReaderLoop : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    /// <summary>
    /// result is a ref cell shared with QueryCommandExecutor and QueryResultProvider, so the rows
    /// added here are the ones the query returns.
    /// </summary>
    internal RowReaderLoop(FSharpRef<ResultRows> rows, DbDataReader dataReader)
    {
      result = rows;
      reader = dataReader;
    }

    public override FSharpAsync<Unit> Invoke(Unit unit)
    {
      // Each row gets its own new list, so rows already stored are not changed by later reads.
      var row = new List<object>();
      // The range 0..FieldCount-1 with step 1 visits each column once, so 3 columns give 0, 1, 2.
      // With 0 columns the range is empty, and an empty row is still stored.
      return GetAsyncBuilder().Combine<Unit>(
        GetAsyncBuilder().For<int>(GetRange(0, 1, GetFieldCount(reader) - 1), new ReaderFieldCollector(reader, row)),
        GetAsyncBuilder().Delay<Unit>(new RowResultCollector(result, row)));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static int GetFieldCount(DbDataReader dataReader)
    {
      return dataReader.FieldCount;
    }

    internal static IEnumerable<int> GetRange(int start, int step, int stop)
    {
      return Operators.OperatorIntrinsics.RangeInt32(start, step, stop);
    }
  }

  /// <summary>
  /// String identity function built on Operators.Identity.
  /// </summary>
  [Serializable]
  internal class RowIdentityFunc : FSharpFunc<string, string>
  {
    internal RowIdentityFunc()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  [Serializable]
  internal partial class QueryResultProvider : FSharpFunc<Unit, FSharpAsync<ResultRows>>
  {
    /// <summary>
    /// Holds the query start time and the ref cell that the row steps fill.
    /// </summary>
    internal QueryResultProvider(DateTime started, FSharpRef<ResultRows> rows)
    {
      now = started;
      result = rows;
    }
  }

  [Serializable]
  internal partial class QueryReaderHandler : FSharpFunc<DbDataReader, FSharpAsync<ResultRows>>
  {
    internal QueryReaderHandler(DateTime started, FSharpRef<ResultRows> rows)
    {
      now = started;
      result = rows;
    }

    public override FSharpAsync<ResultRows> Invoke(DbDataReader reader)
    {
      // TimeUtil.AsyncHelpers.CheckThenRun receives the ReadAsync step and the per-row body. When
      // it finishes, QueryResultProvider runs to produce the result from the shared ref cell.
      return GetAsyncBuilder().Combine<ResultRows>(
        TimeUtil.AsyncHelpers.CheckThenRun(new ReaderReadAsync(reader), GetAsyncBuilder().Delay<Unit>(new RowReaderLoop(result, reader))),
        GetAsyncBuilder().Delay<ResultRows>(new QueryResultProvider(now, result)));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  [Serializable]
  internal partial class QueryCommandExecutor : FSharpFunc<SQLiteCommand, FSharpAsync<ResultRows>>
  {
    internal QueryCommandExecutor(string query, FSharpList<object> parameters, DateTime started)
    {
      this.sql = query;
      this.pars = parameters;
      this.now = started;
    }

    public override FSharpAsync<ResultRows> Invoke(SQLiteCommand command)
    {
      SetCommandText(command, ConcatSql(ConcatSql("PRAGMA encoding = 'UTF-8'; PRAGMA foreign_keys = ON;", sql), ";"));
      // QueryParameterBinder binds each value by its zero-based position in pars.
      SeqModule.IterateIndexed<object>(new QueryParameterBinder(command), pars);
      // Each query gets a fresh list held in a ref cell, so the nested row steps can append to it
      // and the last step can return it.
      var rows = new FSharpRef<ResultRows>(new ResultRows());
      // The reader is placed under Using, so it is disposed after all rows are read and before the
      // outer Using disposes the command.
      return GetAsyncBuilder().Bind<DbDataReader, ResultRows>(FSharpAsync.AwaitTask<DbDataReader>(RunReaderAsync(command)),
        FSharpFunc<DbDataReader, FSharpAsync<ResultRows>>.FromConverter(
          reader => GetAsyncBuilder().Using<DbDataReader, ResultRows>(reader, new QueryReaderHandler(now, rows))));
    }

    internal static string ConcatSql(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static void SetCommandText(DbCommand command, string text)
    {
      command.CommandText = text;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task<DbDataReader> RunReaderAsync(DbCommand command)
    {
      return command.ExecuteReaderAsync();
    }
  }

  [Serializable]
  internal partial class QueryCommandRunner : FSharpFunc<Unit, FSharpAsync<ResultRows>>
  {
    internal QueryCommandRunner(string query, FSharpList<object> parameters, DateTime started, SQLiteConnection sqlConnection)
    {
      this.sql = query;
      this.pars = parameters;
      this.now = started;
      this.connection = sqlConnection;
    }

    public override FSharpAsync<ResultRows> Invoke(Unit unit)
    {
      // The command lives only for this query and is disposed when the rows are returned or a step
      // fails.
      return GetAsyncBuilder().Using<SQLiteCommand, ResultRows>(CreateCommand(connection), new QueryCommandExecutor(sql, pars, now));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static SQLiteCommand CreateCommand(SQLiteConnection sqlConnection)
    {
      return new SQLiteCommand(sqlConnection);
    }
  }

  [Serializable]
  internal partial class QueryConnectionRunner : FSharpFunc<SQLiteConnection, FSharpAsync<ResultRows>>
  {
    internal QueryConnectionRunner(string query, FSharpList<object> parameters, DateTime started)
    {
      this.sql = query;
      this.pars = parameters;
      this.now = started;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task OpenAsync(DbConnection sqlConnection)
    {
      return sqlConnection.OpenAsync();
    }
  }

  [Serializable]
  internal partial class QueryConnectionFactory : FSharpFunc<int, FSharpAsync<ResultRows>>
  {
    internal QueryConnectionFactory(string query, FSharpList<object> parameters, DateTime started)
    {
      this.sql = query;
      this.pars = parameters;
      this.now = started;
    }

    /// <summary>
    /// flushed is not used. Each row query gets its own connection to DatabasePath, which is
    /// disposed when the query completes.
    /// </summary>
    public override FSharpAsync<ResultRows> Invoke(int flushed)
    {
      return GetAsyncBuilder().Using<SQLiteConnection, ResultRows>(
        CreateConnection(ConcatConnectionString(ConcatConnectionString("Data Source=", DatabasePath), ";Version=3;"), true),
        new QueryConnectionRunner(sql, pars, now));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static string ConcatConnectionString(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static SQLiteConnection CreateConnection(string connectionString, bool parseViaFramework)
    {
      return new SQLiteConnection(connectionString, parseViaFramework);
    }
  }

  [Serializable]
  internal partial class QueryStartRunner : FSharpFunc<Unit, FSharpAsync<ResultRows>>
  {
    internal QueryStartRunner(string query, FSharpList<object> parameters)
    {
      this.sql = query;
      this.pars = parameters;
    }

    public override FSharpAsync<ResultRows> Invoke(Unit unit)
    {
      // As on the scalar path, timing starts before a Speed.Fast flush, so pending writes are
      // committed before the rows are read.
      var started = DateTime.Now;
      return GetAsyncBuilder().Bind<int, ResultRows>(FSharpAsync.AwaitTask<int>(RunBatchAsync(Speed.Fast)),
        new QueryConnectionFactory(sql, pars, started));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  /// <summary>
  /// String identity function built on Operators.Identity.
  /// </summary>
  [Serializable]
  internal class MigrationIdentityFunc : FSharpFunc<string, string>
  {
    internal MigrationIdentityFunc()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  [Serializable]
  internal partial class MigrationStepContinuation : FSharpFunc<int, FSharpAsync<Unit>>
  {
    /// <summary>
    /// Keeps the time the migration to version 2 began.
    /// </summary>
    internal MigrationStepContinuation(DateTime started)
    {
      now = started;
    }
  }

  [Serializable]
  internal partial class SchemaMigrationTo2 : FSharpFunc<SQLiteCommand, FSharpAsync<Unit>>
  {
    internal SchemaMigrationTo2(DateTime started)
    {
      now = started;
    }

    public override FSharpAsync<Unit> Invoke(SQLiteCommand command)
    {
      // Turns foreign_keys OFF for the migration script, unlike the data paths, which turn it ON.
      // The script text comes from GetSql(SqlCommand.MigrateSchemaTo2).
      SetCommandText(command, ConcatSql(ConcatSql("PRAGMA encoding = 'UTF-8'; PRAGMA foreign_keys = OFF;", GetSql(SqlCommand.MigrateSchemaTo2)), ";"));
      return GetAsyncBuilder().Bind<int, Unit>(FSharpAsync.AwaitTask<int>(RunNonQueryAsync(command)),
        new MigrationStepContinuation(now));
    }

    internal static string ConcatSql(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static void SetCommandText(DbCommand command, string text)
    {
      command.CommandText = text;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task<int> RunNonQueryAsync(DbCommand command)
    {
      return command.ExecuteNonQueryAsync();
    }
  }

  [Serializable]
  internal partial class SchemaMigrationOpener2 : FSharpFunc<SQLiteConnection, FSharpAsync<Unit>>
  {
    internal SchemaMigrationOpener2(DateTime started)
    {
      now = started;
    }

    public override FSharpAsync<Unit> Invoke(SQLiteConnection connection)
    {
      // The connection is opened synchronously before the command is created on it; a command on a
      // closed connection cannot execute.
      OpenConnection(connection);
      return GetAsyncBuilder().Using<SQLiteCommand, Unit>(
        CreateCommand(connection), new SchemaMigrationTo2(now));
    }

    internal static void OpenConnection(DbConnection connection)
    {
      connection.Open();
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static SQLiteCommand CreateCommand(SQLiteConnection connection)
    {
      return new SQLiteCommand(connection);
    }
  }

  /// <summary>
  /// String identity function built on Operators.Identity.
  /// </summary>
  [Serializable]
  internal class SchemaIdentityFunc : FSharpFunc<string, string>
  {
    internal SchemaIdentityFunc()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  [Serializable]
  internal partial class SchemaStepContinuation : FSharpFunc<int, FSharpAsync<Unit>>
  {
    /// <summary>
    /// Keeps the time the migration to version 3 began.
    /// </summary>
    internal SchemaStepContinuation(DateTime started)
    {
      now = started;
    }
  }

  [Serializable]
  internal partial class SchemaMigrationTo3 : FSharpFunc<SQLiteCommand, FSharpAsync<Unit>>
  {
    internal SchemaMigrationTo3(DateTime started)
    {
      now = started;
    }

    public override FSharpAsync<Unit> Invoke(SQLiteCommand command)
    {
      // Like the version 2 step, this runs with foreign_keys OFF around the
      // GetSql(SqlCommand.MigrateSchemaTo3) script.
      SetCommandText(command, ConcatSql(ConcatSql("PRAGMA encoding = 'UTF-8'; PRAGMA foreign_keys = OFF;", GetSql(SqlCommand.MigrateSchemaTo3)), ";"));
      return GetAsyncBuilder().Bind<int, Unit>(FSharpAsync.AwaitTask<int>(RunNonQueryAsync(command)),
        new SchemaStepContinuation(now));
    }

    internal static string ConcatSql(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static void SetCommandText(DbCommand command, string text)
    {
      command.CommandText = text;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task<int> RunNonQueryAsync(DbCommand command)
    {
      return command.ExecuteNonQueryAsync();
    }
  }

  [Serializable]
  internal partial class SchemaMigrationOpener3 : FSharpFunc<SQLiteConnection, FSharpAsync<Unit>>
  {
    internal SchemaMigrationOpener3(DateTime started)
    {
      now = started;
    }

    public override FSharpAsync<Unit> Invoke(SQLiteConnection connection)
    {
      // Opens the connection synchronously, then disposes the command after the version 3 script
      // has run.
      OpenConnection(connection);
      return GetAsyncBuilder().Using<SQLiteCommand, Unit>(
        CreateCommand(connection), new SchemaMigrationTo3(now));
    }

    internal static void OpenConnection(DbConnection connection)
    {
      connection.Open();
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static SQLiteCommand CreateCommand(SQLiteConnection connection)
    {
      return new SQLiteCommand(connection);
    }
  }

  /// <summary>
  /// String identity function built on Operators.Identity.
  /// </summary>
  [Serializable]
  internal class SchemaVersionIdentityFunc : FSharpFunc<string, string>
  {
    internal SchemaVersionIdentityFunc()
    {
    }

    public override string Invoke(string text)
    {
      return Operators.Identity<string>(text);
    }
  }

  [Serializable]
  internal partial class SchemaVersionStepContinuation : FSharpFunc<int, FSharpAsync<Unit>>
  {
    /// <summary>
    /// Keeps the time the migration to version 4 began.
    /// </summary>
    internal SchemaVersionStepContinuation(DateTime started)
    {
      now = started;
    }
  }

  [Serializable]
  internal partial class SchemaMigrationTo4 : FSharpFunc<SQLiteCommand, FSharpAsync<Unit>>
  {
    internal SchemaMigrationTo4(DateTime started)
    {
      now = started;
    }

    public override FSharpAsync<Unit> Invoke(SQLiteCommand command)
    {
      SetCommandText(command, ConcatSql(ConcatSql("PRAGMA encoding = 'UTF-8'; ", GetSql(SqlCommand.MigrateSchemaTo4)), ";"));
      return GetAsyncBuilder().Bind<int, Unit>(FSharpAsync.AwaitTask<int>(RunNonQueryAsync(command)),
        new SchemaVersionStepContinuation(now));
    }

    internal static string ConcatSql(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static void SetCommandText(DbCommand command, string text)
    {
      command.CommandText = text;
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static Task<int> RunNonQueryAsync(DbCommand command)
    {
      return command.ExecuteNonQueryAsync();
    }
  }

  [Serializable]
  internal partial class SchemaMigrationOpener4 : FSharpFunc<SQLiteConnection, FSharpAsync<Unit>>
  {
    internal SchemaMigrationOpener4(DateTime started)
    {
      now = started;
    }

    public override FSharpAsync<Unit> Invoke(SQLiteConnection connection)
    {
      // Opens the connection synchronously, then disposes the command after the version 4 script
      // has run.
      OpenConnection(connection);
      return GetAsyncBuilder().Using<SQLiteCommand, Unit>(
        CreateCommand(connection), new SchemaMigrationTo4(now));
    }

    internal static void OpenConnection(DbConnection connection)
    {
      connection.Open();
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static SQLiteCommand CreateCommand(SQLiteConnection connection)
    {
      return new SQLiteCommand(connection);
    }
  }

  [Serializable]
  internal class SchemaVersionDispatcher : FSharpFunc<object, FSharpAsync<Unit>>
  {
    internal SchemaVersionDispatcher()
    {
    }

    public override FSharpAsync<Unit> Invoke(object value)
    {
      // The stored value is cast to string. A null value matches no version and leads to no
      // action, while a value of another type makes the cast throw.
      var version = (string)value;
      DateTime started;
      // Each call applies at most one step, on its own connection: "1" moves to 2, "2" to 3 and
      // "3" to 4.
      if (IsVersionEqual(version, "1"))
      {
        LogInfo(Logger, "Migrating DB schema to version 2...");
        started = DateTime.Now;
        return GetAsyncBuilder().Using<SQLiteConnection, Unit>(
          CreateConnection(ConcatConnectionString(ConcatConnectionString("Data Source=", DatabasePath), ";Version=3;"), true), new SchemaMigrationOpener2(started));
      }
      if (IsVersionEqual(version, "2"))
      {
        LogInfo(Logger, "Migrating DB schema to version 3...");
        started = DateTime.Now;
        return GetAsyncBuilder().Using<SQLiteConnection, Unit>(
          CreateConnection(ConcatConnectionString(ConcatConnectionString("Data Source=", DatabasePath), ";Version=3;"), true), new SchemaMigrationOpener3(started));
      }
      if (IsVersionEqual(version, "3"))
      {
        LogInfo(Logger, "Migrating DB schema to version 4...");
        started = DateTime.Now;
        return GetAsyncBuilder().Using<SQLiteConnection, Unit>(
          CreateConnection(ConcatConnectionString(ConcatConnectionString("Data Source=", DatabasePath), ";Version=3;"), true), new SchemaMigrationOpener4(started));
      }
      // Any other value, such as "4" or null, leaves the schema unchanged.
      return GetAsyncBuilder().Zero();
    }

    internal static bool IsVersionEqual(string version, string expected)
    {
      // Ordinal, case-sensitive comparison, so "1 " with a trailing space would not match "1".
      return string.Equals(version, expected);
    }

    internal static void LogInfo(Logger logger, string message)
    {
      logger.Info(message);
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }

    internal static string ConcatConnectionString(string first, string second)
    {
      return string.Concat(first, second);
    }

    internal static SQLiteConnection CreateConnection(string connectionString, bool parseViaFramework)
    {
      return new SQLiteConnection(connectionString, parseViaFramework);
    }
  }

  [Serializable]
  internal class SchemaVersionReader : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    internal SchemaVersionReader()
    {
    }

    public override FSharpAsync<Unit> Invoke(Unit unit)
    {
      // Reads the value column of the settings row named schema_version, with an empty parameter
      // list.
      return GetAsyncBuilder().Bind<object, Unit>(QueryObjectAsync("SELECT value FROM settings WHERE name = 'schema_version'", FSharpList<object>.Empty),
        new SchemaVersionDispatcher());
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  [Serializable]
  internal partial class DatabaseFileCleanup : FSharpFunc<Exception, FSharpAsync<Unit>>
  {
    /// <summary>
    /// file is the schema file path handed to Initialize when the database is rebuilt.
    /// </summary>
    internal DatabaseFileCleanup(string schemaFile)
    {
      file = schemaFile;
    }

    public override FSharpAsync<Unit> Invoke(Exception error)
    {
      // Only AggregateException triggers the reset: the file at DatabasePath is deleted and then
      // Initialize is called with the schema file, which discards all stored data. Other
      // exceptions, including a failed cast of the version, are rethrown.
      if (error is AggregateException)
      {
        DeleteFile(DatabasePath);
        Initialize(file);
        return GetAsyncBuilder().Zero();
      }
      throw error;
    }

    internal static void DeleteFile(string path)
    {
      System.IO.File.Delete(path);
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }

  [Serializable]
  internal partial class SchemaInitializer : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    /// <summary>
    /// file is kept only for DatabaseFileCleanup in case the version check fails.
    /// </summary>
    internal SchemaInitializer(string schemaFile)
    {
      file = schemaFile;
    }

    public override FSharpAsync<Unit> Invoke(Unit unit)
    {
      // Wrapping the read in Delay means exceptions raised while the read starts or runs,
      // including inside a migration step, reach DatabaseFileCleanup.
      return GetAsyncBuilder().TryWith<Unit>(GetAsyncBuilder().Delay<Unit>(new SchemaVersionReader()),
        new DatabaseFileCleanup(file));
    }

    internal static FSharpAsyncBuilder GetAsyncBuilder()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder;
    }
  }
}
