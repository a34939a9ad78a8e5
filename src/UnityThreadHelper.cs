using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Core.Async
{
    /// <summary>
    /// Various methods dealing with switching thread in Unity
    /// </summary>
    public static class UnityThreadHelper
    {
        /// <summary>
        /// Method run action on Unity thread
        /// </summary>
        /// <param name="action">Action to run on Unity thread</param>
        /// <returns>Task encapsulating action on Unity thread</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task Run(Action action)
        {
            // Switches to the Unity thread first, so the action always runs there.
            await Awaiters.UnityThread;
            action();
        }

        /// <summary>
        /// Method run action on Unity thread
        /// </summary>
        /// <param name="action">Action to run on Unity thread</param>
        /// <returns>Task encapsulating action on Unity thread</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<T> Run<T>(Func<T> action)
        {
            await Awaiters.UnityThread;
            return action();
        }

        /// <summary>
        /// Method run action on Unity thread
        /// </summary>
        /// <param name="action">Action to run on Unity thread</param>
        /// <returns>Task encapsulating action on Unity thread</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task Run(Func<Task> action)
        {
            await Awaiters.UnityThread;
            // Awaiting the returned task keeps its exceptions in the returned Task.
            await action();
        }

        /// <summary>
        /// Method run action on Unity thread
        /// </summary>
        /// <param name="action">Action to run on Unity thread</param>
        /// <returns>Task encapsulating action on Unity thread</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<T> Run<T>(Func<Task<T>> action)
        {
            await Awaiters.UnityThread;
            // Continuations after this await stay on the Unity thread as the captured context
            // there is Unity's.
            return await action();
        }
    }
}
