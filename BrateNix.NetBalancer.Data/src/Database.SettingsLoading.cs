/*
 * Loads the rows of the settings table as (name, value) pairs, applies two of them to
 * SqlExecutor's shared static state, and returns the pairs. The work is built from nested F# async
 * closures. EventsFactory builds the outer computation: a try/with around a delayed
 * LoadSettingsQueryAsync, whose query rows are bound to RowsToSettingsAsync. That binder maps the
 * rows into a cached sequence and sets ThrottleSeconds from db_flush_interval. It then chains
 * ApplyEnabledSettingAsync, which sets DatabaseEnabled from db_enabled and completes with the same
 * sequence. An exception raised along this chain goes to LogException, whose computation supplies
 * the result instead; the string wrapper classes and NonEmptyFilter only hold curried string
 * functions or test text for blankness.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;


public static partial class Database {
    /// <summary>
    /// Turns one query row into a (name, value) pair; it holds no state, so the single Instance is
    /// shared by every mapping.
    /// </summary>
    [Serializable]
    internal sealed class RowToSettingMapper : FSharpFunc<List<object>, Tuple<string, object>> {
        internal static readonly RowToSettingMapper Instance;

        [DebuggerNonUserCode]
        internal RowToSettingMapper() {
        }

        public override Tuple<string, object> Invoke(List<object> row) {
            // Column 0 must be a string or null, or the cast throws InvalidCastException; a row
            // with fewer than two entries throws ArgumentOutOfRangeException, and entries past
            // index 1 are ignored. A row ["db_enabled", 1] gives the pair ("db_enabled", 1) with
            // the value still boxed.
            return new Tuple<string, object>((string) row[0], row[1]);
        }

        static RowToSettingMapper() {
            Instance = new RowToSettingMapper();
        }
    }

    /// <summary>
    /// Predicate for TryFind that picks the db_flush_interval pair.
    /// </summary>
    [Serializable]
    internal sealed class FlushIntervalFilter : FSharpFunc<Tuple<string, object>, bool> {
        internal static readonly FlushIntervalFilter Instance;

        [DebuggerNonUserCode]
        internal FlushIntervalFilter() {
        }

        public override bool Invoke(Tuple<string, object> setting) {
            string name = setting.Item1;
            // string.Equals is ordinal and case-sensitive, so "DB_FLUSH_INTERVAL" or a name with
            // trailing spaces does not match; a null name simply gives false.
            return KeyEquals(name, "db_flush_interval");
        }

        static FlushIntervalFilter() {
            Instance = new FlushIntervalFilter();
        }

        internal static bool KeyEquals(string left, string right) {
            return string.Equals(left, right);
        }
    }

    /// <summary>
    /// Same test as FlushIntervalFilter, but for the db_enabled name and with the same exact,
    /// case-sensitive match.
    /// </summary>
    [Serializable]
    internal sealed class EnabledFilter : FSharpFunc<Tuple<string, object>, bool> {
        internal static readonly EnabledFilter Instance;

        [DebuggerNonUserCode]
        internal EnabledFilter() {
        }

        public override bool Invoke(Tuple<string, object> setting) {
            string name = setting.Item1;
            return KeyEquals(name, "db_enabled");
        }

        static EnabledFilter() {
            Instance = new EnabledFilter();
        }

        internal static bool KeyEquals(string left, string right) {
            return string.Equals(left, right);
        }
    }

    /// <summary>
    /// Async body that completes at once by handing the captured sequence to the activation's
    /// success continuation; nothing is awaited here.
    /// </summary>
    [Serializable]
    internal sealed class ResultContinuation : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn> {
        internal readonly IEnumerable<Tuple<string, object>> result;

        [DebuggerNonUserCode]
        internal ResultContinuation(IEnumerable<Tuple<string, object>> settings) {
            result = settings;
        }

        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation) {
            return activation.OnSuccess(result);
        }
    }

    /// <summary>
    /// Delay factory: each time the delayed computation starts, it wraps a new ResultContinuation
    /// around the same captured sequence, so every run yields that same sequence instance.
    /// </summary>
    [Serializable]
    internal sealed class ResultAsyncFactory : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> {
        internal readonly IEnumerable<Tuple<string, object>> result;

        [DebuggerNonUserCode]
        internal ResultAsyncFactory(IEnumerable<Tuple<string, object>> settings) {
            result = settings;
        }

        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit) {
            return AsyncPrimitives.MakeAsync<IEnumerable<Tuple<string, object>>>(new ResultContinuation(result));
        }
    }

    /// <summary>
    /// Second half of a bind: it ignores the unit from the first step and returns a computation
    /// that is already built, so the work inside that computation runs only when the bind reaches
    /// it.
    /// </summary>
    [Serializable]
    internal sealed class ReturnComputation : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> {
        internal readonly FSharpAsync<IEnumerable<Tuple<string, object>>> computation2;

        [DebuggerNonUserCode]
        internal ReturnComputation(FSharpAsync<IEnumerable<Tuple<string, object>>> computation) {
            computation2 = computation;
        }

        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit) {
            return computation2;
        }
    }

    /// <summary>
    /// Runs computation1 and, once it completes, calls part2 to get the computation whose result
    /// becomes the result of this one.
    /// </summary>
    [Serializable]
    internal sealed class BindFirstStep : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn> {
        internal readonly FSharpAsync<Unit> computation1;
        internal readonly FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> part2;

        [DebuggerNonUserCode]
        internal BindFirstStep(FSharpAsync<Unit> first, FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> second) {
            computation1 = first;
            part2 = second;
        }

        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation) {
            return AsyncPrimitives.Bind(activation, computation1, part2);
        }
    }

    /// <summary>
    /// Last stage of the chain: it applies db_enabled, then completes with the settings sequence it
    /// was given.
    /// </summary>
    [Serializable]
    internal sealed class ApplyEnabledSettingAsync : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> {
        internal readonly IEnumerable<Tuple<string, object>> result;

        [DebuggerNonUserCode]
        internal ApplyEnabledSettingAsync(IEnumerable<Tuple<string, object>> settings) {
            result = settings;
        }

        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit) {
            // TryFind returns the first match, so if db_enabled appears twice only the earlier row
            // counts; with no match it returns null (None).
            FSharpOption<Tuple<string, object>> enabledSetting = SeqModule.TryFind(EnabledFilter.Instance, result);
            FSharpAsync<Unit> firstStep;
            FSharpOption<Tuple<string, object>> foundSetting;
            object enabledValue;
            FSharpAsync<Unit> applyStep;
            if (enabledSetting != null) {
                foundSetting = enabledSetting;
                enabledValue = foundSetting.Value.Item2;
                // The value is compared as text with "1" exactly, so "true" or " 1" turns
                // the database off. A null value throws from ToString and goes to the fallback. A
                // missing row leaves DatabaseEnabled unchanged.
                SqlExecutor.DatabaseEnabled = ValueEquals(ValueToString(enabledValue), "1");
                // Both branches yield the same empty step; the branch exists only for its side
                // effect on DatabaseEnabled.
                applyStep = EmptyAsync(GetAsyncBuilder());
            } else {
                applyStep = EmptyAsync(GetAsyncBuilder());
            }

            firstStep = applyStep;
            // The result is delayed and bound after the empty step, so the sequence is passed on
            // only after DatabaseEnabled has been written.
            FSharpAsync<IEnumerable<Tuple<string, object>>> resultAsync = GetAsyncBuilder().Delay(new ResultAsyncFactory(result));
            FSharpFunc<Unit,
                FSharpAsync<IEnumerable<Tuple<string, object>>>> secondStep = new ReturnComputation(resultAsync);
            // The computation made here runs the empty step first, then the delayed result that
            // ReturnComputation hands back.
            return AsyncPrimitives.MakeAsync(new BindFirstStep(firstStep, secondStep));
        }

        /// <summary>
        /// A boxed int 1 or the string "1" gives "1" and so enables the database; a boolean true
        /// gives "True", which does not match.
        /// </summary>
        internal static string ValueToString(
            object value) {
            return value.ToString();
        }

        internal static bool ValueEquals(string left, string right) {
            return string.Equals(left, right);
        }

        internal static FSharpAsyncBuilder GetAsyncBuilder() {
            return ExtraTopLevelOperators.DefaultAsyncBuilder;
        }

        /// <summary>
        /// Zero is the async that completes with unit straight away; it serves as the first step of
        /// the bind.
        /// </summary>
        internal static FSharpAsync<Unit> EmptyAsync(FSharpAsyncBuilder builder) {
            return builder.Zero();
        }
    }

    /// <summary>
    /// Same role as ReturnComputation; RowsToSettingsAsync uses it to hand over the delayed
    /// ApplyEnabledSettingAsync stage.
    /// </summary>
    [Serializable]
    internal sealed class ReturnNextComputation : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> {
        internal readonly FSharpAsync<IEnumerable<Tuple<string, object>>> computation2;

        [DebuggerNonUserCode]
        internal ReturnNextComputation(FSharpAsync<IEnumerable<Tuple<string, object>>> computation) {
            computation2 = computation;
        }

        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit) {
            return computation2;
        }
    }

    /// <summary>
    /// Same bind shape as BindFirstStep; here the second part is the stage that applies db_enabled.
    /// </summary>
    [Serializable]
    internal sealed class BindSecondStep : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn> {
        internal readonly FSharpAsync<Unit> computation1;
        internal readonly FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> part2;

        [DebuggerNonUserCode]
        internal BindSecondStep(FSharpAsync<Unit> first, FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> second) {
            computation1 = first;
            part2 = second;
        }

        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation) {
            return AsyncPrimitives.Bind(activation, computation1, part2);
        }
    }

    /// <summary>
    /// Binder for the query result. Invoke runs synchronously when the bind calls it, so
    /// ThrottleSeconds is written before the computation it returns starts.
    /// </summary>
    [Serializable]
    internal sealed class RowsToSettingsAsync : FSharpFunc<List<List<object>>, FSharpAsync<IEnumerable<Tuple<string, object>>>> {
        internal static readonly RowsToSettingsAsync Instance;

        [DebuggerNonUserCode]
        internal RowsToSettingsAsync() {
        }

        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(
            List<List<object>> rows) {
            // Map is lazy, and Cache keeps each mapped pair after the first time it is produced,
            // so both TryFind passes and the caller share one mapping of each row. Rows after the
            // later of the two matches are first mapped when the caller enumerates the returned
            // sequence, which happens outside the try/with.
            IEnumerable<Tuple<string, object>> settings = SeqModule.Cache(SeqModule.Map(RowToSettingMapper.Instance, rows));
            // The first match wins, and an absent row leaves ThrottleSeconds unchanged.
            FSharpOption<Tuple<string, object>> intervalSetting = SeqModule.TryFind(FlushIntervalFilter.Instance, settings);
            FSharpAsync<Unit> firstStep;
            FSharpOption<Tuple<string, object>> foundSetting;
            object intervalValue;
            Type intType;
            FSharpAsync<Unit> applyStep;
            if (intervalSetting != null) {
                foundSetting = intervalSetting;
                intervalValue = foundSetting.Value.Item2;
                object rawValue = intervalValue;
                intType = GetTypeFromHandle(typeof (int).TypeHandle);
                Type targetType;
                // int is not a generic type, so this test is false and targetType is always
                // typeof(int).
                if (HasGenericDefinition(intType)) {
                    targetType = GetGenericDefinition(intType);
                } else {
                    targetType = intType;
                }

                // Convert.ChangeType accepts any IConvertible. "15" or a boxed long 15 gives 15, a
                // double 2.5 rounds to even and gives 2, "abc" throws FormatException, a value
                // beyond the int range throws OverflowException, and null throws
                // InvalidCastException. Any such throw skips the db_enabled stage and ends in the
                // fallback.
                SqlExecutor.ThrottleSeconds = (int) ConvertValue(rawValue, targetType);
                applyStep = EmptyAsync(GetAsyncBuilder());
            } else {
                applyStep = EmptyAsync(GetAsyncBuilder());
            }

            firstStep = applyStep;
            // Delay keeps ApplyEnabledSettingAsync from running until the bind reaches it, so
            // db_flush_interval is applied before db_enabled.
            FSharpAsync<IEnumerable<Tuple<string, object>>> nextAsync = GetAsyncBuilder()
                .Delay(new ApplyEnabledSettingAsync(settings));
            FSharpFunc<Unit,
                FSharpAsync<IEnumerable<Tuple<string, object>>>> secondStep = new ReturnNextComputation(nextAsync);
            return AsyncPrimitives.MakeAsync(new BindSecondStep(firstStep, secondStep));
        }

        static RowsToSettingsAsync() {
            Instance = new RowsToSettingsAsync();
        }

        internal static Type
            GetTypeFromHandle(
                RuntimeTypeHandle handle) {
            return
                Type.GetTypeFromHandle(handle);
        }

        internal static bool HasGenericDefinition(Type type) {
            return type.IsGenericType;
        }

        internal static Type GetGenericDefinition(Type type) {
            return type.GetGenericTypeDefinition();
        }

        internal static object ConvertValue(object value, Type type) {
            return Convert.ChangeType(value, type);
        }

        internal static FSharpAsyncBuilder GetAsyncBuilder() {
            return ExtraTopLevelOperators.DefaultAsyncBuilder;
        }

        internal static FSharpAsync<Unit> EmptyAsync(FSharpAsyncBuilder builder) {
            return builder.Zero();
        }
    }

    /// <summary>
    /// Runs the query computation, passes the rows it produces to binder, and the computation that
    /// binder returns supplies the final result.
    /// </summary>
    [Serializable]
    internal sealed class BindRowsAsync : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn> {
        internal readonly FSharpAsync<List<List<object>>> computation;
        internal readonly FSharpFunc<List<List<object>>, FSharpAsync<IEnumerable<Tuple<string, object>>>> binder;

        [DebuggerNonUserCode]
        internal BindRowsAsync(FSharpAsync<List<List<object>>> rowsAsync, FSharpFunc<List<List<object>>, FSharpAsync<IEnumerable<Tuple<string, object>>>> rowsBinder) {
            computation = rowsAsync;
            binder = rowsBinder;
        }

        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation) {
            return AsyncPrimitives.Bind(activation, computation, binder);
        }
    }

    /// <summary>
    /// Delayed body of the load: Delay calls Invoke when the computation starts, not when
    /// EventsFactory builds it, so each run issues the query afresh.
    /// </summary>
    [Serializable]
    internal sealed class LoadSettingsQueryAsync : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> {
        internal static readonly LoadSettingsQueryAsync Instance;

        [DebuggerNonUserCode]
        internal LoadSettingsQueryAsync() {
        }

        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit) {
            // The statement takes no parameters, hence the empty list. Each row must hold name
            // then value, in that order, because RowToSettingMapper reads them by index.
            FSharpAsync<List<List<object>>> rowsAsync =
                SqlExecutor.QueryRowsAsync("SELECT name, value FROM settings",
                    ListModule.Empty<object>());
            FSharpFunc<List<List<object>>, FSharpAsync<IEnumerable<Tuple<string, object>>>>
                rowsBinder = RowsToSettingsAsync.Instance;
            // The computation returned here waits for the query's rows, then hands them to
            // RowsToSettingsAsync.Instance.
            return AsyncPrimitives.MakeAsync(new BindRowsAsync(rowsAsync, rowsBinder));
        }

        static LoadSettingsQueryAsync() {
            Instance = new LoadSettingsQueryAsync();
        }
    }

    /// <summary>
    /// Async body that completes at once with its captured sequence, the same way
    /// ResultContinuation does.
    /// </summary>
    [Serializable]
    internal sealed class EmptyEventsBody : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn> {
        internal readonly IEnumerable<Tuple<string, object>> value;

        [DebuggerNonUserCode]
        internal EmptyEventsBody(IEnumerable<Tuple<string, object>> settings) {
            value = settings;
        }

        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation) {
            return activation.OnSuccess(value);
        }
    }

    /// <summary>
    /// Handler for the try/with: it returns Some for every exception, so it declines none, and the
    /// computation from LogException takes the place of the settings result.
    /// </summary>
    [Serializable]
    internal sealed class ExceptionToFallback : FSharpFunc<Exception, FSharpOption<FSharpAsync<IEnumerable<Tuple<string, object>>>>> {
        internal static readonly ExceptionToFallback Instance;

        [DebuggerNonUserCode]
        internal ExceptionToFallback() {
        }

        public override FSharpOption<FSharpAsync<IEnumerable<Tuple<string, object>>>> Invoke(
            Exception exception) {
            return FSharpOption<FSharpAsync<IEnumerable<Tuple<string, object>>>>.Some(LogException(exception));
        }

        static ExceptionToFallback() {
            Instance = new ExceptionToFallback();
        }
    }

    /// <summary>
    /// Guards the delayed load so that exceptions from the query, the row mapping or the value
    /// conversions reach ExceptionToFallback.
    /// </summary>
    [Serializable]
    internal sealed class TryWithAsync
        : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn> {
        internal readonly FSharpAsync<IEnumerable<Tuple<string, object>>> computation;

        [DebuggerNonUserCode]
        internal TryWithAsync(FSharpAsync<IEnumerable<Tuple<string, object>>> body) {
            computation = body;
        }

        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation) {
            // TryWith runs the computation; if it fails with an exception, TryWith calls the
            // handler and runs the computation the handler returns in its place.
            return AsyncPrimitives.TryWith(activation, computation, ExceptionToFallback.Instance);
        }
    }

    /// <summary>
    /// Entry point for the load: each Invoke builds a new guarded computation, and nothing is
    /// queried or written until that computation is run.
    /// </summary>
    [Serializable]
    internal sealed class EventsFactory : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> {
        internal static readonly EventsFactory Instance;

        [DebuggerNonUserCode]
        internal EventsFactory() {
        }

        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit) {
            // Delay defers the call to LoadSettingsQueryAsync until the guarded body actually
            // runs.
            FSharpAsync<IEnumerable<Tuple<string, object>>> body = GetAsyncBuilder()
                .Delay(LoadSettingsQueryAsync.Instance);
            return AsyncPrimitives.MakeAsync(new TryWithAsync(body));
        }

        static EventsFactory() {
            Instance = new EventsFactory();
        }

        internal static FSharpAsyncBuilder GetAsyncBuilder() {
            return ExtraTopLevelOperators.DefaultAsyncBuilder;
        }
    }

    [Serializable]
    internal sealed partial class StringTransformWrapper : FSharpFunc<string, string> {
        /// <summary>
        /// The wrapped function, taking one string to a string.
        /// </summary>
        internal readonly FSharpFunc<string, string> Function;

        [DebuggerNonUserCode]
        internal StringTransformWrapper(FSharpFunc<string, string> function) {
            Function = function;
        }
    }

    [Serializable]
    internal sealed partial class StringTransformPartialOne : FSharpFunc<string, FSharpFunc<string, string>> {
        /// <summary>
        /// Wrapped curried function of two strings: applying the first string returns the function
        /// that takes the second.
        /// </summary>
        internal readonly FSharpFunc<string, FSharpFunc<string, string>> Function;

        [DebuggerNonUserCode]
        internal StringTransformPartialOne(FSharpFunc<string, FSharpFunc<string, string>> function) {
            Function = function;
        }
    }

    [Serializable]
    internal sealed partial class StringTransformPartialTwo : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> {
        /// <summary>
        /// Wrapped curried function of three strings, applied one string at a time.
        /// </summary>
        internal readonly FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Function;

        [DebuggerNonUserCode]
        internal StringTransformPartialTwo(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> function) {
            Function = function;
        }
    }

    [Serializable]
    internal sealed partial class StringTransformPartialThree : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> {
        /// <summary>
        /// Wrapped curried function of four strings, applied one string at a time.
        /// </summary>
        internal readonly FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> Function;

        [DebuggerNonUserCode]
        internal StringTransformPartialThree(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> function) {
            Function = function;
        }
    }

    [Serializable]
    internal sealed partial class StringTransformPartialTwoB : FSharpFunc<string, string> {
        /// <summary>
        /// Wrapped function from one string to a string, of the same shape as
        /// StringTransformWrapper.
        /// </summary>
        internal readonly FSharpFunc<string, string> Function;

        [DebuggerNonUserCode]
        internal StringTransformPartialTwoB(FSharpFunc<string, string> function) {
            Function = function;
        }
    }

    [Serializable]
    internal sealed partial class StringTransformPartialOneB : FSharpFunc<string, FSharpFunc<string, string>> {
        /// <summary>
        /// Wrapped curried function of two strings, of the same shape as StringTransformPartialOne.
        /// </summary>
        internal readonly FSharpFunc<string, FSharpFunc<string, string>> Function;

        [DebuggerNonUserCode]
        internal StringTransformPartialOneB(FSharpFunc<string, FSharpFunc<string, string>> function) {
            Function = function;
        }
    }

    /// <summary>
    /// Predicate that keeps text containing at least one non-whitespace character; its single
    /// Instance is shared.
    /// </summary>
    [Serializable]
    internal sealed class NonEmptyFilter : FSharpFunc<string, bool> {
        internal static readonly NonEmptyFilter Instance;

        [DebuggerNonUserCode]
        internal NonEmptyFilter() {
        }

        public override bool Invoke(string text) {
            return !IsBlank(text);
        }

        static NonEmptyFilter() {
            Instance = new NonEmptyFilter();
        }

        internal static bool IsBlank(string text) {
            // Null, "" and "   " count as blank, so the filter returns false for them and true for
            // "a" or " a ".
            return string.IsNullOrWhiteSpace(text);
        }
    }
}
