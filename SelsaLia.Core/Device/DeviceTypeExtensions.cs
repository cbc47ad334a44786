using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Recording;
using HidControl;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.ButtonMapping.Triggers;

namespace SelsaLia.Core.Device
{
    /// <summary>
    /// Finds the recording mappings (button to start recording) of a kind of recording device.
    /// </summary>
    public static class DeviceTypeExtensions
    {
        /// <summary>
        /// The mappings whose action records from this kind of device, in list order.
        /// </summary>
        public static IEnumerable<Mapping> GetFullMappings(this RecordingDeviceType deviceType, IList<Mapping> mappings)
        {
            return mappings.Where(m => m.Action is MapActionRecording recording && recording.DeviceType == deviceType);
        }

        /// <summary>
        /// The first recording mapping of this kind of device, which the microphone setup shows as
        /// the device's trigger. When there is none, a recording mapping of this kind with an empty
        /// trigger (no button) for the setup to fill in.
        /// </summary>
        public static Mapping GetPrimaryMapping(this RecordingDeviceType deviceType, IList<Mapping> mappings)
        {
            return deviceType.GetFullMappings(mappings).FirstOrDefault() ?? new Mapping
            {
                Trigger = new MapTriggerSpeechmike(HidButton.None),
                Action = new MapActionRecording(deviceType, RecordingGroup.All, RecordingBehavior.ToggleToTalk),
            };
        }
    }
}
