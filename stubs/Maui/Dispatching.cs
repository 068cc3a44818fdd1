// Stands in for MAUI (Microsoft.Maui.Dispatching, and MainThread of MAUI Essentials): one UI loop thread with its timers.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.StandIn;

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool Dispatch(Action action);
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        bool IsRunning { get; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    public static class DispatcherExtensions
    {
        public static Task DispatchAsync(this IDispatcher dispatcher, Action action)
            => dispatcher.DispatchAsync(() => { action(); return true; });

        public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            dispatcher.Dispatch(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public enum AppTheme { Unspecified, Light, Dark }

    /// <summary>The main thread is the UI loop's thread; work given on it runs at once.</summary>
    public static class MainThread
    {
        public static bool IsMainThread => UiLoop.IsUiThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else UiLoop.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (!IsMainThread) return UiLoop.Dispatcher.DispatchAsync(func);
            try { return Task.FromResult(func()); }
            catch (Exception e) { return Task.FromException<T>(e); }
        }
    }
}

namespace Microsoft.Maui.StandIn
{
    /// <summary>
    /// The one UI loop thread (started on first use): posted work and timer ticks run on it in order, with a
    /// SynchronizationContext so that awaits in handlers come back to it. Tests and the host drive it from other threads.
    /// </summary>
    public static class UiLoop
    {
        static readonly object gate = new();
        static readonly Queue<Action> queue = new();
        static readonly List<Timer> timers = new();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly Thread thread;

        static UiLoop()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI loop" };
            thread.Start();
        }

        public static IDispatcher Dispatcher { get; } = new LoopDispatcher();

        public static bool IsUiThread => Thread.CurrentThread == thread;

        /// <summary>Unhandled exceptions of posted work, timer ticks and async void handlers (each is also written to stderr).</summary>
        public static ConcurrentQueue<Exception> Errors { get; } = new();

        public static void Post(Action action)
        {
            lock (gate) { queue.Enqueue(action); Monitor.Pulse(gate); }
        }

        /// <summary>Runs action on the UI loop and waits for it; its exception is thrown here.</summary>
        public static void Run(Action action) => Run(() => { action(); return true; });

        public static T Run<T>(Func<T> func)
        {
            if (IsUiThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
            return result;
        }

        /// <summary>Lets the loop run for ms milliseconds (timers tick), then until the work posted by then is done.</summary>
        public static void RunFor(int ms)
        {
            if (IsUiThread) throw new InvalidOperationException("RunFor waits for the UI loop: call it from another thread");
            Thread.Sleep(ms);
            Run(() => { });
        }

        /// <summary>Checks condition on the UI loop every few ms until it holds (true) or timeoutMs passes (false).</summary>
        public static bool RunUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = clock.ElapsedMilliseconds + timeoutMs;
            while (!Run(condition))
            {
                if (clock.ElapsedMilliseconds > end) return false;
                Thread.Sleep(5);
            }
            return true;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            while (true)
            {
                Action next;
                lock (gate)
                {
                    while (true)
                    {
                        if (queue.Count > 0) { next = queue.Dequeue(); break; }
                        var now = clock.Elapsed;
                        var due = timers.OrderBy(t => t.Due).FirstOrDefault();
                        if (due != null && due.Due <= now)
                        {
                            due.Due = now + due.Interval;
                            next = due.Fire;
                            break;
                        }
                        Monitor.Wait(gate, due == null ? Timeout.InfiniteTimeSpan : due.Due - now);
                    }
                }
                try { next(); }
                catch (Exception e)
                {
                    Errors.Enqueue(e);
                    Console.Error.WriteLine("error on the UI loop: " + e);
                }
            }
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class LoopDispatcher : IDispatcher
        {
            public bool Dispatch(Action action) { Post(action); return true; }
            public IDispatcherTimer CreateTimer() => new Timer();
        }

        /// <summary>Ticks on the UI loop every Interval (at least 1 ms) while running.</summary>
        sealed class Timer : IDispatcherTimer
        {
            TimeSpan interval = TimeSpan.FromMilliseconds(1);
            public TimeSpan Due;
            public TimeSpan Interval { get => interval; set => interval = value < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : value; }
            public bool IsRunning { get; private set; }
            public event EventHandler Tick;

            public void Start()
            {
                lock (gate)
                {
                    Due = clock.Elapsed + Interval;
                    if (!IsRunning) timers.Add(this);
                    IsRunning = true;
                    Monitor.Pulse(gate);
                }
            }

            public void Stop()
            {
                lock (gate) { timers.Remove(this); IsRunning = false; }
            }

            public void Fire()
            {
                if (IsRunning) Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
