/*
 * Describes one recording device by its names, model, channel and selection flag, and converts it
 * to and from JSON. ConnectedRecordingDeviceList carries a list of these.
 */
using Newtonsoft.Json;

namespace RemoteHidMessageData
{
    public class RecordingDeviceInfo
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string ModelNumber { get; set; }
        public bool IsDeviceSelected { get; set; }
        public string Channel { get; set; }

        /// <summary>
        /// Starts unselected, so JSON that omits IsDeviceSelected yields false.
        /// </summary>
        public RecordingDeviceInfo()
        {
            IsDeviceSelected = false;
        }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RecordingDeviceInfo DeserializeJsonString(string jsonString)
        {
            return JsonConvert.DeserializeObject<RecordingDeviceInfo>(jsonString);
        }
    }
}
