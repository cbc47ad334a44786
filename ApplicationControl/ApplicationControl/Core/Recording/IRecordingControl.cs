/*
 * Controls recording: enabling, disabling, pausing and resuming it, selecting or forcing the
 * recording group, and reporting devices and recognizer state. Events cover state and group
 * changes, errors and progress, and many calls take a reason string.
 */
using System;

namespace ApplicationControl.Core.Recording
{
    public interface IRecordingControl
    {
        event EventHandler ReportRecognizerDownloadProgress;
        event EventHandler ShowMicConfigWindow;
        event EventHandler RecordingStateChangeError;
        event EventHandler<RecordingStateChangedArgs> RecordingStateChanged;
        event EventHandler<RecordingGroupChangedArgs> RecordingGroupChanged;
        void CommitChanges();
        void PauseRecording(string reason, bool force = false);
        void RestoreFormerGroup(string reason);
        void EnableRecording(string reason);
        void DisableRecording(string reason);
        bool IsCurrentlyRecording();
        void ResumeRecordingForFieldGroup(RecordingGroup fieldGroup, string reason);
        void ToggleRecordingForFieldGroup(RecordingGroup fieldGroup, string reason);
        void ForceRecordingGroupTo(RecordingGroup fieldGroup);
        /// <summary>
        /// Takes the group expected to have been forced by ForceRecordingGroupTo.
        /// </summary>
        void ClearRecordingGroupRestriction(RecordingGroup expectedGroupThatWasForced);
        string GetRecordingDevice();
        string GetPlaybackDevice();
        RecordingGroup GetActiveRecordingGroup();
        bool SetRecordingGroup(RecordingGroup recordingGroup);
        RecognizerState GetRecognizerState();
    }
}
