// Stand-in for Xamarin.Mac (macOS host): ObjCRuntime (handles, selectors, library paths) and the
// resolver that sends the code's P/Invokes of macOS system libraries to the stand-in library.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation;

namespace ObjCRuntime
{
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }

    /// <summary>Paths of the macOS system libraries, as the code names them in DllImport.</summary>
    public static class Constants
    {
        public const string FoundationLibrary = "/System/Library/Frameworks/Foundation.framework/Foundation";
        public const string AppKitLibrary = "/System/Library/Frameworks/AppKit.framework/AppKit";
        public const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        public const string CoreGraphicsLibrary = "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics";
        public const string ApplicationServicesLibrary = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";
        public const string QuartzLibrary = "/System/Library/Frameworks/QuartzCore.framework/QuartzCore";
        public const string SecurityLibrary = "/System/Library/Frameworks/Security.framework/Security";
        public const string AVFoundationLibrary = "/System/Library/Frameworks/AVFoundation.framework/AVFoundation";
        public const string ObjectiveCLibrary = "/usr/lib/libobjc.dylib";
        public const string libSystemLibrary = "/usr/lib/libSystem.dylib";
    }

    public class Selector : INativeObject
    {
        public Selector(string name) { Name = name; Handle = HandleTable.NewHandle(this); }
        public string Name { get; }
        public IntPtr Handle { get; }
        public static Selector GetHandle(string name) => new Selector(name);
        public override string ToString() => Name;
        public static bool operator ==(Selector a, Selector b) => ReferenceEquals(a, b) || (a is not null && b is not null && a.Name == b.Name);
        public static bool operator !=(Selector a, Selector b) => !(a == b);
        public override bool Equals(object obj) => obj is Selector s && s.Name == Name;
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    }

    public static class Runtime
    {
        /// <summary>The object behind a handle: a managed object made here, or an object made by the system-library stand-in.</summary>
        public static NSObject GetNSObject(IntPtr handle) => HandleTable.Lookup(handle) as NSObject ?? NativeObjects.Read(handle);

        public static T GetNSObject<T>(IntPtr handle) where T : NSObject => GetNSObject(handle) as T;

        /// <summary>As above; owns says the caller's +1 reference passes to the object (the stand-in's native objects are not counted).</summary>
        public static T GetNSObject<T>(IntPtr handle, bool owns) where T : NSObject => GetNSObject<T>(handle);

        public static T GetINativeObject<T>(IntPtr handle, bool owns) where T : class, INativeObject => HandleTable.Lookup(handle) as T;
    }

    /// <summary>Handles of the objects made here. They are odd numbers, so they never equal a pointer of the native stand-in.</summary>
    internal static class HandleTable
    {
        static long next = 0x1000;
        static readonly ConcurrentDictionary<IntPtr, WeakReference<object>> table = new ConcurrentDictionary<IntPtr, WeakReference<object>>();

        /// <summary>
        /// The newest objects are also held strongly for a while, as macOS keeps an object alive
        /// while a system call it was handed to runs (a temporary CFString passed by handle).
        /// </summary>
        static readonly object[] recent = new object[4096];

        public static IntPtr NewHandle(object owner)
        {
            var n = Interlocked.Increment(ref next);
            var h = new IntPtr((n << 1) | 1);
            table[h] = new WeakReference<object>(owner);
            recent[n % recent.Length] = owner;
            if ((n & 0x3FFF) == 0)
                foreach (var kv in table)
                    if (!kv.Value.TryGetTarget(out _)) table.TryRemove(kv.Key, out _);
            return h;
        }

        public static object Lookup(IntPtr handle)
        {
            if (handle != IntPtr.Zero && table.TryGetValue(handle, out var w) && w.TryGetTarget(out var o))
                return o;
            return null;
        }
    }

    /// <summary>Reads the arrays, strings and numbers that the system-library stand-in hands out.</summary>
    internal static class NativeObjects
    {
        const int KindArray = 1, KindString = 2, KindNumber = 3;

        [DllImport(Constants.CoreFoundationLibrary, EntryPoint = "MacStandIn_Describe")]
        static extern int Describe(IntPtr obj, out int kind, out long count, out IntPtr data);

        public static NSObject Read(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            try
            {
                if (Describe(handle, out var kind, out var count, out var data) == 0)
                    return null;
                switch (kind)
                {
                    case KindArray:
                        var items = new NSObject[count];
                        for (int i = 0; i < count; i++)
                            items[i] = Read(Marshal.ReadIntPtr(data, i * IntPtr.Size));
                        return NSArray.FromNSObjects(items);
                    case KindString:
                        return new NSString(Marshal.PtrToStringUTF8(data) ?? string.Empty);
                    case KindNumber:
                        return NSNumber.FromInt64(count);
                }
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
            return null;
        }
    }

    /// <summary>
    /// Sends DllImports of macOS system libraries (framework paths and libSystem) to the stand-in
    /// library libMacSystemLibraries.so; every other library name is left to normal probing.
    /// </summary>
    internal static class SystemLibraryResolver
    {
        const string FileName = "libMacSystemLibraries.so";
        static IntPtr loaded;

        [ModuleInitializer]
        internal static void Register()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => Hook(e.LoadedAssembly);
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                Hook(a);
            // A fallback for assemblies that hold a resolver of their own: asked only when normal probing failed.
            System.Runtime.Loader.AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) => Resolve(name, assembly, null);
        }

        /// <summary>Only this assembly and the assemblies built against it, so others keep their own resolvers.</summary>
        static void Hook(Assembly assembly)
        {
            if (assembly.IsDynamic)
                return;
            var mine = typeof(SystemLibraryResolver).Assembly;
            if (assembly != mine && !Array.Exists(assembly.GetReferencedAssemblies(), n => n.Name == mine.GetName().Name))
                return;
            try
            {
                NativeLibrary.SetDllImportResolver(assembly, Resolve);
            }
            catch (InvalidOperationException) { } // the assembly has its own resolver already
            catch (ArgumentException) { }
        }

        public static bool IsSystemLibrary(string name) =>
            name != null && (name.Contains(".framework/", StringComparison.OrdinalIgnoreCase) || name.Contains("/usr/lib/libSystem", StringComparison.Ordinal));

        static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (!IsSystemLibrary(libraryName))
                return IntPtr.Zero;
            if (loaded != IntPtr.Zero)
                return loaded;
            var path = Find();
            if (path != null && NativeLibrary.TryLoad(path, out var handle))
            {
                if (NativeLibrary.TryGetExport(handle, "MacStandIn_SetHandleReader", out var setReader))
                    unsafe { ((delegate* unmanaged[Cdecl]<IntPtr, void>)setReader)((IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int, int>)&ReadHandle); }
                AppKit.SelfAccessibility.Register(handle);
                loaded = handle;
            }
            return loaded;
        }

        /// <summary>
        /// Called by the stand-in library for a handle made here (a string or number passed to a
        /// system call): writes its UTF-8 text with a closing zero into buf when it fits and returns
        /// its length; -1 when the handle is no string or number.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        static int ReadHandle(IntPtr handle, IntPtr buf, int buflen)
        {
            var o = HandleTable.Lookup(handle);
            string text = o is NSString || o is NSNumber ? o.ToString() : null;
            if (text == null)
                return -1;
            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            if (bytes.Length < buflen)
            {
                Marshal.Copy(bytes, 0, buf, bytes.Length);
                Marshal.WriteByte(buf, bytes.Length, 0);
            }
            return bytes.Length;
        }

        /// <summary>Next to this assembly, in the program's folder, then in stubs/MacSystemLibraries/bin of an enclosing folder.</summary>
        static string Find()
        {
            var env = Environment.GetEnvironmentVariable("MAC_SYSTEM_LIBRARIES");
            if (!string.IsNullOrEmpty(env) && File.Exists(env))
                return env;
            var here = Path.GetDirectoryName(typeof(SystemLibraryResolver).Assembly.Location);
            foreach (var dir in new[] { here, AppContext.BaseDirectory })
            {
                if (string.IsNullOrEmpty(dir)) continue;
                var p = Path.Combine(dir, FileName);
                if (File.Exists(p)) return p;
            }
            foreach (var start in new[] { here, AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var d = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    foreach (var rel in new[] { "stubs/MacSystemLibraries/bin", "stubs/MacSystemLibraries", "MacSystemLibraries/bin" })
                    {
                        var p = Path.Combine(d.FullName, rel, FileName);
                        if (File.Exists(p)) return p;
                    }
                }
            }
            return null;
        }
    }
}
