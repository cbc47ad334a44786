/*
 * Kinds of device that can be used to record.
 */
namespace ApplicationControl.Core.Recording
{
    public enum RecordingDeviceType
    {
        Microphone,
        Keyboard,
        Mobile,
        SpeechMike
    }
}
