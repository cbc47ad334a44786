/*
 * Callback receiving an IAudioConsumer source and a JSON string.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void RecordingTriggersRequestEventHandler(IAudioConsumer source, string json);
}
