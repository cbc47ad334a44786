/*
 * A size plus pRefObject and pData pointers, hidden from COM; the field order sets the layout.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct OutgoingArrayStruct
    {
        public int size;
        public System.IntPtr pRefObject;
        public System.IntPtr pData;
    }
}
