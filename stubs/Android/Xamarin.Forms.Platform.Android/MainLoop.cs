// Stand-in for the Android main looper that Xamarin.Forms.Platform.Android posts to: a queue of
// actions and timers that runs on whichever thread pumps it (the launcher's or a test's thread).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The app's main thread: BeginInvokeOnMainThread and StartTimer queue work here, and
    /// RunPending/RunUntil/Wait run it on the calling thread, which then counts as the main thread.
    /// </summary>
    public static class MainLoop
    {
        class Timer
        {
            public long Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        /// <summary>Posts continuations of awaited tasks started on the main thread back to the queue.</summary>
        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly object gate = new object();
        static readonly Queue<Action> actions = new Queue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly AutoResetEvent posted = new AutoResetEvent(false);
        static readonly SynchronizationContext context = new LoopContext();
        static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>Raised for an exception that escaped a queued action or timer.</summary>
        public static event EventHandler<Exception> UnhandledException;

        /// <summary>Whether the calling thread is the one that pumps the queue.</summary>
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        public static void Post(Action action)
        {
            lock (gate)
            {
                actions.Enqueue(action);
            }
            posted.Set();
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new Timer { Due = clock.ElapsedMilliseconds + (long)interval.TotalMilliseconds, Interval = interval, Callback = callback });
            }
            posted.Set();
        }

        /// <summary>Runs, on the calling thread, every queued action and due timer (also those they queue). Returns how many ran.</summary>
        public static int RunPending()
        {
            var previous = SynchronizationContext.Current;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            var count = 0;
            try
            {
                while (true)
                {
                    Action next = null;
                    Timer timer = null;
                    lock (gate)
                    {
                        if (actions.Count > 0)
                        {
                            next = actions.Dequeue();
                        }
                        else
                        {
                            timer = timers.Find(t => t.Due <= clock.ElapsedMilliseconds);
                            timers.Remove(timer);
                        }
                    }
                    if (next == null && timer == null)
                    {
                        return count;
                    }
                    count++;
                    try
                    {
                        if (next != null)
                        {
                            next();
                        }
                        else if (timer.Callback())
                        {
                            timer.Due = clock.ElapsedMilliseconds + (long)timer.Interval.TotalMilliseconds;
                            lock (gate)
                            {
                                timers.Add(timer);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (UnhandledException == null)
                        {
                            throw;
                        }
                        UnhandledException(null, e);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Pumps the queue until the condition holds or the time is up; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = clock.ElapsedMilliseconds + timeoutMs;
            while (true)
            {
                RunPending();
                if (condition())
                {
                    return true;
                }
                var left = end - clock.ElapsedMilliseconds;
                if (left <= 0)
                {
                    return false;
                }
                posted.WaitOne((int)Math.Min(left, 10));
            }
        }

        /// <summary>Runs the function now as the main thread, so what it awaits comes back to the queue.</summary>
        public static T Invoke<T>(Func<T> function)
        {
            var previous = SynchronizationContext.Current;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                return function();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>Pumps the queue until the task ends and returns its result (TimeoutException if it does not end in time).</summary>
        public static T Wait<T>(Task<T> task, int timeoutMs = 10000)
        {
            Wait((Task)task, timeoutMs);
            return task.Result;
        }

        public static void Wait(Task task, int timeoutMs = 10000)
        {
            if (!RunUntil(() => task.IsCompleted, timeoutMs))
            {
                throw new TimeoutException("The main-thread task did not end in time.");
            }
            task.GetAwaiter().GetResult();
        }
    }
}
