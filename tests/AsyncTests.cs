using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Core.Async.Tests
{
    // Install keeps one captured thread, so all tests share one stand-in main thread, in one class.
    public class AsyncTests
    {
        /// <summary>
        /// The constructor returns only after the BeforeSceneLoad start-up methods in the
        /// Core.Async assembly have run on the new thread.
        /// </summary>
        private static readonly MainThread Main = new MainThread(typeof(Awaiters).Assembly);

        [Fact]
        public Task AwaitUnityThreadSwitchesToTheMainThread()
        {
            // Task.Run starts the body on a pool thread, so IsInUnity is expected to be false
            // before the switch.
            return Task.Run(async () =>
            {
                Assert.False(UnitySyncContextHolder.IsInUnity);
                await Awaiters.UnityThread;
                Assert.True(UnitySyncContextHolder.IsInUnity);
                Assert.Equal(Main.Thread, Thread.CurrentThread);
                // Once on the main thread, UnityThread is expected to report itself already
                // complete.
                Assert.True(Awaiters.UnityThread.IsCompleted);
            });
        }

        [Fact]
        public async Task RunHandsBackTheResultOrTheException()
        {
            var mainId = Main.Thread.ManagedThreadId;
            var ranOn = 0;
            // ranOn is written on the main thread and read here only after the await returns.
            await UnityThreadHelper.Run(() => { ranOn = Environment.CurrentManagedThreadId; });
            Assert.Equal(mainId, ranOn);
            Assert.Equal(mainId, await UnityThreadHelper.Run(() => Environment.CurrentManagedThreadId));
            Assert.Equal(mainId, await UnityThreadHelper.Run(async () =>
            {
                await Task.Yield();
                return Environment.CurrentManagedThreadId;
            }));
            // The exception thrown after the yield is expected to surface through the task that
            // Run returns.
            await Assert.ThrowsAsync<InvalidOperationException>(() => UnityThreadHelper.Run(async () =>
            {
                await Task.Yield();
                throw new InvalidOperationException();
            }));
        }

        [Fact]
        public async Task WaitOneAsyncCompletesOnlyAfterTheHandleIsSet()
        {
            var handle = new ManualResetEvent(false);
            var wait = handle.WaitOneAsync();
            // The 50 ms pause gives a wait that ignored the handle time to finish, so a false
            // IsCompleted means something.
            await Task.Delay(50);
            Assert.False(wait.IsCompleted);
            handle.Set();
            await wait;
        }

        [Fact]
        public async Task AwaitingAnOperationCompletesOnlyAfterItDoes()
        {
            var op = new AsyncOperation();
            var wait = op.AwaitAsyncOp();
            Assert.False(wait.IsCompleted);
            Assert.False(op.GetAwaiter().IsCompleted);
            op.Complete();
            await wait;
            Assert.True(op.AwaitAsyncOp().IsCompleted);
            Assert.True(op.GetAwaiter().IsCompleted);
            await op;

            // Awaited on the busy main thread, the continuation waits, so the listener hears both signals.
            var twice = new AsyncOperation();
            await UnityThreadHelper.Run(() =>
            {
                var awaited = twice.AwaitAsyncOp();
                // The main thread is blocked here, so any continuation posted to it must wait
                // until this lambda returns.
                Task.Run(() => { twice.Complete(); twice.Complete(); }).Wait();
                return awaited;
            });
        }
    }
}
