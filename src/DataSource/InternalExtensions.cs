/*
 * These helpers hold the task plumbing for the SDK. Safe turns a null task into a completed one,
 * and GetOrDefault reads a dictionary with a fallback value. GetPartial and PartialAsync let a
 * delegate fill a ref slot; if the delegate leaves the slot unset, the caller gets the default
 * value or a completed task. The OnSuccess overloads all funnel into the non-generic Func
 * overload, which runs the continuation only after success and passes faults and cancellation on.
 * WhileAsync builds an asynchronous loop by chaining iterations through OnSuccess.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalnorel.Sdk.DataSource
{
    internal static class InternalExtensions
    {
        internal static Task<T> Safe<T>(this Task<T> task)
        {
            // Callers can await the result without a null check: a null task becomes an already
            // completed task holding default(T).
            return task ?? Task.FromResult<T>(default(T));
        }

        internal static Task Safe(this Task task)
        {
            // The completed Task<object> returned here is also a plain Task, so it stands in for a
            // missing non-generic task.
            return task ?? Task.FromResult<object>(null);
        }

        internal static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, TValue defaultValue)
        {
            TValue val;
            return self.TryGetValue(key, out val) ? val : defaultValue;
        }

        internal delegate void PartialAccessor<T>(ref T arg);

        /// <summary>
        /// Typed partial getter
        /// </summary>
        /// <example>
        /// int x = GetPartial&lt;int>(delegate(ref int y) 
        /// { 
        ///     y = 10;
        /// }); // sets int x to 10
        /// </example>
        internal static T GetPartial<T>(PartialAccessor<T> action)
        {
            T result = default(T);
            // If the delegate never assigns its ref argument, the caller receives default(T).
            action(ref result);
            return result;
        }
        internal static Task<T> PartialAsync<T>(this object self, PartialAccessor<Task<T>> partial)
        {
            // The self argument is ignored; it exists only so this can be called in extension form
            // on any object.
            return PartialAsync(partial);
        }
        internal static Task<T> PartialAsync<T>(PartialAccessor<Task<T>> partial)
        {
            Task<T> result = null;
            partial(ref result);
            // A partial that leaves result null yields a completed task with default(T) instead of
            // null.
            return result.Safe();
        }
        internal static Task PartialAsync(this object self, PartialAccessor<Task> partial)
        {
            return PartialAsync(partial);
        }
        internal static Task PartialAsync(PartialAccessor<Task> partial)
        {
            Task result = null;
            partial(ref result);
            return result.Safe();
        }

        internal static Task<TResult> OnSuccess<TIn, TResult>(
            this Task<TIn> task,
            Func<Task<TIn>, TResult> continuation)
        {
            // The task is cast to Task so this call resolves to the non-generic overload, which
            // holds the fault and cancel handling. The continuation then receives that same task,
            // cast back to Task<TIn>.
            return ((Task)task).OnSuccess(t => continuation((Task<TIn>)t));
        }
        internal static Task OnSuccess<TIn>(
            this Task<TIn> task,
            Action<Task<TIn>> continuation)
        {

            // The Action is wrapped in a Func that returns null, so the Func overload handles
            // faults and cancellation. The resulting Task<object> is returned as a plain Task.
            return task.OnSuccess(t =>
            {
                continuation(t);
                return (object)null;
            });
        }
        internal static Task<TResult> OnSuccess<TResult>(
            this Task task,
            Func<Task, TResult> continuation)
        {
            // ContinueWith without options runs on every outcome, so the branches below choose
            // what happens. Unwrap turns the inner Task<TResult> into the returned task.
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Flatten removes nested AggregateExceptions. When exactly one exception
                    // remains, that exception is rethrown with its original stack trace; otherwise
                    // the flattened aggregate is rethrown. Either way the throw faults the
                    // continuation task, and the caller sees the fault through Unwrap.
                    var exception = t.Exception.Flatten();
                    if (exception.InnerExceptions.Count == 1)
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerExceptions[0]).Throw();
                    else
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
                    // Unreachable
                    return Task.FromResult(default(TResult));
                }
                else if (t.IsCanceled)
                {
                    // A canceled antecedent yields a canceled result, and the continuation never
                    // runs.
                    var tcs = new TaskCompletionSource<TResult>();
                    tcs.SetCanceled();
                    return tcs.Task;
                }
                else
                {
                    // The continuation runs only on success. If it throws, the returned task
                    // faults.
                    return Task.FromResult(continuation(t));
                }
            }).Unwrap();
        }
        internal static Task OnSuccess(
            this Task task,
            Action<Task> continuation)
        {
            return task.OnSuccess(t =>
            {
                continuation(t);
                return (object)null;
            });
        }

        internal static Task WhileAsync(Func<Task<bool>> predicate, Func<Task> body)
        {
            // iterate must be declared before it is assigned so the lambda can call itself for the
            // next pass.
            Func<Task> iterate = null;
            iterate = () => predicate().OnSuccess(t =>
            {
                if (!t.Result)
                {
                    // A false predicate ends the loop with a completed task.
                    return Task.FromResult(0);
                }

                // After the body succeeds, the next iteration is chained. A fault or cancellation
                // in the predicate or the body stops the loop and is passed on to the returned
                // task.
                return body().OnSuccess(_ => iterate()).Unwrap();
            }).Unwrap();

            return iterate();
        }
    }
}
