/*
 * A size and data-pointer pair, hidden from COM, laid out in field order.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(false)]
    public struct IncomingArrayStruct
    {
        public int size;
        public IntPtr pData;
    }
}
