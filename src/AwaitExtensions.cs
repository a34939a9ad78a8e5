/*
 * Lets Unity AsyncOperation objects and WaitHandles be awaited as Tasks. An AsyncOperation is
 * bridged through a TaskCompletionSource that its completed event fills, and GetAwaiter sends a
 * plain `await op` through AwaitAsyncOp. A WaitHandle is bridged through a thread pool registered
 * wait that is unregistered once it fires.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Core.Async
{
    public static class AwaitExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task AwaitAsyncOp(this AsyncOperation op)
        {
            var tcs = new TaskCompletionSource<bool>();
            Action<AsyncOperation> onCompleted = (v) => { tcs.TrySetResult(true); };
            //add complete listener
            op.completed += onCompleted;
            // The listener is attached before isDone is read, so a completion landing between the
            // two steps still sets the task.
            try
            {
                // If op already completed we use Task.FromResult for maximum peformance
                await ((op.isDone) ? Task.FromResult(true) : tcs.Task);
            }
            finally
            {
                //remove complete listener
                op.completed -= onCompleted;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskAwaiter GetAwaiter(
            this AsyncOperation op)
        {
            return op.AwaitAsyncOp().GetAwaiter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task WaitOneAsync(this WaitHandle waitHandle)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Timeout.Infinite waits forever and executeOnlyOnce true fires the callback a single time.
            var rwh = ThreadPool.RegisterWaitForSingleObject(waitHandle,
                (state, timedOut) => tcs.TrySetResult(true), null, Timeout.Infinite, true);
            // The continuation releases the registered wait once the callback has fired; its
            // result is the true set in the callback.
            return tcs.Task.ContinueWith((antecedent) =>
            {
                rwh.Unregister(null);
                return antecedent.Result;
            });
        }
    }
}
