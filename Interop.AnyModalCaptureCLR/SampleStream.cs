/*
 * Wraps a native sample source and presents it as managed and COM streams. SampleStream forwards
 * each call through a cdecl export that takes the native object pointer from GetObjectPtr and an
 * error pointer, which AmccException.CheckAndThrow inspects right after. read and read2 have the
 * native side fill an unmanaged OutgoingArrayStruct and then copy its 16-bit samples into a
 * managed array, while the scalar getters swallow every exception and fall back to zero or false.
 * SampleStream2IStream adapts any ISampleStream to IStream as a forward-only, read-only byte
 * stream: Read and CopyTo pull samples and reinterpret each as two bytes, and after Close, Read,
 * CopyTo and Stat throw ObjectDisposedException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// AmccHelpers.SampleStream
    /// </summary>
    [GuidAttribute("ABFE72C0-D82E-4AFD-925E-C8B11DF9FE2F")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class SampleStream : RefObject, ISampleStream
    {

        /// <summary>
        /// Every export takes the native object pointer first and an error pointer last, passed by
        /// ref so the native side can report a failure for CheckAndThrow to inspect.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ISampleStream_Read([In]IntPtr self, int arg1, IntPtr pValueInfo, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ISampleStream_GetFrameRate([In]IntPtr self, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ISampleStream_SkipFrames([In]IntPtr self, uint frameN, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ISampleStream_Read2([In]IntPtr self, uint arg1, IntPtr pValueInfo, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern long ISampleStream_GetStartTime([In]IntPtr self, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ISampleStream_Available([In]IntPtr self, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ISampleStream_IsActive([In]IntPtr self, ref IntPtr pEx);

        /// <summary>
        /// The native object pointer is handed to RefObject, which supplies it again through
        /// GetObjectPtr on every call.
        /// </summary>
        public SampleStream(IntPtr objP) : base(objP)
        {
        }

        ~SampleStream()
        {
            // Runs the base Dispose with false, the finalizer path, when the object is collected
            // without explicit disposal.
            Dispose(false);
        }

        /// <summary>
        /// Extract contents of the stream
        /// </summary>
        /// <param name="arg1">number of samples to extract</param>
        public short[] read(int arg1)
        {
            IntPtr pException = IntPtr.Zero;
            // Stays empty and is returned as is when the native side reports a size of zero.
            short[] samples = new short[] { };
            IntPtr pvi = IntPtr.Zero; //pointer to output values
            OutgoingArrayStruct ovi = new OutgoingArrayStruct() { size = 0, pData = IntPtr.Zero }; //actual output values
            RefObject refObj;

            try
            {
                // The native call writes the result struct into this unmanaged block, which the
                // finally clause frees even when CheckAndThrow throws.
                pvi = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));
                ISampleStream_Read(GetObjectPtr(), arg1, pvi, ref pException);
                AmccException.CheckAndThrow(pException);
                // The struct is read only after the error check, so a failed call never marshals a
                // half-filled result.
                ovi = Marshal.PtrToStructure<OutgoingArrayStruct>(pvi);

                if (ovi.size > 0)
                {
                    samples = new short[ovi.size];
                    // size counts shorts, not bytes: a size of 160 copies 160 samples, that is 320
                    // bytes, from pData.
                    Marshal.Copy(ovi.pData, samples, 0, ovi.size);
                }
                refObj = new GenericRefObject(ovi.pRefObject);
            }
            finally
            {
                // pvi is still zero if AllocHGlobal itself threw, so nothing is freed in that
                // case.
                if (pvi != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pvi);
                }
            }
            return samples;
        }

        /// <summary>
        /// Extract contents of the stream by up to specified bytes.
        /// </summary>
        /// <param name="arg1">Number of bytes to read</param>
        public short[] read2(UInt32 arg1)
        {
            IntPtr pException = IntPtr.Zero;
            short[] samples = new short[] { };
            IntPtr pvi = IntPtr.Zero; //pointer to output values
            OutgoingArrayStruct ovi = new OutgoingArrayStruct() { size = 0, pData = IntPtr.Zero }; //actual output values
            RefObject refObj;

            try
            {
                pvi = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));
                // arg1 goes to the native side unchanged, and the result is unpacked exactly as in
                // read.
                ISampleStream_Read2(GetObjectPtr(), arg1, pvi, ref pException);
                AmccException.CheckAndThrow(pException);
                ovi = Marshal.PtrToStructure<OutgoingArrayStruct>(pvi);
                if (ovi.size > 0)
                {
                    samples = new short[ovi.size];
                    Marshal.Copy(ovi.pData, samples, 0, ovi.size);
                }
                refObj = new GenericRefObject(ovi.pRefObject);
            }
            finally
            {
                if (pvi != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pvi);
                }
            }
            return samples;
        }

        /// <summary>
        /// Returns the number of frames in one second
        /// </summary>
        public UInt32 getFrameRate()
        {
            IntPtr pException = IntPtr.Zero;
            UInt32 pvi = 0U;

            try
            {
                pvi = ISampleStream_GetFrameRate(GetObjectPtr(), ref pException);
                AmccException.CheckAndThrow(pException);
            }
            catch (Exception) { }
            return pvi;
        }

        /// <summary>
        /// Skips the specified number of frames.
        /// </summary>
        /// <param name="frameN">Number of frames to skip</param>
        public UInt32 skipFrames(uint frameN)
        {
            UInt32 pvi = 0U;
            IntPtr pException = IntPtr.Zero;
            try
            {
                pvi = ISampleStream_SkipFrames(GetObjectPtr(), frameN, ref pException);
                AmccException.CheckAndThrow(pException);
            }
            catch (Exception) { }

            return pvi;
        }

        /// <summary>
        /// Returns the starting timestamp.
        /// </summary>
        public Int64 getStartTime()
        {
            Int64 pvi = 0L;
            IntPtr pException = IntPtr.Zero;
            try
            {
                pvi = ISampleStream_GetStartTime(GetObjectPtr(), ref pException);
                AmccException.CheckAndThrow(pException);
            }
            catch (Exception) { }
            return pvi;
        }

        /// <summary>
        /// Returns the number of bytes that are available in the stream.
        /// </summary>
        public UInt32 available()
        {
            UInt32 pvi = 0U;
            IntPtr pException = IntPtr.Zero;
            try
            {
                pvi = ISampleStream_Available(GetObjectPtr(), ref pException);
                AmccException.CheckAndThrow(pException);
            }
            catch (Exception) { }
            return pvi;
        }

        /// <summary>
        /// Tests whether the stream is active.
        /// </summary>
        public bool isActive()
        {
            bool pvi = false;
            IntPtr pException = IntPtr.Zero;
            try
            {
                pvi = ISampleStream_IsActive(GetObjectPtr(), ref pException);
                AmccException.CheckAndThrow(pException);
            }
            catch (Exception) { }
            return pvi;
        }
    }

    /// <summary>
    /// COM-visible adapter that exposes an ISampleStream through the standard IStream interface.
    /// </summary>
    [GuidAttribute("6C37BD75-DC23-4EBC-A24A-37208407E069")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class SampleStream2IStream : IStream, IDisposable
    {
        /// <summary>
        /// These are the standard COM values for a stream storage type, read/write access mode,
        /// exclusive lock support and the invalid-function HRESULT.
        /// </summary>
        private const int STGTY_STREAM = 2;
        private const int STGM_READWRITE = 2;
        private const int LOCK_EXCLUSIVE = 2;
        private const int STG_E_INVALIDFUNCTION = unchecked((int)0x80030001);

        /// <summary>
        /// Set to null by Close; the members that need the source check it to detect a closed
        /// adapter.
        /// </summary>
        private ISampleStream _originalStream = null;

        public SampleStream2IStream(ISampleStream stream)
        {
            _originalStream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        ~SampleStream2IStream()
        {
            Close();
        }

        /// <summary>
        /// Copies the samples into an unmanaged block and then copies the first numberOfBytesNeeded
        /// bytes out, so each short lands in the platform's native byte order. A request of zero or
        /// less means all bytes. For example, with 3 samples (6 bytes) a request of 4 copies the
        /// first two samples and returns 4, and a request of 0 copies all 6. A destination shorter
        /// than the needed count raises InsufficientMemoryException before anything is copied.
        /// </summary>
        private int CopyShortArrayToByteArray(short[] samples, ref byte[] byteArray, int numberOfBytesRequested)
        {
            int numberOfBytesCopied = 0;
            int numberOfSamples = samples?.Length ?? 0;
            int numberOfBytesAvailable = numberOfSamples * 2;

            int byteArrayLength = byteArray?.Length ?? 0;
            int numberOfBytesNeeded = 0 < numberOfBytesRequested ? Math.Min(numberOfBytesRequested, numberOfBytesAvailable) : numberOfBytesAvailable;

            if (byteArrayLength < numberOfBytesNeeded)
            {
                throw new InsufficientMemoryException($"Destination buffer size is insufficient. Allocate at least {numberOfBytesNeeded}");
            }

            if (numberOfSamples > 0 && samples != null)
            {
                //we know that number of samples will always be even...
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(samples[0]) * samples.Length); //put them in a temporary marshalled array        
                try
                {
                    Marshal.Copy(samples, 0, ptr, numberOfSamples);
                    Marshal.Copy(ptr, byteArray, 0, numberOfBytesNeeded); //then extract the total number of bytes needed.
                    numberOfBytesCopied = numberOfBytesNeeded;
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return numberOfBytesCopied;
        }

        /// <summary>
        /// cb must be even because it is turned into a sample count: cb = 8 asks for 4 samples, and
        /// if the source returns only 3, then 6 bytes are copied into pv and 6 is written to
        /// pcbRead.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            if (_originalStream == null)
            {
                throw new ObjectDisposedException("originalStream");
            }

            if ((cb % 2) != 0)
            {
                throw new Exception("can only read even number of bytes");
            }
            int samplesRequested = cb / 2;

            // If the source returns null, an empty array is used instead, and the reported count
            // is then 0.
            short[] samples = _originalStream?.read(samplesRequested) ?? new short[] { };
            int numberOfBytesAvailable = (samples?.Length ?? 0) * 2;
            int numberOfBytesNeeded = Math.Min(numberOfBytesAvailable, cb);

            int numberOfBytesReady = CopyShortArrayToByteArray(samples, ref pv, numberOfBytesNeeded);

            // pcbRead is optional in IStream, so the count is written only when the caller
            // supplied a location.
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, numberOfBytesReady);

            }

        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            // Through COM interop, NotImplementedException surfaces to the caller as the E_NOTIMPL
            // HRESULT.
            throw new NotImplementedException("Stream is ReadOnly");
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            throw new NotImplementedException("Seek is not supported. Forward only stream.");
        }

        public void SetSize(long libNewSize)
        {
            throw new NotImplementedException("Stream size cannot be set");
        }

        /// <summary>
        /// Pulls samples until the destination has reported cb bytes written or the source returns
        /// no samples. For cb = 10, the first pass asks for 5 samples; if 3 come back and all 6
        /// bytes are written, the next pass asks for (10 - 6) / 2 = 2. Both out counts receive the
        /// same total, the bytes the destination reported writing.
        /// </summary>
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {

            long nRead = 0;
            if (_originalStream == null)
            {
                throw new ObjectDisposedException("originalStream");
            }

            if (pstm == null)
            {
                throw new NullReferenceException("Destination stream is null");
            }

            //we keep count of number of bytes written
            IntPtr pLongBytesWritten = IntPtr.Zero;
            // IStream.Write reports its count as a 32-bit value, so one int-sized block is reused
            // for every pass.
            int nLongBytesWrittenSize = Marshal.SizeOf(typeof(int));
            pLongBytesWritten = Marshal.AllocHGlobal(nLongBytesWrittenSize);
            try
            {
                while (nRead < cb)
                {

                    // The remaining byte count is capped at int.MaxValue and halved, because read
                    // takes a sample count of two bytes each.
                    int nBytesToRead = (int)Math.Min(cb - nRead, int.MaxValue); //maximum number of bytes we want to read next

                    //read from OriginalStream
                    short[] samples = _originalStream.read(nBytesToRead / 2);

                    //check if there are data to read from sample stream, if none then we are done
                    int sampleCount = samples?.Length ?? 0;
                    if (sampleCount == 0)
                    {
                        break;
                    }

                    int nBytesRequested = samples.Length * 2;  //we read size shorts

                    //>>>write to target stream
                    byte[] byteArr = new byte[nBytesRequested + 1];
                    // The buffer can hold every byte of the samples, and only localBytesRead bytes
                    // are passed to Write.
                    int localBytesRead = CopyShortArrayToByteArray(samples, ref byteArr, nBytesRequested);

                    pstm.Write(byteArr, localBytesRead, pLongBytesWritten);

                    // Progress is measured by what the destination reports writing, not by the
                    // bytes offered to it.
                    int nBytesWritten = Marshal.ReadInt32(pLongBytesWritten);

                    //the accounting
                    nRead += nBytesWritten;

                    Thread.Sleep(0); //give background thread a chance to run
                }
            }
            finally
            {
                // Freed even when the source read or the destination write throws.
                Marshal.FreeHGlobal(pLongBytesWritten);
                pLongBytesWritten = IntPtr.Zero;
            }

            if (pcbRead != IntPtr.Zero)
            {
                // IStream reports these counts as 64-bit values, hence WriteInt64.
                Marshal.WriteInt64(pcbRead, nRead);
            }

            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt64(pcbWritten, nRead);
            }
        }

        public void Commit(int grfCommitFlags)
        {
            throw new NotImplementedException("This stream does not support Commit operation");
        }

        public void Revert()
        {
            throw new NotImplementedException("This stream does not support reverting.");
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            // A COMException carries STG_E_INVALIDFUNCTION as its HRESULT, so COM callers see that
            // code for lock requests.
            throw new COMException("This stream does not support locking.", STG_E_INVALIDFUNCTION);
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new COMException("This stream does not support unlocking.", STG_E_INVALIDFUNCTION);
        }


        /// <summary>
        /// Reads the frame rate back out of Stat's cbSize field; if the adapter is closed, Stat
        /// throws and 0 is returned.
        /// </summary>
        public uint GetFrameRate()
        {
            uint frameRate = 0;
            try
            {
                Stat(out STATSTG pStatStg, 0);
                frameRate = (uint)pStatStg.cbSize;
            }
            catch (Exception) { }
            return frameRate;
        }

        /// <summary>
        /// cbSize carries the source's frame rate rather than a byte length, and grfStatFlag is not
        /// consulted. If getFrameRate throws, cbSize falls back to 0. The fields not set here keep
        /// their default values.
        /// </summary>
        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            if (_originalStream == null)
            {
                throw new ObjectDisposedException("originalStream");
            }

            pstatstg = new STATSTG
            {
                type = STGTY_STREAM
            };

            try
            {
                pstatstg.cbSize = _originalStream.getFrameRate();
            }
            catch
            {
                pstatstg.cbSize = 0;
            }

            pstatstg.grfMode = STGM_READWRITE;
            pstatstg.grfLocksSupported = LOCK_EXCLUSIVE;

        }

        public void Clone(out IStream ppstm)
        {
            throw new NotImplementedException("This stream cannot be cloned.");
        }

        /// <summary>
        /// Only drops the reference to the source and cancels finalization; a second call finds the
        /// field null and does nothing.
        /// </summary>
        public void Close()
        {
            if ((_originalStream != null))
            {
                this._originalStream = null;
                GC.SuppressFinalize(this);
            }
        }

        void IDisposable.Dispose()
        {
            // Explicit IDisposable implementation that shares Close's behaviour.
            Close();
        }
    }
}
