/*
 * Callback receiving an IAudioConsumer source and a message string.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void LogRemoteMessageEventHandler(IAudioConsumer source, string message);
}
