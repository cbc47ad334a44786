/*
 * Callback receiving an IAudioConsumer source and a JSON string.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void ResponseToConnectedDeviceListRequestEventHandler(IAudioConsumer source, string json);
}
