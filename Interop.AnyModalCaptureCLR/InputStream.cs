using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// Byte stream over a native audio source.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class InputStream : RefObject, IInputStream
    {
        /// <summary>
        /// Imports bind to the library named by CLRPlugin.cResourceLocation and report failure
        /// through pEx.
        /// </summary>
        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IInputStream_Available(IntPtr self, ref IntPtr pEx);

        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        private static extern void IInputStream_Close(IntPtr self, ref IntPtr pEx);

        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IInputStream_IsActive(IntPtr self, ref IntPtr pEx);

        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        private static extern void IInputStream_Read(IntPtr self, int length, IntPtr pValueInfo, ref IntPtr pEx);

        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IInputStream_Skip(IntPtr self, int count, ref IntPtr pEx);

        public InputStream(IntPtr objP) : base(objP)
        {
        }

        ~InputStream()
        {
            Dispose(false);
        }

        public int available()
        {
            IntPtr pEx = IntPtr.Zero;
            int rv = IInputStream_Available(GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
            return rv;
        }

        public void close()
        {
            IntPtr pEx = IntPtr.Zero;
            IInputStream_Close(GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
        }

        public bool isActive()
        {
            IntPtr pEx = IntPtr.Zero;
            bool rv = IInputStream_IsActive(GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
            return rv;
        }

        /// <summary>
        /// Reads up to length bytes into buffer and returns how many were read.
        /// </summary>
        public int read(ref byte[] buffer, int length)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pvi = IntPtr.Zero;
            int count = 0;
            try
            {
                pvi = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));
                IInputStream_Read(GetObjectPtr(), length, pvi, ref pEx);
                // A throw here skips the struct read, and finally still frees pvi.
                AmccException.CheckAndThrow(pEx);
                OutgoingArrayStruct ovi = Marshal.PtrToStructure<OutgoingArrayStruct>(pvi);
                // count is capped by the buffer, not by ovi.size alone. With 512 bytes returned
                // and a 256-byte buffer, 256 are copied and returned. A null buffer gives 0.
                count = Math.Min(ovi.size, buffer?.Length ?? 0);
                if (count > 0)
                {
                    Marshal.Copy(ovi.pData, buffer, 0, count);
                }
                // The copy must finish before this Dispose, since pData belongs to the native
                // object released here.
                new GenericRefObject(ovi.pRefObject).Dispose();
            }
            finally
            {
                if (pvi != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pvi);
                }
            }
            return count;
        }

        public int skip(int arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            int rv = IInputStream_Skip(GetObjectPtr(), arg1, ref pEx);
            AmccException.CheckAndThrow(pEx);
            return rv;
        }
    }
}
