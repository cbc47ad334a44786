using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// Converts between managed strings and the UTF-8 char* the native client takes and gives.
    /// </summary>
    public static class NativeStringHelper
    {
        /// <summary>
        /// Copies the string into a NUL-terminated UTF-8 buffer from AllocHGlobal; the caller frees
        /// it with Marshal.FreeHGlobal. Null gives a null pointer.
        /// </summary>
        public static IntPtr NativeUtf8FromString(string value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(value);
            IntPtr buffer = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            Marshal.WriteByte(buffer, bytes.Length, 0);
            return buffer;
        }

        /// <summary>
        /// Reads a NUL-terminated UTF-8 string; a null pointer gives null.
        /// </summary>
        public static string StringFromNativeUtf8(IntPtr nativeUtf8)
        {
            return nativeUtf8 == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(nativeUtf8);
        }
    }
}
