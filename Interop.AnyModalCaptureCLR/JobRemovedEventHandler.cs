/*
 * Signature of IJobStorageManager.jobRemoved, passing an ICaptureJob as sender.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void JobRemovedEventHandler(ICaptureJob sender);
}
