// Stands in for the phone's main (UI) thread and its message loop (Android Looper): one main thread with its own
// SynchronizationContext; Device.BeginInvokeOnMainThread, Device.StartTimer and MainThread.BeginInvokeOnMainThread post here.
// Settle() runs the queued work and due timers until the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Internals
{
    public static class MainLoop
    {
        // Idle: nothing queued, no HTTP request in flight and nothing run for QuietMs; while an async void method
        // started on the main thread is still running (awaiting), wait for it up to LongQuietMs of quiet, and no longer than
        // AsyncLimitMs in all, or EarlierAsyncLimitMs for one started before the command being settled (each Settle ends by
        // giving the main thread a fresh context, which counts the next command's own): a loop such as
        // `while (open) await Task.Delay(1000)` is never quiet, and a person sees what it shows for a few seconds only.
        const int QuietMs = 80;
        const int LongQuietMs = 2500;
        const int AsyncLimitMs = 5000;
        const int EarlierAsyncLimitMs = 3000;
        const int LimitMs = 15000;

        class Timer
        {
            public long Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Thread mainThread;
        static long lastActivity;
        static int httpInFlight;
        static int asyncOps;
        static bool watching;
        // Init starts a new generation: work posted through an older generation's context (an app started before, whose
        // process would be gone on a phone) is dropped.
        static int generation;

        /// <summary>Called with an exception thrown by work run on the main thread (the text phone prints it).</summary>
        internal static Action<Exception> Error;

        /// <summary>True while the app waits for a person (an open dialog): Settle then stops waiting for async methods.</summary>
        internal static Func<bool> WaitingForPerson;

        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        public static void Init()
        {
            lock (gate)
            {
                mainThread = Thread.CurrentThread;
                generation++;
                queue.Clear();
                timers.Clear();
                asyncOps = 0;
                lastActivity = clock.ElapsedMilliseconds;
                if (!watching)
                {
                    watching = true;
                    DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
                }
            }
            SynchronizationContext.SetSynchronizationContext(new MainLoopContext());
        }

        public static void Post(Action a)
        {
            lock (gate)
            {
                queue.Enqueue(a);
                lastActivity = clock.ElapsedMilliseconds;
                Monitor.PulseAll(gate);
            }
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new Timer { Due = clock.ElapsedMilliseconds + (long)interval.TotalMilliseconds, Interval = interval, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        public static void Settle()
        {
            if (SynchronizationContext.Current is not MainLoopContext && IsMainThread)
            {
                SynchronizationContext.SetSynchronizationContext(new MainLoopContext());
            }
            var context = SynchronizationContext.Current as MainLoopContext;
            try
            {
                Drain(context);
            }
            finally
            {
                if (IsMainThread)
                {
                    SynchronizationContext.SetSynchronizationContext(new MainLoopContext());
                }
            }
        }

        static void Drain(MainLoopContext context)
        {
            long start;
            lock (gate)
            {
                start = lastActivity = clock.ElapsedMilliseconds;
            }
            while (true)
            {
                Action next = null;
                Timer due = null;
                lock (gate)
                {
                    long now = clock.ElapsedMilliseconds;
                    if (queue.Count > 0)
                    {
                        next = queue.Dequeue();
                    }
                    else
                    {
                        due = timers.Find(t => t.Due <= now);
                        if (due == null)
                        {
                            long quiet = now - lastActivity;
                            bool waiting = WaitingForPerson != null && WaitingForPerson();
                            int own = context == null ? 0 : context.Ops;
                            bool busy = (own > 0 && now - start < AsyncLimitMs) || (asyncOps > own && now - start < EarlierAsyncLimitMs);
                            bool idle = httpInFlight <= 0 && quiet >= QuietMs && (!busy || waiting || quiet >= LongQuietMs);
                            if (idle || now - start >= LimitMs)
                            {
                                return;
                            }
                            Monitor.Wait(gate, 10);
                            continue;
                        }
                        timers.Remove(due);
                    }
                }
                if (next != null)
                {
                    Run(next);
                    lock (gate)
                    {
                        lastActivity = clock.ElapsedMilliseconds;
                    }
                }
                else
                {
                    bool again = false;
                    Run(() => again = due.Callback());
                    if (again)
                    {
                        lock (gate)
                        {
                            due.Due = clock.ElapsedMilliseconds + (long)due.Interval.TotalMilliseconds;
                            timers.Add(due);
                        }
                    }
                }
            }
        }

        static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                if (Error != null)
                {
                    Error(e);
                }
                else
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        static void Http(int delta)
        {
            lock (gate)
            {
                httpInFlight += delta;
                lastActivity = clock.ElapsedMilliseconds;
                Monitor.PulseAll(gate);
            }
        }

        class MainLoopContext : SynchronizationContext
        {
            readonly int made = generation;
            int ops;

            /// <summary>The async void methods started on this context and still running.</summary>
            public int Ops => Volatile.Read(ref ops);

            bool OfCurrentGeneration => made == generation;

            public override void Post(SendOrPostCallback d, object state)
            {
                if (OfCurrentGeneration)
                {
                    MainLoop.Post(() => d(state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override void OperationStarted()
            {
                if (OfCurrentGeneration)
                {
                    Interlocked.Increment(ref ops);
                    Interlocked.Increment(ref asyncOps);
                }
            }

            public override void OperationCompleted()
            {
                if (OfCurrentGeneration)
                {
                    Interlocked.Decrement(ref ops);
                    Interlocked.Decrement(ref asyncOps);
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        // Counts the HTTP requests in flight through System.Net.Http's diagnostic events (one "Request" and one "Response" per send).
        class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
                }
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                {
                    Http(1);
                }
                else if (e.Key == "System.Net.Http.Response")
                {
                    Http(-1);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
