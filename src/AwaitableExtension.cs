/*
 * Records the Unity main thread and its SynchronizationContext before the first scene loads, and
 * offers an awaitable that resumes code on that thread. Awaiting Awaiters.UnityThread continues
 * inline when already on that thread, and otherwise posts the continuation to the recorded
 * context.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Core.Async
{
    public static class UnitySyncContextHolder
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Install()
        {
            // Unity calls this on its main thread, so this id is what IsInUnity compares against.
            UnityThreadId = Thread.CurrentThread.ManagedThreadId;
            UnitySynchronizationContext = SynchronizationContext.Current;
        }

        internal static int UnityThreadId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        internal static SynchronizationContext UnitySynchronizationContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public static bool IsInUnity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Thread.CurrentThread.ManagedThreadId == UnityThreadId; }
        }
    }
    public static class Awaiters
    {
        public static readonly UnityThreadAwaitable UnityThread = new UnityThreadAwaitable();
    }

    public readonly struct UnityThreadAwaitable : INotifyCompletion
    {
        /// <summary>
        /// One shared delegate unwraps the continuation passed as Post state, so no callback is
        /// built per await.
        /// </summary>
        private static readonly SendOrPostCallback
            _callback = arg => ((Action) arg)();

        /// <summary>
        /// The struct holds no state, so it serves as its own awaiter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnityThreadAwaitable GetAwaiter()
        {
            return this;
        }

        /// <summary>
        /// When true, the await skips OnCompleted and the code after it runs at once on the current
        /// thread.
        /// </summary>
        public bool IsCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return UnitySyncContextHolder.IsInUnity; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCompleted(Action continuation)
        {
            UnitySyncContextHolder.UnitySynchronizationContext.Post(_callback, continuation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetResult()
        {
        }
    }
}
