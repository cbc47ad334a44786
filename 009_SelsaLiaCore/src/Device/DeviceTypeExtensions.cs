using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.ButtonMapping;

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
        /// the device's trigger; null when there is none.
        /// </summary>
        public static Mapping GetPrimaryMapping(this RecordingDeviceType deviceType, IList<Mapping> mappings)
        {
            return deviceType.GetFullMappings(mappings).FirstOrDefault();
        }
    }
}
