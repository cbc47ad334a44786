/*
 * Declares the dispatch-only sink whose four methods carry the same names as the four events on
 * IAmeSpeechControl, and each passes the control itself as source.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("5687C32E-0523-424A-8370-4D8755A4B501")]
[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
public interface IAmeSpeechControlEvents
{
    /// <summary>
    /// Because the interface is IDispatch-only, late-bound callers reach these methods by DispId,
    /// so renumbering 1 to 4 breaks existing sinks even when the names stay the same.
    /// </summary>
    [System.Runtime.InteropServices.DispId(1)]
    void commandExecuted(Interop.AnyModalCaptureCLR.IAmeSpeechControl source, Interop.AnyModalCaptureCLR.IAsyncResult result);
    [System.Runtime.InteropServices.DispId(2)]
    void commandFailed(Interop.AnyModalCaptureCLR.IAmeSpeechControl source, Interop.AnyModalCaptureCLR.IAsyncResult result, string errorMessage);
    [System.Runtime.InteropServices.DispId(3)]
    void performCorrection(Interop.AnyModalCaptureCLR.IAmeSpeechControl source, Interop.AnyModalCaptureCLR.IAsyncResult result);
    [System.Runtime.InteropServices.DispId(4)]
    void ameSpeechControlConnectionStateChanged(Interop.AnyModalCaptureCLR.IAmeSpeechControl source, bool isConnected);
}
