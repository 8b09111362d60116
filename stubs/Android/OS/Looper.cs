// Stand-in for Android.OS.Looper (Mono.Android): the phone's one UI thread, a message loop with its own
// SynchronizationContext. The device starts it; the platform stand-in posts to it; the device waits on it for idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        sealed class Message
        {
            public Action Action;
            public long Due;
            public bool Awaited;
        }

        readonly object gate = new object();
        readonly Queue<Message> queue = new Queue<Message>();
        readonly List<Message> delayed = new List<Message>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        bool quit;
        int running;
        int busy;
        int animating;
        int operations;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        }

        public static Looper MainLooper { get; private set; }

        public Thread Thread => thread;
        public bool IsCurrentThread => Thread.CurrentThread == thread;
        public SynchronizationContext SynchronizationContext { get; private set; }

        /// <summary>An exception escaped a message: on a phone the app dies here.</summary>
        public event Action<Exception> UncaughtException;

        /// <summary>
        /// Starts a new background thread named main as the UI thread and returns once it runs;
        /// Android's PrepareMainLooper prepares the calling thread and needs Loop called on it.
        /// </summary>
        public static Looper PrepareMainLooper()
        {
            var looper = new Looper();
            var started = new ManualResetEventSlim();
            looper.SynchronizationContext = new LooperSynchronizationContext(looper);
            MainLooper = looper;
            looper.Post(started.Set);
            looper.thread.Start();
            started.Wait();
            return looper;
        }

        /// <summary>
        /// Post and PostDelayed belong to Android's Handler, not Looper; here the looper queues
        /// messages itself, and delayed messages posted with awaited false do not keep IsIdle
        /// false.
        /// </summary>
        public void Post(Action action) => PostDelayed(action, 0, true);

        /// <summary>Runs action after delayMs; awaited says whether the device's idle wait should wait for it.</summary>
        public void PostDelayed(Action action, long delayMs, bool awaited = true)
        {
            lock (gate)
            {
                var msg = new Message { Action = action, Due = clock.ElapsedMilliseconds + Math.Max(0, delayMs), Awaited = awaited };
                if (delayMs <= 0)
                {
                    queue.Enqueue(msg);
                }
                else
                {
                    delayed.Add(msg);
                }
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs action on the UI thread and waits for it (TimeoutException if the thread stays blocked).</summary>
        public void Invoke(Action action, int timeoutMs = Timeout.Infinite)
        {
            var watch = Stopwatch.StartNew();
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                while (!done.Wait(100))
                {
                    if (!thread.IsAlive)
                    {
                        throw new InvalidOperationException("The UI thread has stopped.");
                    }
                    if (timeoutMs != Timeout.Infinite && watch.ElapsedMilliseconds > timeoutMs)
                    {
                        throw new TimeoutException("The UI thread is blocked.");
                    }
                }
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Something the UI is waiting for (an animation, a page load) begins or ends.</summary>
        public void AddBusy(int delta) => Interlocked.Add(ref busy, delta);

        public int BusyCount => Volatile.Read(ref busy);

        /// <summary>An animation ticker starts or stops.</summary>
        public void AddAnimating(int delta) => Interlocked.Add(ref animating, delta);

        public bool Animating => Volatile.Read(ref animating) > 0;

        /// <summary>Async void methods (event handlers) started on this thread and not finished yet.</summary>
        public int PendingOperations => Volatile.Read(ref operations);

        /// <summary>No message queued or running, and no awaited delayed message due within horizonMs.</summary>
        public bool IsIdle(long horizonMs)
        {
            lock (gate)
            {
                if (queue.Count > 0 || running > 0)
                {
                    return false;
                }
                long limit = clock.ElapsedMilliseconds + horizonMs;
                foreach (var m in delayed)
                {
                    if (m.Awaited && m.Due <= limit)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void Quit()
        {
            lock (gate)
            {
                quit = true;
                Monitor.PulseAll(gate);
            }
            if (!IsCurrentThread)
            {
                // Waits up to 5 seconds for the loop to stop; Android's Quit returns without
                // waiting.
                thread.Join(5000);
            }
            if (MainLooper == this)
            {
                MainLooper = null;
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            while (true)
            {
                Message next;
                lock (gate)
                {
                    while (true)
                    {
                        if (quit)
                        {
                            return;
                        }
                        long now = clock.ElapsedMilliseconds;
                        long wait = long.MaxValue;
                        for (int i = 0; i < delayed.Count; i++)
                        {
                            if (delayed[i].Due <= now)
                            {
                                queue.Enqueue(delayed[i]);
                                delayed.RemoveAt(i--);
                            }
                            else
                            {
                                wait = Math.Min(wait, delayed[i].Due - now);
                            }
                        }
                        if (queue.Count > 0)
                        {
                            next = queue.Dequeue();
                            running++;
                            break;
                        }
                        Monitor.Wait(gate, wait == long.MaxValue ? Timeout.Infinite : (int)Math.Min(wait, int.MaxValue));
                    }
                }
                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    var handler = UncaughtException;
                    if (handler == null)
                    {
                        throw;
                    }
                    handler(e);
                }
                finally
                {
                    lock (gate)
                    {
                        running--;
                    }
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => looper.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref looper.operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref looper.operations);
        }
    }
}
