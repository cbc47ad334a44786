/*
 * Two pointers, pRefObject and pData, hidden from COM and laid out in field order.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(false)]
    public struct SingleStringStruct
    {
        public IntPtr pRefObject;
        public IntPtr pData;
    }
}
