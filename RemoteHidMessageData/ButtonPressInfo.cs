/*
 * Describes one button event, meaning its source device, button number and whether it was a
 * release, and converts it to and from JSON with Json.NET default settings.
 */
using Newtonsoft.Json;

namespace RemoteHidMessageData
{
    public class ButtonPressInfo
    {
        public DeviceInfo SourceDeviceInfo { get; set; }

        public int ButtonId { get; set; }

        public bool IsReleased { get; set; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ButtonPressInfo DeserializeJsonString(string jsonString)
        {
            return JsonConvert.DeserializeObject<ButtonPressInfo>(jsonString);
        }
   }
}
