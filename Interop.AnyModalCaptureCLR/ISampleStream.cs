/*
 * Yields arrays of 16-bit short samples through read (int count) or read2 (uint count), with uint
 * frame skipping, availability and frame rate, plus a long start time.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("3A6F56A6-AC68-46D1-987D-06BADE56404C")]
    public interface ISampleStream : IRefObject, IDisposable
    {
        short[] read(int arg1);
        uint getFrameRate();
        uint skipFrames(uint frameN);
        short[] read2(uint arg1);
        long getStartTime();
        uint available();
        bool isActive();
    }
}
