/*
 * Links an input id, type and modifiers to a recording behavior and group. It has no JSON methods
 * and is serialized inside RecordingTriggerList.
 */
using System;

namespace RemoteHidMessageData
{
    public class RecordingTriggerInfo
    {
        public int InputId { get; set; }
        public int InputType { get; set; }
        public int InputModifiers { get; set; }
        public string RecordingBehavior { get; set; }
        public string RecordingGroup { get; set; }

        /// <summary>
        /// For example, type 1, id 65, modifiers 0, null behavior and group "A" give "Type: 1  Id:
        /// 65  Modifiers: 0  Behavior:   Group: A".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Type: {0}  Id: {1}  Modifiers: {2}  Behavior: {3}  Group: {4}", 
                InputType,
                InputId,
                InputModifiers,
                RecordingBehavior,
                RecordingGroup);
        }
    }
}
