/*
 * Records which recording group became active and when, with TimeChanged taken from DateTime.Now
 * as the object is created.
 */
using System;
using System.Diagnostics;

namespace ApplicationControl.Core.Recording {
    [DebuggerDisplay("{RecordingGroup}  {TimeChanged}")]
    public class RecordingGroupChange {
        public RecordingGroup RecordingGroup { get; }

        public DateTime TimeChanged { get; } = DateTime.Now;

        public RecordingGroupChange(RecordingGroup recordingGroup) {
            RecordingGroup = recordingGroup;
        }
    }
}
