/*
 * Passes the IAsyncRecognizer, then the new state, then the old state; note that new comes before
 * old.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void RecognizerStateChangedEventHandler(IAsyncRecognizer source, int newState, int oldState);
}
