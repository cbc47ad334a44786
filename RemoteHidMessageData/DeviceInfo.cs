/*
 * Holds the identity and settings of one input device and round-trips it through JSON.
 * ButtonPressInfo embeds it, so these property names also shape that nested object.
 */
using Newtonsoft.Json;

namespace RemoteHidMessageData
{
    public class DeviceInfo
    {
        public string Id { get; set; }
        /// <summary>
        /// Manufacturer and Type are plain integers and appear as JSON numbers.
        /// </summary>
        public int Manufacturer { get; set; }
        public int Type { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string VendorId { get; set; }
        public string ProductId { get; set; }
        public bool SuppressButtonClicks { get; set; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static DeviceInfo DeserializeJsonString(string jsonString)
        {
            return JsonConvert.DeserializeObject<DeviceInfo>(jsonString);
        }
    }
}
