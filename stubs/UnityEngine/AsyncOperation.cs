// A stand-in for the Unity engine's AsyncOperation: not the engine, only what Core.Async calls.
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed;

        // The engine's own part: marks the operation done and raises completed.
        public void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
