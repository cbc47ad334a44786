using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// An exception the native client reported through its pEx out-parameter.
    /// </summary>
    [ComVisible(false)]
    public class AmccException : Exception
    {
        [DllImport(CLRPlugin.cResourceLocation, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AmccException_GetMessage(IntPtr self, IntPtr pValueInfo);

        public AmccException(string message) : base(message)
        {
        }

        /// <summary>
        /// Does nothing for a null pointer; otherwise reads the native exception's message, releases
        /// the native object and throws.
        /// </summary>
        public static void CheckAndThrow(IntPtr pEx)
        {
            if (pEx == IntPtr.Zero)
            {
                return;
            }

            string message = string.Empty;
            IntPtr nativePSTR = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
            try
            {
                AmccException_GetMessage(pEx, nativePSTR);
                SingleStringStruct strStruct = Marshal.PtrToStructure<SingleStringStruct>(nativePSTR);
                if (strStruct.pRefObject != IntPtr.Zero)
                {
                    message = NativeStringHelper.StringFromNativeUtf8(strStruct.pData);
                    new GenericRefObject(strStruct.pRefObject).Dispose();
                }
            }
            finally
            {
                Marshal.FreeHGlobal(nativePSTR);
                new GenericRefObject(pEx).Dispose();
            }

            throw new AmccException(message);
        }
    }
}
