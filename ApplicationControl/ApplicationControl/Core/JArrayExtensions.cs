/*
 * Helpers that turn Json.NET objects and arrays into a Dictionary or ArrayList through ToObject; a
 * null input returns null instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ApplicationControl.Core
{
    public static class JArrayExtensions
    {
        public static Dictionary<string, object> ToDictionary(this JObject jObject)
        {
            return jObject?.ToObject<Dictionary<string, object>>();
        }

        public static ArrayList ToArrayList(this JObject jObject)
        {
            return jObject?.ToObject<ArrayList>();
        }

        public static ArrayList ToArrayList(this JArray jArray)
        {
            return jArray?.ToObject<ArrayList>();
        }
    }
}
