namespace ApplicationControl.Core.Recording {
    /// <summary>
    /// Encapsulates the pending change, formerGroup -> newGroup, along with the ability to cancel the change.
    /// </summary>
    public class RecordingGroupChangePreviewArgs: RecordingGroupChangedArgs {
        /// <summary>
        /// A handler sets this to true to stop the pending group change.
        /// </summary>
        public bool Cancel;

        /// <summary>
        /// A preview always has a former group, unlike the base class.
        /// </summary>
        public RecordingGroupChangePreviewArgs(RecordingGroup formerGroup, RecordingGroup newGroup) :
            base(formerGroup, newGroup) {
        }
    }
}
