namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// What the recording indicator shows. Error means recording cannot work as set up (no
    /// microphone, a missing connector); Failure means the last attempt to change the recording
    /// state failed.
    /// </summary>
    public enum RecordingStatusType
    {
        NotRecording,
        Recording,
        Error,
        Failure
    }
}
