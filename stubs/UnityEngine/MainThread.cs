// A stand-in for the Unity engine's main thread: not the engine. It makes itself the current
// SynchronizationContext, first invokes the BeforeSceneLoad start-up methods of the given
// assemblies, then runs posted callbacks in order until it is stopped.
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public sealed class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> _queue =
            new BlockingCollection<(SendOrPostCallback, object)>();

        public Thread Thread { get; }

        public MainThread(params Assembly[] assemblies)
        {
            var started = new ManualResetEventSlim();
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var method in assemblies.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType ==
                        RuntimeInitializeLoadType.BeforeSceneLoad)
                        method.Invoke(null, null);
                }
                started.Set();
                foreach (var (callback, state) in _queue.GetConsumingEnumerable())
                    callback(state);
            }) { IsBackground = true };
            Thread.Start();
            started.Wait();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add((d, state));
        }

        public void Stop()
        {
            _queue.CompleteAdding();
        }
    }
}
