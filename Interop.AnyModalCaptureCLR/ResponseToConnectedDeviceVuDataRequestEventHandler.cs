/*
 * Callback receiving an IAudioConsumer source and a JSON string.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void ResponseToConnectedDeviceVuDataRequestEventHandler(IAudioConsumer source, string json);
}
