// Stands in for the phone's main (UI) thread: a queue of work that the host (launcher or test) pumps. Each
// item runs with this SynchronizationContext current, so awaits in the app resume here. An exception escaping
// an item (an async void handler crashing the app on a phone) is thrown to whoever pumps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace GroupDiscount.Stubs
{
    public sealed class MainLoop : SynchronizationContext
    {
        static readonly MainLoop main = new MainLoop();
        static readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        static int running; // async void methods started on the loop that have not finished

        MainLoop() { }

        /// <summary>Bumped when the app is started again; timers of the previous run stop.</summary>
        public static int Generation { get; private set; }
        public static bool IsMainThread => Current == main;
        /// <summary>Async void methods (event handlers, OnCreate, OnAppearing...) still running.</summary>
        public static int Running => running;
        internal static event Action ItemRan;

        public static void Post(Action action) => main.Post(_ => action(), null);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) { queue.Enqueue((d, state)); Monitor.PulseAll(queue); }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref running);
        public override void OperationCompleted() => Interlocked.Decrement(ref running);

        internal static void Restart()
        {
            lock (queue) queue.Clear();
            running = 0;
            Generation++;
        }

        // Runs one queued item, waiting up to waitMs for one; false when none came.
        static bool RunOne(int waitMs)
        {
            (SendOrPostCallback d, object state) item;
            lock (queue)
            {
                if (queue.Count == 0 && waitMs > 0) Monitor.Wait(queue, waitMs);
                if (queue.Count == 0) return false;
                item = queue.Dequeue();
            }
            var previous = Current;
            SetSynchronizationContext(main);
            try
            {
                item.d(item.state);
                ItemRan?.Invoke();
            }
            finally { SetSynchronizationContext(previous); }
            return true;
        }

        /// <summary>Runs the action on the main loop and pumps until it has run.</summary>
        public static void Invoke(Action action) => Run(() => { action(); return Task.CompletedTask; });

        /// <summary>Starts the work on the main loop and pumps until its task completes (or the timeout).</summary>
        public static void Run(Func<Task> work, int timeoutMs = 30000) => Run(async () => { await work(); return 0; }, timeoutMs);

        public static T Run<T>(Func<Task<T>> work, int timeoutMs = 30000)
        {
            Task<T> task = null;
            Post(() => task = work());
            if (!WaitFor(() => task != null && task.IsCompleted, timeoutMs))
                throw new TimeoutException("The main loop did not finish the work in " + timeoutMs + " ms");
            return task.GetAwaiter().GetResult();
        }

        /// <summary>Pumps the loop until the condition holds (checked between items); false on timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > timeoutMs) return false;
                RunOne(10);
            }
            return true;
        }

        /// <summary>How long nothing may be queued before the app counts as idle (work sent to the thread pool
        /// without an async handler waiting for it cannot be seen otherwise).</summary>
        public static int QuietMs { get; set; } = 250;

        /// <summary>
        /// Pumps until the app is quiet: nothing queued for QuietMs and no async handler running (or, while handlers
        /// wait, nothing queued for busyQuietMs; 100 ms behind an open dialog). False when timeoutMs passed first.
        /// </summary>
        public static bool RunUntilIdle(int timeoutMs = 10000, int busyQuietMs = 1500)
        {
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (RunOne(10)) { quiet.Restart(); continue; }
                if (running <= 0 && quiet.ElapsedMilliseconds >= QuietMs) return true;
                if (quiet.ElapsedMilliseconds >= (Dialogs.Pending.Count > 0 ? 100 : busyQuietMs)) return true;
            }
            return false;
        }
    }
}
