/*
 * Reports a recording group together with a button press and a press count. Serializing writes the
 * nested ButtonPressInfo and its DeviceInfo into the same JSON string.
 */
using Newtonsoft.Json;

namespace RemoteHidMessageData
{
    public class RecordingGroupChangeInfo
    {
        public string RecordingGroup { get; set; }
        public ButtonPressInfo ButtonPressInfo { get; set; }
        public int ButtonPressCount { get; set; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RecordingGroupChangeInfo DeserializeJsonString(string jsonString)
        {
            return JsonConvert.DeserializeObject<RecordingGroupChangeInfo>(jsonString);
        }
    }
}
