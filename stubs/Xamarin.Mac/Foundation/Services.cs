// Stand-in for Xamarin.Mac (macOS host): Foundation services (process info, bundle, host, tasks
// and pipes, files, notifications, user defaults, user notifications).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Foundation
{
    [Flags]
    public enum NSActivityOptions : ulong
    {
        IdleDisplaySleepDisabled = 1UL << 40,
        IdleSystemSleepDisabled = 1UL << 20,
        SuddenTerminationDisabled = 1UL << 14,
        AutomaticTerminationDisabled = 1UL << 15,
        UserInitiated = 0x00FFFFFFUL | IdleSystemSleepDisabled,
        UserInitiatedAllowingIdleSystemSleep = UserInitiated & ~IdleSystemSleepDisabled,
        Background = 0x000000FFUL,
        LatencyCritical = 0xFF00000000UL,
    }

    public struct NSOperatingSystemVersion
    {
        public nint Major;
        public nint Minor;
        public nint PatchVersion;
        public NSOperatingSystemVersion(nint major, nint minor, nint patchVersion) { Major = major; Minor = minor; PatchVersion = patchVersion; }
        public override string ToString() => $"{Major}.{Minor}.{PatchVersion}";
    }

    /// <summary>This process and the machine it runs on.</summary>
    public class NSProcessInfo : NSObject
    {
        static readonly NSProcessInfo info = new NSProcessInfo();
        readonly List<NSObject> activities = new List<NSObject>();

        public static NSProcessInfo ProcessInfo => info;

        public int ProcessIdentifier => Environment.ProcessId;
        public string ProcessName => Process.GetCurrentProcess().ProcessName;
        public string HostName => Environment.MachineName;
        public nint ProcessorCount => Environment.ProcessorCount;
        public nint ActiveProcessorCount => Environment.ProcessorCount;
        public ulong PhysicalMemory => (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        public string[] Arguments => Environment.GetCommandLineArgs();
        public double SystemUptime => Environment.TickCount64 / 1000.0;
        public string OperatingSystemName => "NSMACHOperatingSystem";
        public string OperatingSystemVersionString => $"Version {OperatingSystemVersion.Major}.{OperatingSystemVersion.Minor}.{OperatingSystemVersion.PatchVersion}";

        /// <summary>The version of the macOS that the stand-in plays: 10.15.7.</summary>
        public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion(10, 15, 7);
        public bool IsOperatingSystemAtLeastVersion(NSOperatingSystemVersion v) =>
            OperatingSystemVersion.Major != v.Major ? OperatingSystemVersion.Major > v.Major :
            OperatingSystemVersion.Minor != v.Minor ? OperatingSystemVersion.Minor > v.Minor :
            OperatingSystemVersion.PatchVersion >= v.PatchVersion;

        /// <summary>
        /// The options are ignored and the token is only recorded, so unlike macOS nothing holds
        /// off system sleep or termination while the activity runs.
        /// </summary>
        public NSObject BeginActivity(NSActivityOptions options, string reason)
        {
            var token = new NSString(reason ?? "");
            lock (activities) activities.Add(token);
            return token;
        }

        public void EndActivity(NSObject activity)
        {
            lock (activities) activities.Remove(activity);
        }
    }

    /// <summary>The application bundle: the program's base directory.</summary>
    public class NSBundle : NSObject
    {
        static readonly NSBundle main = new NSBundle(AppContext.BaseDirectory);
        readonly NSMutableDictionary infoDictionary = new NSMutableDictionary();

        NSBundle(string path)
        {
            BundlePath = path.TrimEnd('/');
            var entry = Assembly.GetEntryAssembly();
            var name = entry?.GetName();
            var version = name?.Version ?? new Version(1, 0, 0, 0);
            var bundleName = name?.Name ?? "App";
            // The identifier is built from the entry assembly's name rather than read from an
            // Info.plist, as a macOS bundle's is.
            BundleIdentifier = "local.standin." + bundleName;
            infoDictionary["CFBundleIdentifier"] = new NSString(BundleIdentifier);
            infoDictionary["CFBundleName"] = new NSString(bundleName);
            infoDictionary["CFBundleExecutable"] = new NSString(bundleName);
            infoDictionary["CFBundleShortVersionString"] = new NSString($"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}");
            infoDictionary["CFBundleVersion"] = new NSString(version.ToString());
        }

        public static NSBundle MainBundle => main;

        public string BundleIdentifier { get; }
        public string BundlePath { get; }
        /// <summary>
        /// Resources are looked up in the base directory itself, unlike a macOS bundle, whose
        /// resource path is Contents/Resources inside it.
        /// </summary>
        public string ResourcePath => BundlePath;
        public string ExecutablePath => Environment.ProcessPath;
        public NSUrl BundleUrl => NSUrl.FromFilename(BundlePath);
        public NSDictionary InfoDictionary => infoDictionary;

        public NSObject ObjectForInfoDictionary(string key) => infoDictionary[key];

        public string PathForResource(string name, string ofType)
        {
            var file = string.IsNullOrEmpty(ofType) ? name : name + "." + ofType;
            var path = Path.Combine(ResourcePath, file);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// The table is ignored and no strings file is read: this always returns the value, or the
        /// key when the value is empty.
        /// </summary>
        public string LocalizedString(string key, string value, string table) => string.IsNullOrEmpty(value) ? key : value;
    }

    public class NSHost : NSObject
    {
        public static NSHost Current => new NSHost();
        public string Name => Environment.MachineName;
        public string LocalizedName => Environment.MachineName;
        public string[] Names => new[] { Environment.MachineName };
    }

    public class NSFileManager : NSObject
    {
        static readonly NSFileManager manager = new NSFileManager();
        public static NSFileManager DefaultManager => manager;
        public static string HomeDirectory => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        public static string TemporaryDirectory => Path.GetTempPath();
        public bool FileExists(string path) => File.Exists(path) || Directory.Exists(path);
        public string CurrentDirectory => Directory.GetCurrentDirectory();
    }

    public class NSFileHandle : NSObject
    {
        readonly Func<Stream> source;
        internal NSFileHandle(Func<Stream> source) { this.source = source; }

        /// <summary>Reads until the writer closes its end.</summary>
        public NSData ReadDataToEndOfFile()
        {
            var s = source();
            if (s == null) return new NSData();
            return NSData.FromStream(s);
        }
    }

    /// <summary>A pipe between a task's output and its reader.</summary>
    public class NSPipe : NSObject
    {
        internal Process Writer;
        readonly ManualResetEventSlim started = new ManualResetEventSlim(false);

        public NSPipe()
        {
            ReadHandle = new NSFileHandle(() =>
            {
                started.Wait();
                return Writer?.StandardOutput.BaseStream;
            });
        }

        internal void Attach(Process p) { Writer = p; started.Set(); }
        internal void Fail() => started.Set();

        public NSFileHandle ReadHandle { get; }
    }

    /// <summary>Runs another program (System.Diagnostics.Process).</summary>
    public class NSTask : NSObject
    {
        Process process;

        public string LaunchPath { get; set; }
        public string[] Arguments { get; set; }
        public string CurrentDirectoryPath { get; set; }
        public NSObject StandardOutput { get; set; }
        public NSObject StandardError { get; set; }
        public NSObject StandardInput { get; set; }
        public bool IsRunning => process != null && !process.HasExited;
        public int TerminationStatus => process != null && process.HasExited ? process.ExitCode : 0;
        public int ProcessIdentifier => process?.Id ?? 0;

        /// <summary>
        /// Only an NSPipe set as StandardOutput is redirected. StandardError and StandardInput are
        /// ignored here, whereas NSTask on macOS connects all three.
        /// </summary>
        public void Launch()
        {
            var psi = new ProcessStartInfo(LaunchPath) { UseShellExecute = false };
            foreach (var a in Arguments ?? new string[0]) psi.ArgumentList.Add(a);
            if (!string.IsNullOrEmpty(CurrentDirectoryPath)) psi.WorkingDirectory = CurrentDirectoryPath;
            var pipe = StandardOutput as NSPipe;
            psi.RedirectStandardOutput = pipe != null;
            try
            {
                process = Process.Start(psi);
                pipe?.Attach(process);
            }
            catch
            {
                pipe?.Fail();
                throw;
            }
        }

        public void WaitUntilExit() => process?.WaitForExit();
        public void Terminate() { try { process?.Kill(); } catch (InvalidOperationException) { } }
    }

    /// <summary>A posted notification: a name, the object that posted it and extra information.</summary>
    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj, NSDictionary userInfo) { Name = name; Object = obj; UserInfo = userInfo; }
        public static NSNotification FromName(string name, NSObject obj = null, NSDictionary userInfo = null) => new NSNotification(name, obj, userInfo);
        public string Name { get; }
        public NSObject Object { get; }
        public NSDictionary UserInfo { get; }
    }

    public class NSNotificationEventArgs : EventArgs
    {
        public NSNotificationEventArgs(NSNotification notification) { Notification = notification; }
        public NSNotification Notification { get; }
    }

    /// <summary>Delivers posted notifications to the observers of their name, on the posting thread.</summary>
    public class NSNotificationCenter : NSObject
    {
        static readonly NSNotificationCenter center = new NSNotificationCenter();

        sealed class Observer : NSObject
        {
            public string Name;
            public NSObject FromObject;
            public Action<NSNotification> Handler;
        }

        readonly List<Observer> observers = new List<Observer>();

        public static NSNotificationCenter DefaultCenter => center;

        public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject) => AddObserver((string)aName, notify, fromObject);
        public NSObject AddObserver(NSString aName, Action<NSNotification> notify) => AddObserver((string)aName, notify, null);

        internal NSObject AddObserver(string name, Action<NSNotification> notify, NSObject fromObject)
        {
            var o = new Observer { Name = name, FromObject = fromObject, Handler = notify };
            lock (observers) observers.Add(o);
            return o;
        }

        public void RemoveObserver(NSObject observer)
        {
            lock (observers) observers.Remove(observer as Observer);
        }

        public void RemoveObservers(IEnumerable<NSObject> list)
        {
            foreach (var o in list) RemoveObserver(o);
        }

        public void PostNotification(NSNotification notification)
        {
            Observer[] targets;
            lock (observers)
                targets = observers.Where(o => (o.Name == null || o.Name == notification.Name) &&
                                               (o.FromObject == null || ReferenceEquals(o.FromObject, notification.Object))).ToArray();
            foreach (var o in targets) o.Handler(notification);
        }

        public void PostNotificationName(string aName, NSObject anObject) => PostNotification(new NSNotification(aName, anObject, null));
        public void PostNotificationName(string aName, NSObject anObject, NSDictionary aUserInfo) => PostNotification(new NSNotification(aName, anObject, aUserInfo));
    }

    /// <summary>User settings, kept in memory for the life of the process.</summary>
    public class NSUserDefaults : NSObject
    {
        static readonly NSUserDefaults standard = new NSUserDefaults();
        readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();

        public static NSUserDefaults StandardUserDefaults => standard;

        public NSObject this[string key]
        {
            get { lock (values) return values.TryGetValue(key, out var v) ? v : null; }
            set { lock (values) { if (value == null) values.Remove(key); else values[key] = value; } }
        }

        public NSObject ObjectForKey(string key) => this[key];
        public void SetValueForKey(NSObject value, NSString key) => this[key] = value;
        public override NSObject ValueForKey(NSString key) => this[key];
        public string StringForKey(string key) => this[key]?.ToString();
        public bool BoolForKey(string key) => this[key] is NSNumber n && n.BoolValue;
        public nint IntForKey(string key) => this[key] is NSNumber n ? n.NIntValue : 0;
        public double DoubleForKey(string key) => this[key] is NSNumber n ? n.DoubleValue : 0;
        public void SetString(string value, string key) => this[key] = value == null ? null : new NSString(value);
        public void SetBool(bool value, string key) => this[key] = new NSNumber(value);
        public void SetInt(nint value, string key) => this[key] = new NSNumber(value);
        public void SetDouble(double value, string key) => this[key] = new NSNumber(value);
        public void RemoveObject(string key) => this[key] = null;
        public bool Synchronize() => true;
    }

    public class NSUserNotification : NSObject
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string InformativeText { get; set; }
        public string Identifier { get; set; }
        public bool HasActionButton { get; set; }
        public string ActionButtonTitle { get; set; }
        public NSDictionary UserInfo { get; set; }
        public NSDate DeliveryDate { get; set; }
        public bool Presented { get; internal set; }
    }

    public class NSUserNotificationCenterDelegate : NSObject
    {
        public NSUserNotificationCenterDelegate() { }
        protected NSUserNotificationCenterDelegate(NSObjectFlag t) : base(t) { }
        protected internal NSUserNotificationCenterDelegate(IntPtr handle) : base(handle) { }
        public virtual bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification) => false;
        public virtual void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification) { }
        public virtual void DidDeliverNotification(NSUserNotificationCenter center, NSUserNotification notification) { }
    }

    /// <summary>Keeps the delivered user notifications; nothing is shown.</summary>
    public class NSUserNotificationCenter : NSObject
    {
        static readonly NSUserNotificationCenter center = new NSUserNotificationCenter();
        readonly List<NSUserNotification> delivered = new List<NSUserNotification>();

        public static NSUserNotificationCenter DefaultUserNotificationCenter => center;
        public NSUserNotificationCenterDelegate Delegate { get; set; }
        public NSUserNotification[] DeliveredNotifications { get { lock (delivered) return delivered.ToArray(); } }

        public void DeliverNotification(NSUserNotification notification)
        {
            lock (delivered) delivered.Add(notification);
            notification.Presented = Delegate?.ShouldPresentNotification(this, notification) ?? false;
            Delegate?.DidDeliverNotification(this, notification);
        }

        public void RemoveDeliveredNotification(NSUserNotification notification)
        {
            lock (delivered) delivered.Remove(notification);
        }

        public void RemoveAllDeliveredNotifications()
        {
            lock (delivered) delivered.Clear();
        }
    }
}
