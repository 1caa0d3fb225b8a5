// Stand-in for System.Windows.Threading: the phone's one UI thread, as a queue of work and timers
// that the host runs in real time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<Timer> timers = new List<Timer>();
        private bool running;
        private bool stopped;
        internal int PendingOperations;

        /// <summary>The UI thread of the app the host runs.</summary>
        internal static Dispatcher Current;

        internal Thread Thread { get; private set; }

        /// <summary>The exception that ended the app, if one did.</summary>
        internal Exception Crash { get; private set; }

        internal bool Stopped { get { return stopped; } }

        internal class Timer
        {
            internal DateTime Due;
            internal TimeSpan Interval;
            internal bool Repeat;
            internal Action Tick;
        }

        public bool CheckAccess() { return Thread.CurrentThread == Thread; }

        /// <summary>
        /// Silverlight's BeginInvoke returns a DispatcherOperation and also takes a Delegate with
        /// arguments; this stub takes only an Action and returns nothing.
        /// </summary>
        public void BeginInvoke(Action a) { Post(a); }

        internal void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        internal Timer AddTimer(TimeSpan interval, Action tick, bool repeat)
        {
            var timer = new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Repeat = repeat, Tick = tick };
            lock (gate)
            {
                timers.Add(timer);
                Monitor.PulseAll(gate);
            }
            return timer;
        }

        internal void RemoveTimer(Timer timer)
        {
            lock (gate) timers.Remove(timer);
        }

        /// <summary>No work queued or running, no one-shot timer and no operation in flight.</summary>
        internal bool IsIdle
        {
            get
            {
                lock (gate)
                    return stopped || (!running && queue.Count == 0 && PendingOperations == 0 && !timers.Any(t => !t.Repeat));
            }
        }

        internal void Stop()
        {
            lock (gate)
            {
                stopped = true;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the UI thread on the calling thread until Stop or an unhandled exception.</summary>
        internal void Run()
        {
            Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    running = false;
                    while (next == null)
                    {
                        if (stopped) return;
                        if (queue.Count > 0)
                        {
                            next = queue.Dequeue();
                            break;
                        }
                        DateTime now = DateTime.UtcNow;
                        Timer timer = timers.OrderBy(t => t.Due).FirstOrDefault();
                        if (timer != null && timer.Due <= now)
                        {
                            if (timer.Repeat) timer.Due = now + timer.Interval;
                            else timers.Remove(timer);
                            next = timer.Tick;
                            break;
                        }
                        int wait = timer == null ? Timeout.Infinite : Math.Max(1, (int)Math.Ceiling((timer.Due - now).TotalMilliseconds));
                        Monitor.Wait(gate, wait);
                    }
                    running = true;
                }
                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                    bool handled = false;
                    try
                    {
                        handled = Application.Current != null && Application.Current.RaiseUnhandledException(ex);
                    }
                    catch
                    {
                    }
                    if (!handled)
                    {
                        Crash = ex;
                        HostLog.Write("app ended by an unhandled exception: " + ex);
                        Stop();
                    }
                }
            }
        }
    }

    internal class UiSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        internal UiSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

        public override void Post(SendOrPostCallback d, object state) { dispatcher.Post(() => d(state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (dispatcher.CheckAccess()) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                dispatcher.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override void OperationStarted() { Interlocked.Increment(ref dispatcher.PendingOperations); }

        public override void OperationCompleted() { Interlocked.Decrement(ref dispatcher.PendingOperations); }

        public override SynchronizationContext CreateCopy() { return this; }
    }

    public class DispatcherTimer
    {
        private Dispatcher.Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = Dispatcher.Current.AddTimer(Interval, () => { if (Tick != null) Tick(this, EventArgs.Empty); }, true);
        }

        public void Stop()
        {
            if (timer != null) Dispatcher.Current.RemoveTimer(timer);
            timer = null;
        }
    }
}
