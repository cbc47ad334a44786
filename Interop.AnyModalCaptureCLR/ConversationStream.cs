/*
 * Exposes the encoding format, frame rate and start time of a native conversation stream on top of
 * InputStream. Each getter calls its native function with the stream's pointer and hands pEx to
 * AmccException.CheckAndThrow. Unlike the getters of ConversationDeviceRequest and
 * CorrectionAction, each one swallows any exception and returns a fixed default instead.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("745AC930-3F8F-428D-8A03-D890A1331B7B")]
    public class ConversationStream : InputStream, IConversationStream
    {
        #region DLL IMPORTS

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConversationStream_GetEncodingFormat(IntPtr self, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 ConversationStream_GetFrameRate(IntPtr self, out IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 ConversationStream_GetStartTime(IntPtr self, out IntPtr pEx);

        #endregion

        public ConversationStream(IntPtr objP) : base(objP)
        {
        }

        ~ConversationStream()
        {
            Dispose(false);
        }

        public ConversationEncodedAudioFormat audioEncodingFormat
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                // On any failure this value stays ENCODEDAUDIOFORMAT_INVALID, because the catch
                // below discards the exception.
                ConversationEncodedAudioFormat returnValue = ConversationEncodedAudioFormat.ENCODEDAUDIOFORMAT_INVALID;
                try
                {
                    var value = ConversationStream_GetEncodingFormat(GetObjectPtr(), out pEx);
                    AmccException.CheckAndThrow(pEx);
                    returnValue = (ConversationEncodedAudioFormat)value;
                }
                catch { };
                return returnValue;
            }
        }

        public UInt32 audioFrameRate
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                // A failure leaves 0, so a caller cannot tell a failed read from a native frame
                // rate of 0. startTime below behaves the same way with an Int64 default of 0.
                UInt32 returnValue = 0;
                try
                {
                    returnValue = ConversationStream_GetFrameRate(GetObjectPtr(), out pEx);
                    AmccException.CheckAndThrow(pEx);
                }
                catch {};
                return returnValue;
            }
        }

        public Int64 startTime
        {
            get
            {
                IntPtr pEx = IntPtr.Zero;
                Int64 returnValue = 0;
                try
                {
                    returnValue = ConversationStream_GetStartTime(GetObjectPtr(), out pEx);
                    AmccException.CheckAndThrow(pEx);
                }
                catch {};
                return returnValue;
            }
        }
    }
}
