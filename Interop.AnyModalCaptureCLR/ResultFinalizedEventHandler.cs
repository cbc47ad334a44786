/*
 * Passes an IAsyncRecognizer and this namespace's IAsyncResult, since System is not imported.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void ResultFinalizedEventHandler(IAsyncRecognizer source, IAsyncResult result);
}
