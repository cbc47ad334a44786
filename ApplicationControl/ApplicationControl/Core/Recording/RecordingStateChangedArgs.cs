/*
 * Event data for a recording on/off transition, carrying the old and new state so handlers can
 * test IsRecordingChanged instead of comparing the two.
 */
using System;

namespace ApplicationControl.Core.Recording {
    /// <summary>
    /// Encapsulates the change, formerIsRecording -> newIsRecording
    /// </summary>
    public class RecordingStateChangedArgs : EventArgs {
        public bool FormerIsRecording { get; }
        public bool NewIsRecording { get; }

        /// <summary>
        /// This greatly simplifies handling.
        /// </summary>
        public bool IsRecordingChanged => FormerIsRecording != NewIsRecording;

        public RecordingStateChangedArgs(bool formerIsRecording, bool newIsRecording) {
            FormerIsRecording = formerIsRecording;
            NewIsRecording = newIsRecording;
        }

        /// <summary>
        /// Produces text such as "formerIsRec: False  newIsRec: True" for logs.
        /// </summary>
        public override string ToString() {
            return $"formerIsRec: {FormerIsRecording}  newIsRec: {NewIsRecording}";
        }
    }
}
