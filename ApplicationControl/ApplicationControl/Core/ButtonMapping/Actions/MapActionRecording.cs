/*
 * Action that ties a button to a recording group, a recording behavior and a device type. Its
 * display texts are looked up in localization under keys built from the group and behavior names.
 */
using ApplicationControl.Core.Recording;
using ResourceManagement;

namespace ApplicationControl.Core.ButtonMapping.Actions
{
    public class MapActionRecording : MapActionBase
    {
        public new const string BackwardCompatableType = "DesktopDictation.Shortcuts.ShortcutRecordingAction";

        public RecordingGroup RecordingGroup { get; set; }

        public RecordingBehavior RecordingBehavior { get; set; }

        public RecordingDeviceType DeviceType { get; set; }

        /// <summary>
        /// The key embeds RecordingGroup's string form: ButtonMapping.RecGroup. followed by the
        /// group name.
        /// </summary>
        public override string DisplayName => Localization.Get($"ButtonMapping.RecGroup.{RecordingGroup}");

        public string DisplayDetails => Localization.Get($"ButtonMapping.RecBehavior.{RecordingBehavior}");

        public MapActionRecording() { }

        public MapActionRecording(RecordingDeviceType deviceType, RecordingGroup recordingGroup, RecordingBehavior behavior)
        {
            DeviceType = deviceType;
            RecordingGroup = recordingGroup;
            RecordingBehavior = behavior;
        }

        /// <summary>
        /// DeviceType is ignored, so the same group and behavior on different devices compare
        /// equal. Hashing on DisplayName stays consistent, because DisplayName depends only on
        /// RecordingGroup.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MapActionRecording;
            if (other == null) { return false; }

            return other.RecordingGroup == RecordingGroup && other.RecordingBehavior == RecordingBehavior;
        }

        public override int GetHashCode() => DisplayName.GetHashCode();

        /// <summary>
        /// The clone copies the three property values.
        /// </summary>
        public override MapActionBase CloneDeep() => (MapActionRecording)MemberwiseClone();
    }
}
