/*
 * Declares the dispatch-only sink for IAsyncRecognizer's nine events, with one method per event
 * under the same name, and each method receives the recognizer as source.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("4C6FD36A-4E89-4789-BDFF-30A26A224DE4")]
[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
public interface IAsyncRecognizerEvents
{
    /// <summary>
    /// DispIds 1 to 9 identify these methods to late-bound callers, so changing or reusing a number
    /// breaks sinks that bind by id.
    /// </summary>
    [System.Runtime.InteropServices.DispId(1)]
    void audioMarkerReached(Interop.AnyModalCaptureCLR.IAsyncRecognizer source, string markerId);
    [System.Runtime.InteropServices.DispId(2)]
    void connectionStateChanged(Interop.AnyModalCaptureCLR.IAsyncRecognizer source);
    /// <summary>
    /// newState comes before oldState, so a change from state 2 to state 5 arrives as (source, 5,
    /// 2). vadLoadStateChanged uses the same order.
    /// </summary>
    [System.Runtime.InteropServices.DispId(3)]
    void recognizerStateChanged(Interop.AnyModalCaptureCLR.IAsyncRecognizer source, int newState, int oldState);
    [System.Runtime.InteropServices.DispId(4)]
    void resultFinalized(Interop.AnyModalCaptureCLR.IAsyncRecognizer source, Interop.AnyModalCaptureCLR.IAsyncResult result);
    [System.Runtime.InteropServices.DispId(5)]
    void speechDetected(Interop.AnyModalCaptureCLR.IAsyncRecognizer source);
    [System.Runtime.InteropServices.DispId(6)]
    void zeroSpeedVsAccuracy(Interop.AnyModalCaptureCLR.IAsyncRecognizer source, bool isZero);
    [System.Runtime.InteropServices.DispId(7)]
    void speechDetected2(Interop.AnyModalCaptureCLR.IAsyncRecognizer source, long streamStartTime);
    [System.Runtime.InteropServices.DispId(8)]
    void vadLoadStateChanged(Interop.AnyModalCaptureCLR.IAsyncRecognizer source, int newState, int oldState);
    /// <summary>
    /// audioSourceSet passes the uncut stream as an ISampleStream, the same type that
    /// IAsyncRecognizer.recordFromAudioStream accepts.
    /// </summary>
    [System.Runtime.InteropServices.DispId(9)]
    void audioSourceSet(Interop.AnyModalCaptureCLR.IAsyncRecognizer source, Interop.AnyModalCaptureCLR.ISampleStream uncutStream);
}
