/*
 * Signature of IJobStorageManager.jobCreated, passing an ICaptureJob as sender.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void JobCreatedEventHandler(ICaptureJob sender);
}
