/*
 * Without a using System directive, IAsyncResult here resolves within this namespace rather than
 * to System.IAsyncResult.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void PerformCorrectionEventHandler(IAmeSpeechControl source, IAsyncResult result);
}
