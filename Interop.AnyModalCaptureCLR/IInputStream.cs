/*
 * Declares a byte stream that is read by pulling. read takes the buffer by ref with a length and
 * returns an int, so the callee may replace the array.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("072A67F9-6F96-4EF8-91D7-D55933A76420")]
    public interface IInputStream : IRefObject, IDisposable
    {
        int available();
        void close();
        bool isActive();
        int read(ref byte[] buffer, int length);
        int skip(int arg1);
    }
}
