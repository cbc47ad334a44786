/*
 * Callback receiving an IAudioProducer source and a JSON string.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void NtpStatusChangeEventHandler(IAudioProducer source, string json);
}
