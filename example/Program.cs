// The host's part: start the stand-in main thread with Core.Async, so that Install runs there as
// the engine runs it, then use each job once from a thread-pool thread.
using System;
using System.Threading;
using System.Threading.Tasks;
using Core.Async;
using UnityEngine;

var main = new MainThread(typeof(Awaiters).Assembly);
Say($"started the main thread {main.Thread.ManagedThreadId}");
OnPool(async () =>
{
    Say($"IsInUnity {UnitySyncContextHolder.IsInUnity}");
    await Awaiters.UnityThread;
    Say($"after await Awaiters.UnityThread, IsInUnity {UnitySyncContextHolder.IsInUnity}");
});
OnPool(async () =>
{
    var ranOn = await UnityThreadHelper.Run(() => Environment.CurrentManagedThreadId);
    Say($"UnityThreadHelper.Run computed on thread {ranOn}");
});
OnPool(async () =>
{
    var op = new AsyncOperation();
    _ = Task.Delay(100).ContinueWith(_ => main.Post(__ => op.Complete(), null));
    Say($"awaiting an AsyncOperation, isDone {op.isDone}");
    await op;
    Say($"after await op, isDone {op.isDone}");
});
OnPool(async () =>
{
    var handle = new ManualResetEvent(false);
    var setter = new Thread(() => { Thread.Sleep(100); handle.Set(); });
    setter.Start();
    Say($"awaiting WaitOneAsync, the event is set by thread {setter.ManagedThreadId}");
    await handle.WaitOneAsync();
    Say("WaitOneAsync completed");
});
main.Stop();

static void OnPool(Func<Task> job) => Task.Run(job).Wait();

static void Say(string what) => Console.WriteLine($"thread {Environment.CurrentManagedThreadId}: {what}");
