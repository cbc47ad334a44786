/*
 * Carries two lists, recording devices and HID device details, as one JSON message. With no
 * constructor, either list is null when the JSON omits its key.
 */
using System.Collections.Generic;
using HidControl;
using Newtonsoft.Json;

namespace RemoteHidMessageData
{
    public class ConnectedRecordingDeviceList
    {
        public List<RecordingDeviceInfo> ConnectedRecordingDevices { get; set; }
        public List<HidInfo> DevicesHidInfo { get; set; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ConnectedRecordingDeviceList DeserializeJsonString(string jsonString)
        {
            return JsonConvert.DeserializeObject<ConnectedRecordingDeviceList>(jsonString);
        }
    }
}
