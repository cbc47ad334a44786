/*
 * Wraps one application version string for a request message, serialized to and from JSON. If the
 * JSON has no version, the property deserializes as null.
 */
using Newtonsoft.Json;

namespace RemoteHidMessageData
{
    public class GenericRequestInfo
    {
        public string ApplicationVersion { get; set; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static GenericRequestInfo DeserializeJsonString(string jsonString)
        {
            return JsonConvert.DeserializeObject<GenericRequestInfo>(jsonString);
        }
    }
}
