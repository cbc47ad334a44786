/*
 * Wraps a set of trigger rules so the whole set travels as one JSON message, and names the input
 * type values 0 and 1.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RemoteHidMessageData
{
    public class RecordingTriggerList
    {
        public List<RecordingTriggerInfo> RecordingTriggers { get; set; }

        /// <summary>
        /// The list starts empty, so JSON without RecordingTriggers still yields an empty list
        /// rather than null.
        /// </summary>
        public RecordingTriggerList()
        {
            RecordingTriggers = new List<RecordingTriggerInfo>();
        }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RecordingTriggerList DeserializeJsonString(string jsonString)
        {
            return JsonConvert.DeserializeObject<RecordingTriggerList>(jsonString);
        }
    }

    public enum RecordingTriggerInputType
    {
        HidButton = 0,
        KeyPress = 1
    }
}
