/*
 * Loads name/value settings as an F# async computation built from closure classes, and applies two
 * of them to SettingsDb. LoadSettingsAsync delays SettingsQuery inside a try-with, and that
 * try-with hands any exception to LoadFallback. SettingsQuery runs the settings query and binds
 * its rows to FlushIntervalParser. The parser turns the rows into cached (name, value) pairs and
 * sets SettingsDb.FlushInterval from db_flush_interval. Then ApplyEnabledSetting sets
 * SettingsDb.Enabled from db_enabled, and the same pairs become the result. Each setting is
 * applied only when its key is present, and always in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

public static partial class SettingsLoader
{
    [global::System.Serializable]
    internal sealed partial class RowToSetting : FSharpFunc<List<object>, Tuple<string, object>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal RowToSetting()
        {
        }
        /// <summary>
        /// Maps one query row to a (name, value) pair. row[0] must be a string or null, or the cast
        /// throws InvalidCastException. A row with fewer than two entries throws
        /// ArgumentOutOfRangeException. Because Seq.map is lazy, either error surfaces during the
        /// key searches and so ends in the fallback handler.
        /// </summary>
        public override Tuple<string, object> Invoke(List<object> row)
        {
            var name = (string)row[0];
            // The value stays as the raw object from the query; each consumer converts it itself,
            // for example through Convert.ChangeType in FlushIntervalParser.
            var value = row[1];
            return new Tuple<string, object>(name, value);
        }
        /// <summary>
        /// Creates the one shared instance that FlushIntervalParser passes to Seq.map, so loading
        /// allocates no new mapper.
        /// </summary>
        static RowToSetting()
        {
            Instance = new RowToSetting();
        }
    }
    [global::System.Serializable]
    internal sealed partial class FlushIntervalFilter : FSharpFunc<Tuple<string, object>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FlushIntervalFilter()
        {
        }
        /// <summary>
        /// Predicate for Seq.tryFind: true only for the exact key db_flush_interval.
        /// </summary>
        public override bool Invoke(Tuple<string, object> setting)
        {
            var name = setting.Item1;
            return KeyEquals(name, "db_flush_interval");
        }
        static FlushIntervalFilter()
        {
            Instance = new FlushIntervalFilter();
        }
        /// <summary>
        /// string.Equals is ordinal and case-sensitive, so "DB_FLUSH_INTERVAL" or a key with a
        /// trailing space does not match, and a null key never equals the literal.
        /// </summary>
        internal static bool KeyEquals(string left, string right)
        {
            return string.Equals(left, right);
        }
    }
    [global::System.Serializable]
    internal sealed partial class EnabledKeyFilter : FSharpFunc<Tuple<string, object>, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EnabledKeyFilter()
        {
        }
        /// <summary>
        /// Predicate for Seq.tryFind: true only for the exact, case-sensitive key db_enabled;
        /// "DB_Enabled" is not found.
        /// </summary>
        public override bool Invoke(Tuple<string, object> setting)
        {
            var name = setting.Item1;
            return KeyEquals(name, "db_enabled");
        }
        static EnabledKeyFilter()
        {
            Instance = new EnabledKeyFilter();
        }
        internal static bool KeyEquals(string left, string right)
        {
            return string.Equals(left, right);
        }
    }
    [global::System.Serializable]
    internal sealed partial class SuccessContinuation : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SuccessContinuation(IEnumerable<Tuple<string, object>> settings)
        {
            result = settings;
        }
        /// <summary>
        /// Last step of the chain: completes the async at once by passing the stored pairs to
        /// OnSuccess, and those pairs are what the caller of LoadSettingsAsync receives.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation)
        {
            return activation.OnSuccess(result);
        }
    }
    [global::System.Serializable]
    internal sealed partial class DelaySettingsResult : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DelaySettingsResult(IEnumerable<Tuple<string, object>> settings)
        {
            result = settings;
        }
        /// <summary>
        /// Runs through the builder's Delay, so this final step is built only after the enabled
        /// flag has been applied.
        /// </summary>
        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit)
        {
            return AsyncPrimitives.MakeAsync(new SettingsLoader.SuccessContinuation(result));
        }
    }
    [global::System.Serializable]
    internal sealed partial class ReturnStoredAsync : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ReturnStoredAsync(FSharpAsync<IEnumerable<Tuple<string, object>>> next)
        {
            computation2 = next;
        }
        /// <summary>
        /// Bind continuation that ignores the Unit from the previous step and returns the already
        /// delayed computation, so the next step stays lazy until the Unit step completes.
        /// </summary>
        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit)
        {
            return computation2;
        }
    }
    [global::System.Serializable]
    internal sealed partial class BindSettingsStep : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal BindSettingsStep(FSharpAsync<Unit> first, FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> second)
        {
            computation1 = first;
            part2 = second;
        }
        /// <summary>
        /// Runs computation1 and, on success, passes its Unit into part2. An exception on either
        /// side goes to the activation's exception path, which sits inside the try-with set up by
        /// GuardedSettings.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation)
        {
            return AsyncPrimitives.Bind<IEnumerable<Tuple<string, object>>, Unit>(activation, computation1, part2);
        }
    }
    [global::System.Serializable]
    internal sealed partial class ApplyEnabledSetting : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ApplyEnabledSetting(IEnumerable<Tuple<string, object>> settings)
        {
            result = settings;
        }
        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit)
        {
            // Searches the cached pairs produced by FlushIntervalParser, so rows are not mapped
            // again. If the table holds duplicate db_enabled rows, the first one wins.
            var enabledSetting = SeqModule.TryFind(SettingsLoader.EnabledKeyFilter.Instance, result);
            FSharpAsync<Unit> applyStep;
            if (enabledSetting != null)
            {
                var found = enabledSetting;
                var enabledValue = found.Value.Item2;
                // The flag is true only when the value's text is exactly "1". An integer 1 or the
                // string "1" gives true, while "true", bool true (text "True") or "01" give false.
                // A null value makes ToString throw NullReferenceException, which the guard routes
                // to the fallback.
                SettingsDb.Enabled = ValueEquals(ToStringValue(enabledValue), "1");
                // Both branches yield an empty Unit step, so the Bind below has one shape. When
                // the key is missing, SettingsDb.Enabled keeps its current value.
                FSharpAsync<Unit> zero = ZeroAsync(GetAsyncBuilder());
                applyStep = zero;
            }
            else
            {
                FSharpAsync<Unit> zero = ZeroAsync(GetAsyncBuilder());
                applyStep = zero;
            }

            // Chains the empty apply step to a delayed step that returns the same pairs unchanged.
            var delayed = GetAsyncBuilder().Delay(new SettingsLoader.DelaySettingsResult(result));
            FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> next = new SettingsLoader.ReturnStoredAsync(delayed);
            return AsyncPrimitives.MakeAsync(new SettingsLoader.BindSettingsStep(applyStep, next));
        }
        internal static string ToStringValue(object value)
        {
            return value.ToString();
        }
        internal static bool ValueEquals(string left, string right)
        {
            return string.Equals(left, right);
        }
        internal static FSharpAsyncBuilder GetAsyncBuilder()
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder;
        }
        internal static FSharpAsync<Unit> ZeroAsync(FSharpAsyncBuilder builder)
        {
            return builder.Zero();
        }
    }
    [global::System.Serializable]
    internal sealed partial class ReturnNextAsync : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ReturnNextAsync(FSharpAsync<IEnumerable<Tuple<string, object>>> next)
        {
            computation2 = next;
        }
        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit)
        {
            return computation2;
        }
    }
    [global::System.Serializable]
    internal sealed partial class BindNextStep : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal BindNextStep(FSharpAsync<Unit> first, FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> second)
        {
            computation1 = first;
            part2 = second;
        }
        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation)
        {
            return AsyncPrimitives.Bind<IEnumerable<Tuple<string, object>>, Unit>(activation, computation1, part2);
        }
    }
    [global::System.Serializable]
    internal sealed partial class FlushIntervalParser : FSharpFunc<List<List<object>>, FSharpAsync<IEnumerable<Tuple<string, object>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FlushIntervalParser()
        {
        }
        /// <summary>
        /// Receives the rows produced by the settings query and starts applying settings from them.
        /// </summary>
        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(List<List<object>> rows)
        {
            // Seq.cache stores each mapped pair the first time it is enumerated. Both key searches
            // and the caller's later enumeration therefore share one pass over the rows, with one
            // RowToSetting call per row.
            var settings = SeqModule.Cache(SeqModule.Map(SettingsLoader.RowToSetting.Instance, rows));
            // Stops at the first pair named db_flush_interval, so a duplicate row later in the
            // table is ignored.
            var flushSetting = SeqModule.TryFind(SettingsLoader.FlushIntervalFilter.Instance, settings);
            FSharpAsync<Unit> applyStep;
            if (flushSetting != null)
            {
                var found = flushSetting;
                var rawValue = found.Value.Item2;
                object value = rawValue;
                // typeof(int) is not generic, so HasGenericType returns false here and targetType
                // ends up as int itself.
                Type intType = TypeFromHandle(typeof(int).TypeHandle);
                Type targetType;
                if (HasGenericType(intType))
                {
                    targetType = GetOpenGenericType(intType);
                }
                else
                {
                    targetType = intType;
                }
                // Convert.ChangeType accepts any IConvertible. A long 30 or the string "30" both
                // become 30, and a double 2.5 becomes 2 because Convert rounds half to even. Text
                // like "abc" throws FormatException, a value beyond int range throws
                // OverflowException, and null throws InvalidCastException; each of these goes to
                // the fallback. The assignment happens before db_enabled is read, so a later
                // failure leaves the new interval in place.
                SettingsDb.FlushInterval = (int)ConvertToType(value, targetType);
                FSharpAsync<Unit> zero = ZeroAsync(GetAsyncBuilder());
                applyStep = zero;
            }
            else
            {
                FSharpAsync<Unit> zero = ZeroAsync(GetAsyncBuilder());
                applyStep = zero;
            }

            // Passes the same cached sequence to ApplyEnabledSetting and delays it, so the enabled
            // flag is read only after the flush interval step has finished.
            var delayed = GetAsyncBuilder().Delay(new SettingsLoader.ApplyEnabledSetting(settings));
            FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>> next = new SettingsLoader.ReturnNextAsync(delayed);
            return AsyncPrimitives.MakeAsync(new SettingsLoader.BindNextStep(applyStep, next));
        }
        static FlushIntervalParser()
        {
            // Shared parser instance that SettingsQuery passes to BindRowsStep as the continuation
            // after the rows arrive.
            Instance = new FlushIntervalParser();
        }
        internal static Type TypeFromHandle(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }
        internal static bool HasGenericType(Type type)
        {
            return type.IsGenericType;
        }
        internal static Type GetOpenGenericType(Type type)
        {
            return type.GetGenericTypeDefinition();
        }
        internal static object ConvertToType(object value, Type type)
        {
            return Convert.ChangeType(value, type);
        }
        internal static FSharpAsyncBuilder GetAsyncBuilder()
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder;
        }
        internal static FSharpAsync<Unit> ZeroAsync(FSharpAsyncBuilder builder)
        {
            return builder.Zero();
        }
    }
    [global::System.Serializable]
    internal sealed partial class BindRowsStep : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal BindRowsStep(FSharpAsync<List<List<object>>> rowsQuery, FSharpFunc<List<List<object>>, FSharpAsync<IEnumerable<Tuple<string, object>>>> parser)
        {
            computation = rowsQuery;
            binder = parser;
        }
        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation)
        {
            // Runs the rows query, then feeds the resulting List<List<object>> to the parser,
            // whose async becomes the rest of the chain.
            return AsyncPrimitives.Bind<IEnumerable<Tuple<string, object>>, List<List<object>>>(activation, computation, binder);
        }
    }
    [global::System.Serializable]
    internal sealed partial class SettingsQuery : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SettingsQuery()
        {
        }
        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit)
        {
            // The SQL has no placeholders, so the parameter list is empty. Its two selected
            // columns line up with row[0] and row[1] in RowToSetting. This runs within the delayed
            // step, so each start of the loaded async builds a new query inside the guarded
            // region.
            var rowsQuery = SettingsDb.QueryAsync("SELECT name, value FROM settings", FSharpList<object>.Empty);
            FSharpFunc<List<List<object>>, FSharpAsync<IEnumerable<Tuple<string, object>>>> parser = SettingsLoader.FlushIntervalParser.Instance;
            return AsyncPrimitives.MakeAsync(new SettingsLoader.BindRowsStep(rowsQuery, parser));
        }
        static SettingsQuery()
        {
            Instance = new SettingsQuery();
        }
    }
    [global::System.Serializable]
    internal sealed partial class SuccessWithValue : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal SuccessWithValue(IEnumerable<Tuple<string, object>> settings)
        {
            value = settings;
        }
        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation)
        {
            // Completes the async immediately with the stored settings.
            return activation.OnSuccess(value);
        }
    }
    [global::System.Serializable]
    internal sealed partial class ExceptionToFallback : FSharpFunc<Exception, FSharpOption<FSharpAsync<IEnumerable<Tuple<string, object>>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ExceptionToFallback()
        {
        }
        /// <summary>
        /// Handler for TryWith. Because it always returns Some, every exception from the guarded
        /// chain is handled, and the computation that LoadFallback builds for that exception
        /// supplies the result instead.
        /// </summary>
        public override FSharpOption<FSharpAsync<IEnumerable<Tuple<string, object>>>> Invoke(Exception error)
        {
            return FSharpOption<FSharpAsync<IEnumerable<Tuple<string, object>>>>.Some(SettingsLoader.LoadFallback(error));
        }
        static ExceptionToFallback()
        {
            Instance = new ExceptionToFallback();
        }
    }
    [global::System.Serializable]
    internal sealed partial class GuardedSettings : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, object>>>, AsyncReturn>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal GuardedSettings(FSharpAsync<IEnumerable<Tuple<string, object>>> query)
        {
            computation = query;
        }
        public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, object>>> activation)
        {
            // Every step started under computation (query, row mapping, int conversion, setting
            // assignments) reports its exception here, where ExceptionToFallback chooses the
            // replacement computation.
            return AsyncPrimitives.TryWith(activation, computation, SettingsLoader.ExceptionToFallback.Instance);
        }
    }
    [global::System.Serializable]
    internal sealed partial class LoadSettingsAsync : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, object>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal LoadSettingsAsync()
        {
        }
        public override FSharpAsync<IEnumerable<Tuple<string, object>>> Invoke(Unit unit)
        {
            // Delay ensures SettingsQuery.Invoke runs only when the returned async is started, and
            // inside the try-with. Starting the same async twice therefore queries the table
            // twice.
            var query = GetAsyncBuilder().Delay(SettingsLoader.SettingsQuery.Instance);
            return AsyncPrimitives.MakeAsync(new SettingsLoader.GuardedSettings(query));
        }
        static LoadSettingsAsync()
        {
            Instance = new LoadSettingsAsync();
        }
        internal static FSharpAsyncBuilder GetAsyncBuilder()
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder;
        }
    }
    [global::System.Serializable]
    internal sealed partial class StringStepFour : FSharpFunc<string, string>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal StringStepFour(FSharpFunc<string, string> next)
        {
            // Keeps the string-to-string function this closure was built with in clo4.
            clo4 = next;
        }
    }
    [global::System.Serializable]
    internal sealed partial class StringCurryThree : FSharpFunc<string, FSharpFunc<string, string>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal StringCurryThree(FSharpFunc<string, FSharpFunc<string, string>> next)
        {
            // Keeps a two-argument curried string function in clo3.
            clo3 = next;
        }
    }
    [global::System.Serializable]
    internal sealed partial class StringCurryTwo : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal StringCurryTwo(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> next)
        {
            // Keeps a three-argument curried string function in clo2.
            clo2 = next;
        }
    }
    [global::System.Serializable]
    internal sealed partial class StringCurryOne : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal StringCurryOne(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>> next)
        {
            // Keeps a four-argument curried string function in clo1; these closures nest, each
            // taking one more string argument than the one it wraps.
            clo1 = next;
        }
    }
    [global::System.Serializable]
    internal sealed partial class StringStepTwo : FSharpFunc<string, string>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal StringStepTwo(FSharpFunc<string, string> next)
        {
            // Keeps the string-to-string function this closure was built with in clo2.
            clo2 = next;
        }
    }
    [global::System.Serializable]
    internal sealed partial class StringCurryZero : FSharpFunc<string, FSharpFunc<string, string>>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal StringCurryZero(FSharpFunc<string, FSharpFunc<string, string>> next)
        {
            // Keeps a two-argument curried string function in clo1.
            clo1 = next;
        }
    }
    [global::System.Serializable]
    internal sealed partial class NonBlankFilter : FSharpFunc<string, bool>
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal NonBlankFilter()
        {
        }
        /// <summary>
        /// True only when the text has at least one non-whitespace character: "a b" passes, while
        /// null, "" and " \t" are rejected.
        /// </summary>
        public override bool Invoke(string text)
        {
            return !IsBlank(text);
        }
        static NonBlankFilter()
        {
            // Creates the single shared instance of this predicate, so callers reuse it rather
            // than allocating a new filter.
            Instance = new NonBlankFilter();
        }
        internal static bool IsBlank(string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }
}
