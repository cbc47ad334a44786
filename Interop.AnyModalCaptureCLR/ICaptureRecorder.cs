/*
 * Declares a COM-visible contract for an audio recorder that records, plays back, repositions and
 * aborts audio, and reports progress through five audio events. Options such as start and stop
 * sounds and compression are set on the recorder, while state, currentPos and maxPos are read from
 * it. Because it extends IRefObject and IDisposable, each instance exposes a wrapped-object
 * pointer and can be disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// The fixed Guid is the interface identity COM clients bind to, so changing it breaks callers
    /// built against the current value.
    /// </summary>
    [ComVisible(true)]
    [Guid("930B75DC-978B-4B2D-B4B3-471A5BCD6052")]
    public interface ICaptureRecorder : IRefObject, IDisposable
    {
        IAudioEventSource audioEventSource { get; }
        int compressionComplexity { get; }
        int compressionQuality { get; }
        int currentPos { get; set; }
        int maxPos { get; }
        /// <summary>
        /// recordingSoundLength, both sound strings and useCompression have setters only;
        /// isUseCompression is the one way to read the compression flag back.
        /// </summary>
        int recordingSoundLength { set; }
        string recordingStartSound { set; }
        string recordingStopSound { set; }
        int state { get; }
        bool useCompression { set; }
        event AudioAvailableEventHandler audioAvailable;
        event AudioCanceledEventHandler audioCanceled;
        event AudioFinalizedEventHandler audioFinalized;
        event AudioInitializedEventHandler audioInitialized;
        event AudioResumedEventHandler audioResumed;
        void abort();
        void addProperty(string arg1, string arg2, bool arg3, int arg4, bool arg5);
        void addPropertyAbsolute(string arg1, string arg2, bool arg3, long arg4, bool arg5);
        void concludeRecording();
        bool isUseCompression();
        void rePosition(float arg1);
        void setCompressionParameters(int arg1, int arg2, bool arg3);
        void setRecordingIndicators(bool arg1, bool arg2);
        /// <summary>
        /// A C# default of 1f is compiled into each caller, so changing it here does not change
        /// callers that are already built.
        /// </summary>
        void startPlayback(float arg1 = 1f);
        void startRecording(int arg1);
        void stopPlayback();
        void stopRecording();
    }
}
