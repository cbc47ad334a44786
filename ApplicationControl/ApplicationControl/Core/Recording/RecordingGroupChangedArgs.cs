using System;

namespace ApplicationControl.Core.Recording {
    /// <summary>
    /// Encapsulates the change, formerGroup -> newGroup
    /// </summary>
    public class RecordingGroupChangedArgs : EventArgs {
        /// <summary>
        /// The group before Recording group changed.
        /// </summary>
        public RecordingGroup? FormerGroup { get; }

        /// <summary>
        /// The new Recording group.
        /// </summary>
        public RecordingGroup NewGroup { get; }

        /// <summary>
        /// This greatly simplifies handling.
        /// </summary>
        public bool IsActiveGroupChanged => FormerGroup != NewGroup;

        /// <summary>
        /// A null FormerGroup means there was no group before, so IsActiveGroupChanged is true
        /// whenever it is null.
        /// </summary>
        public RecordingGroupChangedArgs(RecordingGroup? formerGroup, RecordingGroup newGroup) {
            FormerGroup = formerGroup;
            NewGroup = newGroup;
        }

        public override string ToString() {
            var formerGroup = FormerGroup.HasValue ? Enum.GetName(typeof(RecordingGroup), FormerGroup) : null;

            return $"formerGroup: {formerGroup}  newGroup: {Enum.GetName(typeof(RecordingGroup), NewGroup)}";
        }
    }
}
