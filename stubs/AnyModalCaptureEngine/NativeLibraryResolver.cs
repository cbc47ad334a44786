// Stand-in for how the speech engine's native library AnyModalCaptureCLR is found: the tree's
// P/Invoke wrappers (Interop.AnyModalCaptureCLR) import it by that bare name, and the stand-in library
// libAnyModalCaptureCLR.so (stubs/AnyModalCaptureNative, built by its build.sh) lives outside the
// program's folder. This assembly's imports of that name are sent to it.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    internal static class NativeLibraryResolver
    {
        private const string FileName = "libAnyModalCaptureCLR.so";
        private static IntPtr _loaded;

        [ModuleInitializer]
        internal static void Register()
        {
            NativeLibrary.SetDllImportResolver(typeof(NativeLibraryResolver).Assembly, Resolve);
        }

        private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName != CLRPlugin.cResourceLocation)
            {
                return IntPtr.Zero;
            }
            if (_loaded == IntPtr.Zero)
            {
                string path = Find();
                if (path != null && NativeLibrary.TryLoad(path, out IntPtr handle))
                {
                    _loaded = handle;
                }
            }
            return _loaded;
        }

        /// <summary>
        /// The path named by ANY_MODAL_CAPTURE_CLR, next to this assembly, in the program's folder,
        /// then in stubs/AnyModalCaptureNative/bin of an enclosing folder. Null when none has it,
        /// so normal probing goes on.
        /// </summary>
        private static string Find()
        {
            string env = Environment.GetEnvironmentVariable("ANY_MODAL_CAPTURE_CLR");
            if (!string.IsNullOrEmpty(env) && File.Exists(env))
            {
                return env;
            }
            string here = Path.GetDirectoryName(typeof(NativeLibraryResolver).Assembly.Location);
            foreach (string dir in new[] { here, AppContext.BaseDirectory })
            {
                if (!string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, FileName)))
                {
                    return Path.Combine(dir, FileName);
                }
            }
            foreach (string start in new[] { here, AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var d = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string path = Path.Combine(d.FullName, "stubs", "AnyModalCaptureNative", "bin", FileName);
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return null;
        }
    }
}
