// Stand-in for the Android UI thread (part of the Android platform stand-in, not served by any registry): a
// SynchronizationContext whose queue is run by one thread, so awaits in the app come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Headless
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int _running;
        long _lastBusy = Environment.TickCount64;

        // The loop belongs to the thread that creates it.
        public MainLoop()
        {
            ThreadId = Environment.CurrentManagedThreadId;
        }

        public int ThreadId { get; private set; }
        public bool IsMainThread => Environment.CurrentManagedThreadId == ThreadId;

        // Milliseconds since the loop last ran something (0 while something is queued or running).
        public long IdleMilliseconds =>
            _queue.Count > 0 || Volatile.Read(ref _running) > 0 ? 0 : Environment.TickCount64 - Volatile.Read(ref _lastBusy);

        // Starts a new thread that owns a new loop and runs it until the token is cancelled (tests use this).
        public static MainLoop StartThread(CancellationToken token = default)
        {
            var ready = new TaskCompletionSource<MainLoop>();
            var thread = new Thread(() =>
            {
                var loop = new MainLoop();
                ready.SetResult(loop);
                loop.RunForever(token);
            }) { IsBackground = true, Name = "ui" };
            thread.Start();
            return ready.Task.Result;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Volatile.Write(ref _lastBusy, Environment.TickCount64);
            _queue.Add((d, state));
        }

        public void Post(Action action) => Post(_ => action(), null);

        // Runs the callback on the loop's thread and waits for it (inline when already there).
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        public void Send(Action action) => Send(_ => action(), null);

        public T Send<T>(Func<T> func)
        {
            T result = default;
            Send(() => { result = func(); });
            return result;
        }

        public override SynchronizationContext CreateCopy() => this;

        void RunOne((SendOrPostCallback Callback, object State) item)
        {
            Interlocked.Increment(ref _running);
            try
            {
                item.Callback(item.State);
            }
            catch (Exception e)
            {
                Console.WriteLine("[mainloop] unhandled: " + e);
            }
            finally
            {
                Volatile.Write(ref _lastBusy, Environment.TickCount64);
                Interlocked.Decrement(ref _running);
            }
        }

        // Runs queued work on the calling (UI) thread until nothing arrives for idleMs, at most maxMs.
        public void Pump(int idleMs = 50, int maxMs = 5000)
        {
            SetSynchronizationContext(this);
            var end = Environment.TickCount64 + maxMs;
            while (Environment.TickCount64 < end)
            {
                if (_queue.TryTake(out var item, idleMs))
                    RunOne(item);
                else
                    return;
            }
        }

        // Runs queued work until the token is cancelled (the launcher's main thread).
        public void RunForever(CancellationToken token)
        {
            ThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
            try
            {
                foreach (var item in _queue.GetConsumingEnumerable(token))
                    RunOne(item);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
