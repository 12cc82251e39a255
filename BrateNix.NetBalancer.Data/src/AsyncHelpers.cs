/*
 * Implements an asynchronous while loop over F# async workflows as closure classes: a predicate
 * function yields an FSharpAsync<bool>, and ConditionStep turns that bool either into one run of
 * the action followed by another round, or into an empty result. LoopContinuation runs after the
 * action completes and hands the same predicate and action back to acd for the next round.
 * TaskIgnoreContinuation adapts a Task into an FSharpAsync<Unit> by awaiting it as an IAsyncResult
 * and discarding the completion flag. The predicate and action pair passes unchanged through every
 * closure.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;

public static partial class AsyncHelpers {
    public static partial class AsyncWhile
    {
        [global::System.Serializable]
        internal class TaskIgnoreContinuation : Microsoft.FSharp.Core.FSharpFunc<Task, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            internal TaskIgnoreContinuation()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Task n)
            {
                // Passing null as the timeout option means F# None, so the wait has no time limit.
                // Ignore drops the bool that reports whether the wait finished in time.
                return Microsoft.FSharp.Control.FSharpAsync.Ignore<bool>(
                  AwaitAsyncResult(n, null));
            }

            internal static Microsoft.FSharp.Control.FSharpAsync<bool> AwaitAsyncResult(IAsyncResult n,
              Microsoft.FSharp.Core.FSharpOption<int> @as)
            {
                return Microsoft.FSharp.Control.FSharpAsync.AwaitIAsyncResult(n, @as);
            }
        }

        [global::System.Serializable]
        internal partial class LoopContinuation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            internal LoopContinuation(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<bool>> n,
              Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> @as)
            {
                this.predicateFn = n;
                this.action = @as;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit
              n)
            {
                // Ignores its unit argument and re-enters the loop through acd with the same
                // predicate and action, so each completed action leads to another predicate check.
                return global::AsyncHelpers.AsyncWhile.acd(predicateFn, action);
            }
        }

        [global::System.Serializable]
        internal partial class ConditionStep : Microsoft.FSharp.Core.FSharpFunc<bool, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            internal ConditionStep(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<bool>> n,
              Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> @as)
            {
                this.predicateFn = n;
                this.action = @as;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(bool
              n)
            {
                // True runs action once and then continues through LoopContinuation. False ends
                // the loop with Zero, which completes with unit and does no further work.
                if (n)
                {
                    return GetAsyncBuilder().Bind(action, new LoopContinuation(
                      predicateFn, action));
                }

                return GetAsyncBuilder().Zero();
            }

            internal static Microsoft.FSharp.Control.FSharpAsyncBuilder GetAsyncBuilder()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder;
            }
        }

        [global::System.Serializable]
        internal partial class LoopBodyBuilder : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,
          Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            internal LoopBodyBuilder(Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<bool>> n,
              Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> @as)
            {
                // Captures the same predicate and action pair that ConditionStep and
                // LoopContinuation carry, so every step of one loop shares them.
                this.predicateFn = n;
                this.action = @as;
            }

            internal static Microsoft.FSharp.Control.FSharpAsyncBuilder GetAsyncBuilder()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder;
            }
        }
    }
}
