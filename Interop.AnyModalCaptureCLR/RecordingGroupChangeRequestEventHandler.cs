/*
 * Passes an IAudioConsumer source, a group string and a long segment start time.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void RecordingGroupChangeRequestEventHandler(IAudioConsumer source, string group, long audioSegmentStartTime);
}
