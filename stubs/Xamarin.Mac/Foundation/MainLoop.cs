// Stand-in for Xamarin.Mac (macOS host): the main-thread loop behind NSApplication.Main,
// NSRunLoop, InvokeOnMainThread/BeginInvokeOnMainThread, DispatchQueue.MainQueue and NSTimer.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Foundation
{
    /// <summary>
    /// One loop on one thread: it runs queued work and due timers, in order, until it is stopped.
    /// While no loop runs, InvokeOnMainThread runs inline and queued work waits for the loop.
    /// </summary>
    internal static class MainLoop
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<NSTimer> timers = new List<NSTimer>();
        static Thread loopThread;
        static int depth;
        static int stopDepth = int.MaxValue;
        static bool terminated;
        static readonly ManualResetEventSlim terminatedEvent = new ManualResetEventSlim(false);

        internal static Thread MainThread { get; private set; }

        /// <summary>Marks the calling thread as the main thread (NSApplication.Init).</summary>
        internal static void Adopt()
        {
            lock (gate)
                if (MainThread == null || loopThread == null)
                    MainThread = Thread.CurrentThread;
        }

        internal static bool IsRunning { get { lock (gate) return loopThread != null; } }
        internal static bool OnMainThread
        {
            get
            {
                lock (gate)
                {
                    if (loopThread != null) return Thread.CurrentThread == loopThread;
                    return MainThread == null || Thread.CurrentThread == MainThread;
                }
            }
        }

        internal static bool Terminated { get { lock (gate) return terminated; } }
        internal static WaitHandle TerminatedHandle => terminatedEvent.WaitHandle;

        public static void Post(Action action)
        {
            if (action == null) return;
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action on the loop thread and waits for it; inline on the loop thread or when no loop runs.</summary>
        public static void Invoke(Action action)
        {
            if (action == null) return;
            bool inline;
            lock (gate) inline = loopThread == null || Thread.CurrentThread == loopThread;
            if (inline)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim(false);
            Post(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
        }

        internal static void AddTimer(NSTimer timer)
        {
            lock (gate)
            {
                if (!timers.Contains(timer)) timers.Add(timer);
                Monitor.PulseAll(gate);
            }
        }

        internal static void RemoveTimer(NSTimer timer)
        {
            lock (gate) timers.Remove(timer);
        }

        /// <summary>
        /// Runs the loop on the calling thread until Stop (for this level), Terminate or the deadline.
        /// Levels nest (a modal loop inside the main loop).
        /// </summary>
        public static void Run(DateTime deadlineUtc)
        {
            int level;
            Thread outer;
            lock (gate)
            {
                if (loopThread != null && loopThread != Thread.CurrentThread)
                    throw new InvalidOperationException("The main loop already runs on another thread.");
                outer = loopThread;
                loopThread = Thread.CurrentThread;
                MainThread ??= loopThread;
                level = ++depth;
            }
            try
            {
                while (true)
                {
                    Action work = null;
                    NSTimer due = null;
                    lock (gate)
                    {
                        while (true)
                        {
                            if (terminated || stopDepth <= level || DateTime.UtcNow >= deadlineUtc)
                                return;
                            if (queue.Count > 0) { work = queue.Dequeue(); break; }
                            var now = DateTime.UtcNow;
                            var next = deadlineUtc;
                            foreach (var t in timers)
                            {
                                if (t.FireDateUtc <= now) { due = t; break; }
                                if (t.FireDateUtc < next) next = t.FireDateUtc;
                            }
                            if (due != null) break;
                            var wait = next - now;
                            Monitor.Wait(gate, wait > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : wait);
                        }
                    }
                    try
                    {
                        if (work != null) work();
                        else due.FireFromLoop();
                    }
                    catch (Exception e)
                    {
                        // Work on the main thread that throws is reported and the loop goes on.
                        Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
                    }
                }
            }
            finally
            {
                lock (gate)
                {
                    depth--;
                    if (stopDepth > depth) stopDepth = int.MaxValue;
                    loopThread = outer;
                }
            }
        }

        /// <summary>Ends the innermost running loop level.</summary>
        public static void StopInnermost()
        {
            lock (gate)
            {
                if (depth > 0) stopDepth = depth;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Ends every loop level for good (NSApplication.Terminate).</summary>
        public static void Terminate()
        {
            lock (gate)
            {
                terminated = true;
                Monitor.PulseAll(gate);
            }
            terminatedEvent.Set();
        }
    }

    /// <summary>The main thread's context (as AppKit's): Post queues the work on the main loop, Send runs it there and waits.</summary>
    internal sealed class MainLoopSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => MainLoop.Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    public enum NSRunLoopMode
    {
        Default,
        Common,
        ConnectionReply,
        ModalPanel,
        EventTracking,
    }

    public class NSRunLoop : NSObject
    {
        static readonly NSRunLoop main = new NSRunLoop();
        [ThreadStatic] static NSRunLoop current;

        public static NSRunLoop Main => main;
        public static NSRunLoop Current => MainLoop.OnMainThread ? main : (current ??= new NSRunLoop());

        public void AddTimer(NSTimer timer, NSRunLoopMode forMode) => timer.Schedule();
        public void AddTimer(NSTimer timer, NSString forMode) => timer.Schedule();

        /// <summary>Runs the main loop on the calling thread until the date (or until the application terminates).</summary>
        public void RunUntil(NSDate date)
        {
            if (this != main)
            {
                // Another thread's run loop has no sources here: it waits for the date or the end of the application.
                var wait = date.Utc - DateTime.UtcNow;
                if (wait > TimeSpan.FromDays(365)) wait = Timeout.InfiniteTimeSpan;
                else if (wait < TimeSpan.Zero) wait = TimeSpan.Zero;
                MainLoop.TerminatedHandle.WaitOne(wait);
                return;
            }
            MainLoop.Adopt();
            MainLoop.Run(date.Utc);
        }

        public bool RunUntil(NSRunLoopMode mode, NSDate date)
        {
            RunUntil(date);
            return true;
        }

        public void Run() => RunUntil(NSDate.DistantFuture);
        public void Stop() => MainLoop.StopInnermost();
    }

    /// <summary>A timer. It fires on the main loop once it is scheduled (CreateScheduledTimer, or NSRunLoop.AddTimer).</summary>
    public class NSTimer : NSObject
    {
        readonly Action<NSTimer> action;
        bool scheduled;

        public NSTimer(NSDate date, double seconds, Action<NSTimer> block, bool repeats)
        {
            TimeInterval = seconds;
            Repeats = repeats;
            action = block;
            FireDateUtc = date?.Utc ?? DateTime.UtcNow.AddSeconds(seconds);
            IsValid = true;
        }

        public double TimeInterval { get; }
        public bool Repeats { get; }
        public bool IsValid { get; private set; }
        internal DateTime FireDateUtc { get; private set; }
        public NSDate FireDate { get => (NSDate)FireDateUtc; set { FireDateUtc = value.Utc; MainLoop.AddTimer(this); } }

        public static NSTimer CreateTimer(double seconds, bool repeats, Action<NSTimer> block) =>
            new NSTimer(NSDate.FromTimeIntervalSinceNow(seconds), seconds, block, repeats);
        public static NSTimer CreateTimer(double seconds, Action<NSTimer> block) => CreateTimer(seconds, false, block);
        public static NSTimer CreateTimer(TimeSpan when, Action<NSTimer> block) => CreateTimer(when.TotalSeconds, false, block);
        public static NSTimer CreateRepeatingTimer(double seconds, Action<NSTimer> block) => CreateTimer(seconds, true, block);

        public static NSTimer CreateScheduledTimer(double seconds, bool repeats, Action<NSTimer> block)
        {
            var t = CreateTimer(seconds, repeats, block);
            t.Schedule();
            return t;
        }
        public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> block) => CreateScheduledTimer(seconds, false, block);
        public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> block) => CreateScheduledTimer(when.TotalSeconds, false, block);
        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> block) => CreateScheduledTimer(seconds, true, block);
        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action<NSTimer> block) => CreateScheduledTimer(when.TotalSeconds, true, block);

        internal void Schedule()
        {
            if (!IsValid || scheduled) return;
            scheduled = true;
            MainLoop.AddTimer(this);
        }

        public void Fire()
        {
            if (!IsValid) return;
            action?.Invoke(this);
            if (!Repeats) Invalidate();
        }

        internal void FireFromLoop()
        {
            if (Repeats)
                FireDateUtc = DateTime.UtcNow.AddSeconds(Math.Max(TimeInterval, 0.0001));
            else
                Invalidate();
            action?.Invoke(this);
        }

        public void Invalidate()
        {
            IsValid = false;
            MainLoop.RemoveTimer(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Invalidate();
            base.Dispose(disposing);
        }
    }

    public class NSThread : NSObject
    {
        static readonly NSThread main = new NSThread();
        [ThreadStatic] static NSThread current;

        public static NSThread MainThread => main;
        public static NSThread Current => MainLoop.OnMainThread ? main : (current ??= new NSThread());

        /// <summary>True on the thread that runs the main loop (or on any thread while no loop was ever started).</summary>
        public static bool IsMain => MainLoop.OnMainThread;
        public bool IsMainThread => this == main && MainLoop.OnMainThread;
        public static void SleepFor(double seconds) => Thread.Sleep(TimeSpan.FromSeconds(seconds));
    }
}
