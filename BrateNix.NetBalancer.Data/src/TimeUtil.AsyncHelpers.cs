using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

public static partial class TimeUtil
{
    /// <summary>
    /// F# function value usable where a string-to-bool predicate is expected. It tests whether the
    /// stored text contains the argument: stored "load-balancer" with argument "bal" gives true,
    /// while the reverse pairing gives false.
    /// </summary>
    internal sealed class ContainsFilter : FSharpFunc<string, bool>
    {
        internal string searchText;

        internal ContainsFilter(string text)
        {
            searchText = text;
        }

        public override bool Invoke(string value)
        {
            return ContainsText(searchText, value);
        }

        /// <summary>
        /// String.Contains compares ordinally. A null text throws NullReferenceException, and a
        /// null value throws ArgumentNullException.
        /// </summary>
        internal static bool ContainsText(string text, string value)
        {
            return text.Contains(value);
        }
    }

    public static partial class AsyncHelpers
    {
        /// <summary>
        /// Adapts a plain Task into an F# async of unit, so code composing F# asyncs can sequence a
        /// Task without using its result.
        /// </summary>
        internal sealed class TaskToAsyncConverter : FSharpFunc<Task, FSharpAsync<Unit>>
        {
            internal static readonly TaskToAsyncConverter Instance;

            internal TaskToAsyncConverter()
            {
            }

            /// <summary>
            /// The converter holds no state, so the one instance built here is shared by every
            /// caller.
            /// </summary>
            static TaskToAsyncConverter()
            {
                Instance = new TaskToAsyncConverter();
            }

            public override FSharpAsync<Unit> Invoke(Task task)
            {
                return IgnoreResult(AwaitTask(task));
            }
        }

        /// <summary>
        /// Loop re-entry step. After the action has run once, this hands the same predicate and
        /// action to CheckThenRun, so the next pass starts by asking the condition again.
        /// </summary>
        internal sealed class WhileLoopBody : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal FSharpFunc<Unit, FSharpAsync<bool>> predicateFn;
            internal FSharpAsync<Unit> action;

            internal WhileLoopBody(FSharpFunc<Unit, FSharpAsync<bool>> predicateFn, FSharpAsync<Unit> action)
            {
                this.predicateFn = predicateFn;
                this.action = action;
            }

            public override FSharpAsync<Unit> Invoke(Unit unit)
            {
                return CheckThenRun(predicateFn, action);
            }
        }

        /// <summary>
        /// Runs the action first and, once it completes, passes its unit result to the binder. This
        /// order makes each pass act before the condition is checked again.
        /// </summary>
        internal sealed class BindContinuation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal FSharpAsync<Unit> action;
            internal FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            internal BindContinuation(FSharpAsync<Unit> action, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.action = action;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> activation)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(activation, action, binder);
            }
        }

        internal sealed class WhileConditionContinuation : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            internal FSharpFunc<Unit, FSharpAsync<bool>> predicateFn;
            internal FSharpAsync<Unit> action;

            internal WhileConditionContinuation(FSharpFunc<Unit, FSharpAsync<bool>> predicateFn, FSharpAsync<Unit> action)
            {
                this.predicateFn = predicateFn;
                this.action = action;
            }

            /// <summary>
            /// Decides each pass from the predicate's result. If the predicate yields true, true,
            /// false, the action runs twice and then Zero completes the loop with unit.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(bool condition)
            {
                if (condition)
                {
                    // A new body is built for each true result, carrying the same predicate and
                    // action forward so the loop keeps its inputs unchanged between passes.
                    FSharpFunc<Unit, FSharpAsync<Unit>> loop = new WhileLoopBody(predicateFn, action);
                    return AsyncPrimitives.MakeAsync<Unit>(new BindContinuation(action, loop));
                }
                // Zero from the default async builder ends the loop without running the action
                // again.
                return GetDefaultBuilder().Zero();
            }

            internal static FSharpAsyncBuilder GetDefaultBuilder()
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder;
            }
        }

        /// <summary>
        /// Runs the predicate's async first and feeds its bool to the binder, which is the branch
        /// that either continues or stops the loop.
        /// </summary>
        internal sealed class BindComputation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal FSharpAsync<bool> computation;
            internal FSharpFunc<bool, FSharpAsync<Unit>> binder;

            internal BindComputation(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> activation)
            {
                return AsyncPrimitives.Bind<Unit, bool>(activation, computation, binder);
            }
        }

        internal sealed partial class DeferredRunner : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal FSharpFunc<Unit, FSharpAsync<bool>> predicateFn;
            internal FSharpAsync<Unit> action;

            internal DeferredRunner(FSharpFunc<Unit, FSharpAsync<bool>> predicateFn, FSharpAsync<Unit> action)
            {
                this.predicateFn = predicateFn;
                this.action = action;
            }

            /// <summary>
            /// Asks the condition, then runs the action and comes back here while it holds.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unit)
            {
                // F# represents the unit value as null, so null is the argument passed to
                // predicateFn. The predicate is called when this runs, so its async is produced at
                // that moment rather than captured earlier.
                return AsyncPrimitives.MakeAsync<Unit>(new BindComputation(predicateFn.Invoke(null), new WhileConditionContinuation(predicateFn, action)));
            }
        }
    }
}
