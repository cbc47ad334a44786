/*
 * Signature of IJobStorageManager.retentionPeriodExceeded, passing an ICaptureJob as sender.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void RetentionPeriodExceededEventHandler(ICaptureJob sender);
}
