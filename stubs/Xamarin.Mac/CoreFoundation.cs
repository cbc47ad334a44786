// Stand-in for Xamarin.Mac (macOS host): CoreFoundation (strings, run loops, mach ports, dispatch queues).
using System;
using System.Collections.Generic;
using System.Threading;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace CoreFoundation
{
    public class CFType
    {
        /// <summary>Two references are equal when they are the same object.</summary>
        public static bool Equal(IntPtr cf1, IntPtr cf2) => cf1 == cf2;
        public static nint GetTypeID(IntPtr typeRef) => 0;
    }

    public class CFString : INativeObject, IDisposable
    {
        readonly string value;
        public CFString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); Handle = HandleTable.NewHandle(new NSString(value)); }
        public IntPtr Handle { get; }
        public int Length => value.Length;
        public override string ToString() => value;
        public static implicit operator string(CFString s) => s?.value;
        public static implicit operator CFString(string s) => s == null ? null : new CFString(s);
        public static string FromHandle(IntPtr handle) => Runtime.GetNSObject(handle)?.ToString();
        public void Dispose() { }
    }

    public struct CFRange
    {
        public nint Location;
        public nint Length;
        public CFRange(nint location, nint length) { Location = location; Length = length; }
        public CFRange(int location, int length) { Location = location; Length = length; }
        public override string ToString() => $"CFRange [Location: {Location} Length: {Length}]";
    }

    public class CFRunLoopSource : INativeObject, IDisposable
    {
        public CFRunLoopSource(IntPtr handle) { Handle = handle; }
        internal CFRunLoopSource(CFMachPort port) { Handle = HandleTable.NewHandle(this); Port = port; }
        public IntPtr Handle { get; }
        internal CFMachPort Port { get; }
        public bool IsValid { get; private set; } = true;
        public void Invalidate() => IsValid = false;
        public void Dispose() { }
    }

    /// <summary>A mach port; here the port of an event tap, reached by the events posted with CGEvent.Post.</summary>
    public class CFMachPort : INativeObject, IDisposable
    {
        internal CFMachPort(CGEvent.CGEventTapCallback callback) { Handle = HandleTable.NewHandle(this); Callback = callback; }
        public IntPtr Handle { get; }
        internal CGEvent.CGEventTapCallback Callback { get; }
        internal bool Enabled { get; set; }
        internal CGEventMask Mask { get; set; }
        internal IntPtr UserInfo { get; set; }
        internal bool ListenOnly { get; set; }
        public bool IsValid { get; private set; } = true;
        public CFRunLoopSource CreateRunLoopSource() => new CFRunLoopSource(this);
        public void Invalidate() => IsValid = false;
        public void Dispose() { }
    }

    /// <summary>
    /// A run loop. The main one is the application's main loop. Another thread's Run waits until
    /// that loop is stopped or the application terminates (event taps get their events from
    /// CGEvent.Post on the posting thread).
    /// </summary>
    public class CFRunLoop : INativeObject
    {
        static readonly CFRunLoop main = new CFRunLoop();
        [ThreadStatic] static CFRunLoop current;
        readonly List<CFRunLoopSource> sources = new List<CFRunLoopSource>();
        readonly ManualResetEventSlim stopped = new ManualResetEventSlim(false);

        CFRunLoop() { Handle = HandleTable.NewHandle(this); }

        public IntPtr Handle { get; }
        public static CFRunLoop Main => main;
        public static CFRunLoop Current => MainLoop.OnMainThread ? main : (current ??= new CFRunLoop());
        public static readonly NSString ModeDefault = new NSString("kCFRunLoopDefaultMode");
        public static readonly NSString ModeCommon = new NSString("kCFRunLoopCommonModes");

        public void AddSource(CFRunLoopSource source, NSString mode) { lock (sources) sources.Add(source); }
        public void RemoveSource(CFRunLoopSource source, NSString mode) { lock (sources) sources.RemoveAll(s => s.Handle == source.Handle); }
        public bool ContainsSource(CFRunLoopSource source, NSString mode) { lock (sources) return sources.Exists(s => s.Handle == source.Handle); }

        public void Run()
        {
            if (this == main)
            {
                NSRunLoop.Main.Run();
                return;
            }
            stopped.Reset();
            // As on macOS, where the process ends with its main thread, a thread serving a run loop
            // does not keep the process alive.
            Thread.CurrentThread.IsBackground = true;
            WaitHandle.WaitAny(new[] { stopped.WaitHandle, MainLoop.TerminatedHandle });
        }

        public void Stop()
        {
            if (this == main) MainLoop.StopInnermost();
            else stopped.Set();
        }

        public void WakeUp() { }
    }

    public enum DispatchQueuePriority { High = 2, Default = 0, Low = -2, Background = -32768 }

    /// <summary>The main queue runs blocks on the main loop; other queues run them on the thread pool.</summary>
    public class DispatchQueue
    {
        static readonly DispatchQueue mainQueue = new DispatchQueue("com.apple.main-thread", true);
        readonly bool isMain;

        DispatchQueue(string label, bool isMain) { Label = label; this.isMain = isMain; }
        public DispatchQueue(string label) : this(label, false) { }

        public static DispatchQueue MainQueue => mainQueue;
        public static DispatchQueue DefaultGlobalQueue { get; } = new DispatchQueue("com.apple.root.default-qos");
        public static DispatchQueue GetGlobalQueue(DispatchQueuePriority priority) => DefaultGlobalQueue;
        public string Label { get; }

        public void DispatchAsync(Action action)
        {
            if (isMain) MainLoop.Post(action);
            else ThreadPool.QueueUserWorkItem(_ => action());
        }

        public void DispatchSync(Action action)
        {
            if (isMain) MainLoop.Invoke(action);
            else action();
        }

        public void DispatchAfter(TimeSpan delay, Action action)
        {
            if (isMain) NSTimer.CreateScheduledTimer(delay.TotalSeconds, t => action());
            else System.Threading.Tasks.Task.Delay(delay).ContinueWith(_ => action());
        }
    }
}
