/*
 * Callback receiving an ICaptureJob as source; it is hidden from COM.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void JobStateChangedEventHandler(ICaptureJob source);
}
