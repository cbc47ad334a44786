using ApplicationControl.Core.ButtonMapping.Actions;
using ResourceManagement;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.Device;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// Recording instructions that name the button which records with the selected device.
    /// </summary>
    public static class RecordingInstructionFactory
    {
        /// <summary>
        /// The instructions with {0} replaced by the trigger of the device kind's primary recording
        /// mapping in the user's settings, or by a generic "record button" when the device or the
        /// mapping is missing. With includeRecordingBehavior the way the button records
        /// (e.g. press to start, press again to stop) follows.
        /// </summary>
        public static string GetInstructionsUsing(string instructions, UserSettingsMonitor settingsMonitor, RecordingDevice device,
            bool includeRecordingBehavior)
        {
            Mapping mapping = device == null ? null : device.DeviceType.GetPrimaryMapping(settingsMonitor.GetMappings());
            string button = mapping?.Trigger?.DisplayName;
            string text = string.Format(instructions,
                string.IsNullOrEmpty(button) ? Localization.Get("Dictionary.Edit.Pron.Voice.RecordButton") : button);
            if (includeRecordingBehavior && mapping?.Action is MapActionRecording recording)
            {
                text += " " + recording.DisplayDetails;
            }

            return text;
        }
    }
}
