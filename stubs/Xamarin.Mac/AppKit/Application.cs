// Stand-in for Xamarin.Mac (macOS host): the application (its main loop, windows, modal loops,
// termination), its delegate, events and monitors, running applications and the workspace.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public interface INSApplicationDelegate { }

    public class NSApplicationDelegate : NSObject, INSApplicationDelegate
    {
        public NSApplicationDelegate() { }
        public NSApplicationDelegate(IntPtr handle) : base(handle) { }
        protected NSApplicationDelegate(NSObjectFlag t) : base(t) { }

        public virtual void WillFinishLaunching(NSNotification notification) { }
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
        public virtual NSMenu ApplicationDockMenu(NSApplication sender) => null;
        public virtual void DidBecomeActive(NSNotification notification) { }
        public virtual void DidResignActive(NSNotification notification) { }
        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
    }

    /// <summary>
    /// The application. Main calls the delegate's DidFinishLaunching and then runs the main loop,
    /// which runs InvokeOnMainThread/BeginInvokeOnMainThread work, DispatchQueue.MainQueue blocks and
    /// NSTimers until Terminate.
    /// </summary>
    public class NSApplication : NSResponder
    {
        static readonly NSApplication shared = new NSApplication();
        readonly List<NSWindow> windows = new List<NSWindow>();
        readonly Stack<(NSWindow Window, nint Code)> modal = new Stack<(NSWindow, nint)>();
        NSWindow keyWindow, mainWindow;
        NSEvent currentEvent;
        bool terminating;

        NSApplication() { }

        public static NSApplication SharedApplication => shared;
        public static bool CheckForIllegalCrossThreadCalls { get; set; }

        /// <summary>Prepares the application on the calling thread, which becomes the main thread.</summary>
        public static void Init() => MainLoop.Adopt();

        /// <summary>
        /// Launches the delegate and runs the main loop, which the main thread's SynchronizationContext
        /// posts to, until Terminate; then returns. With no menu to choose Quit from on this host,
        /// Ctrl-C in the terminal quits the same way (Terminate).
        /// </summary>
        public static void Main(string[] args)
        {
            MainLoop.Adopt();
            System.Threading.SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; MainLoop.Post(() => shared.Terminate(shared)); };
            MainLoop.Post(shared.FinishLaunching);
            MainLoop.Run(DateTime.MaxValue);
        }

        void FinishLaunching()
        {
            var n = new NSNotification("NSApplicationDidFinishLaunchingNotification", this, null);
            (Delegate as NSApplicationDelegate)?.WillFinishLaunching(new NSNotification("NSApplicationWillFinishLaunchingNotification", this, null));
            (Delegate as NSApplicationDelegate)?.DidFinishLaunching(n);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
        }

        public INSApplicationDelegate Delegate { get; set; }
        public NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSApplicationDelegate; }
        public NSAppearance Appearance { get; set; }
        public NSAppearance EffectiveAppearance => Appearance ?? NSAppearance.CurrentAppearance;
        public NSApplicationActivationPolicy ActivationPolicy() => Policy;
        public bool SetActivationPolicy(NSApplicationActivationPolicy policy) { Policy = policy; return true; }
        internal NSApplicationActivationPolicy Policy { get; private set; } = NSApplicationActivationPolicy.Regular;
        public NSMenu MainMenu { get; set; }
        public NSImage ApplicationIconImage { get; set; }
        public bool Active { get; private set; } = true;
        public bool IsRunning => MainLoop.IsRunning;

        public NSWindow[] Windows { get { lock (windows) return windows.ToArray(); } }
        public NSWindow KeyWindow => keyWindow;
        public NSWindow MainWindow => mainWindow;
        public NSWindow ModalWindow => modal.Count > 0 ? modal.Peek().Window : null;
        public NSWindow WindowWithWindowNumber(nint windowNum) => Windows.FirstOrDefault(w => w.WindowNumber == windowNum);

        /// <summary>The event being delivered; outside of delivery a plain event with no modifier keys.</summary>
        public NSEvent CurrentEvent => currentEvent ?? NSEvent.None;

        internal void WindowOrderedIn(NSWindow w)
        {
            lock (windows) if (!windows.Contains(w)) windows.Add(w);
        }

        internal void WindowOrderedOut(NSWindow w)
        {
            if (keyWindow == w) SetKeyWindow(null);
            if (mainWindow == w) SetMainWindow(null);
        }

        internal void WindowClosed(NSWindow w)
        {
            WindowOrderedOut(w);
            lock (windows) windows.Remove(w);
            if (!terminating && !Windows.Any(x => x.IsVisible) && Delegate is NSApplicationDelegate d && d.ApplicationShouldTerminateAfterLastWindowClosed(this))
                MainLoop.Post(() => Terminate(this));
        }

        internal void SetKeyWindow(NSWindow w)
        {
            if (keyWindow == w) return;
            var old = keyWindow;
            keyWindow = w;
            if (old != null) { old.ResignKeyWindow(); old.RaiseKey(false); }
            if (w != null) { w.BecomeKeyWindow(); w.RaiseKey(true); }
        }

        internal void SetMainWindow(NSWindow w)
        {
            if (mainWindow == w) return;
            var old = mainWindow;
            mainWindow = w;
            if (old != null) { old.ResignMainWindow(); old.RaiseMain(false); }
            if (w != null) { w.BecomeMainWindow(); w.RaiseMain(true); }
        }

        public void ActivateIgnoringOtherApps(bool flag)
        {
            Active = true;
            NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
        }
        public void Activate() => ActivateIgnoringOtherApps(true);
        public void Deactivate() => Active = false;
        public void Hide(NSObject sender) { foreach (var w in Windows) w.OrderOut(sender); }
        /// <summary>
        /// Does nothing in this stub, so windows that Hide ordered out stay out; AppKit's Unhide
        /// shows the application's hidden windows again.
        /// </summary>
        public void Unhide(NSObject sender) { }
        /// <summary>
        /// An empty body here; AppKit brings all of the application's windows to the front.
        /// </summary>
        public void ArrangeInFront(NSObject sender) { }
        public nint RequestUserAttention(NSRequestUserAttentionType requestType) => 0;
        /// <summary>
        /// Shows nothing in this stub; AppKit opens the standard About panel.
        /// </summary>
        public void OrderFrontStandardAboutPanel(NSObject sender) { }

        /// <summary>Runs a nested main loop for the window until StopModal (or AbortModal, or Terminate); returns the stop code.</summary>
        public nint RunModalForWindow(NSWindow theWindow)
        {
            modal.Push((theWindow, (nint)(long)NSModalResponse.Stop));
            theWindow?.MakeKeyAndOrderFront(this);
            MainLoop.Run(DateTime.MaxValue);
            return modal.Count > 0 ? modal.Pop().Code : (nint)(long)NSModalResponse.Abort;
        }

        public void StopModal() => StopModalWithCode((nint)(long)NSModalResponse.Stop);
        public void StopModalWithCode(nint returnCode)
        {
            if (modal.Count == 0) return;
            var top = modal.Pop();
            modal.Push((top.Window, returnCode));
            MainLoop.StopInnermost();
        }
        public void AbortModal() => StopModalWithCode((nint)(long)NSModalResponse.Abort);

        /// <summary>Ends the application: the delegate's WillTerminate runs and the main loop ends, so Main returns.</summary>
        public void Terminate(NSObject sender)
        {
            if (terminating) return;
            if (Delegate is NSApplicationDelegate d && d.ApplicationShouldTerminate(this) == NSApplicationTerminateReply.Cancel) return;
            terminating = true;
            var n = new NSNotification("NSApplicationWillTerminateNotification", this, null);
            (Delegate as NSApplicationDelegate)?.WillTerminate(n);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
            MainLoop.Terminate();
        }

        public void Stop(NSObject sender) => MainLoop.StopInnermost();

        /// <summary>Delivers an event: local monitors first (a monitor may swallow it), then its window.</summary>
        public void SendEvent(NSEvent theEvent)
        {
            var e = NSEvent.RunLocalMonitors(theEvent);
            if (e == null) return;
            var previous = currentEvent;
            currentEvent = e;
            try { (e.Window ?? keyWindow)?.SendEvent(e); }
            finally { currentEvent = previous; }
        }

        /// <summary>
        /// atStart is ignored here; AppKit puts the event at the front of the queue when it is
        /// true.
        /// </summary>
        public void PostEvent(NSEvent theEvent, bool atStart) => MainLoop.Post(() => SendEvent(theEvent));
    }

    public enum NSRequestUserAttentionType : ulong { CriticalRequest = 0, InformationalRequest = 10 }

    public delegate NSEvent LocalEventHandler(NSEvent theEvent);
    public delegate void GlobalEventHandler(NSEvent theEvent);

    /// <summary>An input event. Events come only from code (the factories below); none come from a device here.</summary>
    public class NSEvent : NSObject
    {
        sealed class Monitor : NSObject
        {
            public NSEventMask Mask;
            public LocalEventHandler Local;
            public GlobalEventHandler Global;
        }

        static readonly List<Monitor> monitors = new List<Monitor>();
        internal static readonly NSEvent None = new NSEvent { Type = (NSEventType)15 };

        public NSEventType Type { get; private set; }
        public NSEventModifierMask ModifierFlags { get; private set; }
        public CGPoint LocationInWindow { get; private set; }
        public NSWindow Window { get; private set; }
        public nint WindowNumber => Window?.WindowNumber ?? 0;
        public double Timestamp { get; private set; }
        public ushort KeyCode { get; private set; }
        public string Characters { get; private set; } = "";
        public string CharactersIgnoringModifiers { get; private set; } = "";
        public bool IsARepeat { get; private set; }
        public nint ClickCount { get; private set; }
        public nfloat DeltaX { get; private set; }
        public nfloat DeltaY { get; private set; }
        public nfloat DeltaZ { get; private set; }
        /// <summary>
        /// Always equal to DeltaX here; in AppKit the scrolling deltas can differ from DeltaX on
        /// devices with precise scrolling.
        /// </summary>
        public nfloat ScrollingDeltaX => DeltaX;
        public nfloat ScrollingDeltaY => DeltaY;
        public nint ButtonNumber { get; private set; }
        public float Pressure { get; private set; }
        public nint EventNumber { get; private set; }
        public NSTrackingArea TrackingArea { get; private set; }

        /// <summary>Where the mouse is, in screen coordinates (set by the mouse events made here).</summary>
        public static CGPoint CurrentMouseLocation { get; private set; } = new CGPoint(720, 450);
        public static NSEventModifierMask CurrentModifierFlags { get; private set; }
        /// <summary>
        /// These three are fixed values in this stub; AppKit takes them from the user's settings.
        /// </summary>
        public static double DoubleClickInterval => 0.5;
        public static double KeyRepeatDelay => 0.5;
        public static double KeyRepeatInterval => 0.083;

        static double Now => Environment.TickCount64 / 1000.0;

        public static NSEvent KeyEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum,
            NSGraphicsContext context, string keys, string ukeys, bool isARepeat, ushort code)
        {
            CurrentModifierFlags = flags;
            return new NSEvent
            {
                Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time > 0 ? time : Now,
                Window = NSApplication.SharedApplication.WindowWithWindowNumber(wNum), Characters = keys ?? "",
                CharactersIgnoringModifiers = ukeys ?? keys ?? "", IsARepeat = isARepeat, KeyCode = code,
            };
        }

        public static NSEvent MouseEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum,
            NSGraphicsContext context, nint eNum, nint cCount, float pressure)
        {
            var window = NSApplication.SharedApplication.WindowWithWindowNumber(wNum);
            CurrentModifierFlags = flags;
            CurrentMouseLocation = window != null ? window.ConvertPointToScreen(location) : location;
            return new NSEvent
            {
                Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time > 0 ? time : Now,
                Window = window, EventNumber = eNum, ClickCount = cCount, Pressure = pressure,
            };
        }

        public static NSEvent EnterExitEvent(NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum,
            NSGraphicsContext context, nint eNum, nint tNum, IntPtr data)
            => new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, Window = NSApplication.SharedApplication.WindowWithWindowNumber(wNum), EventNumber = eNum };

        /// <summary>Calls the handler for every event of the mask that this application delivers (SendEvent); returns the monitor.</summary>
        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, LocalEventHandler handler)
        {
            var m = new Monitor { Mask = mask, Local = handler };
            lock (monitors) monitors.Add(m);
            return m;
        }

        /// <summary>Events of other applications: none arrive here.</summary>
        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, GlobalEventHandler handler)
        {
            var m = new Monitor { Mask = mask, Global = handler };
            lock (monitors) monitors.Add(m);
            return m;
        }

        public static void RemoveMonitor(NSObject eventMonitor)
        {
            lock (monitors) monitors.Remove(eventMonitor as Monitor);
        }

        internal static NSEvent RunLocalMonitors(NSEvent e)
        {
            Monitor[] current;
            lock (monitors) current = monitors.Where(m => m.Local != null).ToArray();
            var bit = (int)e.Type < 64 ? (NSEventMask)(1UL << (int)e.Type) : 0;
            foreach (var m in current)
            {
                if ((m.Mask & bit) == 0) continue;
                e = m.Local(e);
                if (e == null) return null;
            }
            return e;
        }
    }

    public class NSWorkspaceApplicationEventArgs : EventArgs
    {
        public NSWorkspaceApplicationEventArgs(NSNotification notification) { Notification = notification; }
        public NSNotification Notification { get; }
        public NSRunningApplication Application => Notification.UserInfo?["NSWorkspaceApplicationKey"] as NSRunningApplication;
    }

    /// <summary>
    /// The running applications: this process, and the other applications of the system-library
    /// stand-in as they come to the front (Accessibility.cs).
    /// </summary>
    public class NSRunningApplication : NSObject
    {
        static readonly NSRunningApplication current = new NSRunningApplication();
        static readonly Dictionary<int, NSRunningApplication> others = new Dictionary<int, NSRunningApplication>();
        readonly int pid = Environment.ProcessId;
        readonly string name;

        NSRunningApplication() { }

        internal static NSRunningApplication ForProcess(int pid, string name)
        {
            lock (others)
            {
                if (!others.TryGetValue(pid, out var app) || app.name != name)
                    others[pid] = app = new NSRunningApplication(pid, name);
                return app;
            }
        }

        NSRunningApplication(int pid, string name) { this.pid = pid; this.name = name; }

        bool IsCurrent => this == current;

        public static NSRunningApplication CurrentApplication => current;
        public int ProcessIdentifier => pid;
        public string BundleIdentifier => IsCurrent ? NSBundle.MainBundle.BundleIdentifier : null;
        public string LocalizedName => IsCurrent ? NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName")?.ToString() : name;
        public NSUrl BundleUrl => NSBundle.MainBundle.BundleUrl;
        public NSUrl ExecutableUrl => NSUrl.FromFilename(Environment.ProcessPath ?? "");
        public NSApplicationActivationPolicy ActivationPolicy => NSApplication.SharedApplication.Policy;
        public bool Active => NSApplication.SharedApplication.Active;
        public bool Hidden => false;
        public bool Terminated { get; private set; }
        public bool FinishedLaunching => true;
        public NSImage Icon => null;
        public NSDate LaunchDate { get; } = NSDate.Now;

        /// <summary>
        /// Only this process is found here; AppKit returns the running application for any live
        /// process identifier.
        /// </summary>
        public static NSRunningApplication GetRunningApplication(int pid) => pid == Environment.ProcessId ? current : null;
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier) =>
            bundleIdentifier == current.BundleIdentifier ? new[] { current } : new NSRunningApplication[0];

        [System.Runtime.InteropServices.DllImport(ObjCRuntime.Constants.ApplicationServicesLibrary)]
        static extern IntPtr AXUIElementCreateApplication(int pid);
        [System.Runtime.InteropServices.DllImport(ObjCRuntime.Constants.ApplicationServicesLibrary)]
        static extern int AXUIElementSetAttributeValue(IntPtr element, IntPtr attribute, IntPtr value);

        /// <summary>
        /// Activating this application makes it frontmost and posts the workspace's did-activate
        /// notification; another application is brought to the front through the system-library
        /// stand-in, which then tells this one.
        /// </summary>
        public bool Activate(NSApplicationActivationOptions options)
        {
            if (!IsCurrent)
            {
                using var frontmost = new NSString("AXFrontmost");
                return AXUIElementSetAttributeValue(AXUIElementCreateApplication(pid), frontmost.Handle, (IntPtr)1) == 0;
            }
            PostActivated();
            return true;
        }

        internal void PostActivated()
        {
            var info = new NSMutableDictionary();
            info["NSWorkspaceApplicationKey"] = this;
            NSWorkspace.SharedWorkspace.NotificationCenter.PostNotificationName(NSWorkspace.DidActivateApplicationNotification, NSWorkspace.SharedWorkspace, info);
        }

        /// <summary>Terminating this application ends it as NSApplication.Terminate does.</summary>
        public bool Terminate()
        {
            Terminated = true;
            if (MainLoop.IsRunning) MainLoop.Post(() => NSApplication.SharedApplication.Terminate(this));
            else NSApplication.SharedApplication.Terminate(this);
            return true;
        }
        /// <summary>
        /// This goes through NSApplication.Terminate here, so the delegate can still cancel it;
        /// AppKit's ForceTerminate ends the application without asking.
        /// </summary>
        public bool ForceTerminate() => Terminate();
        /// <summary>
        /// Hides nothing in this stub, and Hidden stays false; AppKit hides the application.
        /// </summary>
        public bool Hide() => true;
        public bool Unhide() => true;
    }

    /// <summary>The workspace: this application is the only running (and frontmost) one. URLs are recorded, not opened.</summary>
    public class NSWorkspace : NSObject
    {
        static readonly NSWorkspace shared = new NSWorkspace();
        readonly List<string> opened = new List<string>();

        public static readonly NSString DidActivateApplicationNotification = new NSString("NSWorkspaceDidActivateApplicationNotification");
        public static readonly NSString DidDeactivateApplicationNotification = new NSString("NSWorkspaceDidDeactivateApplicationNotification");
        public static readonly NSString DidLaunchApplicationNotification = new NSString("NSWorkspaceDidLaunchApplicationNotification");
        public static readonly NSString DidTerminateApplicationNotification = new NSString("NSWorkspaceDidTerminateApplicationNotification");

        public static NSWorkspace SharedWorkspace => shared;
        public NSNotificationCenter NotificationCenter => NSNotificationCenter.DefaultCenter;
        public NSRunningApplication[] RunningApplications => new[] { NSRunningApplication.CurrentApplication };
        public NSRunningApplication FrontmostApplication => NSRunningApplication.CurrentApplication;
        public NSRunningApplication MenuBarOwningApplication => NSRunningApplication.CurrentApplication;
        public string[] OpenedUrls { get { lock (opened) return opened.ToArray(); } }

        public bool OpenUrl(NSUrl url)
        {
            lock (opened) opened.Add(url?.AbsoluteString);
            return url != null;
        }
        public bool OpenFile(string fullPath) => OpenUrl(NSUrl.FromFilename(fullPath));

        public static class Notifications
        {
            static NSObject Observe(NSString name, EventHandler<NSWorkspaceApplicationEventArgs> handler) =>
                NSNotificationCenter.DefaultCenter.AddObserver(name, n => handler(null, new NSWorkspaceApplicationEventArgs(n)), shared);

            public static NSObject ObserveDidActivateApplication(EventHandler<NSWorkspaceApplicationEventArgs> handler) => Observe(DidActivateApplicationNotification, handler);
            public static NSObject ObserveDidDeactivateApplication(EventHandler<NSWorkspaceApplicationEventArgs> handler) => Observe(DidDeactivateApplicationNotification, handler);
            public static NSObject ObserveDidLaunchApplication(EventHandler<NSWorkspaceApplicationEventArgs> handler) => Observe(DidLaunchApplicationNotification, handler);
            public static NSObject ObserveDidTerminateApplication(EventHandler<NSWorkspaceApplicationEventArgs> handler) => Observe(DidTerminateApplicationNotification, handler);
        }
    }
}
