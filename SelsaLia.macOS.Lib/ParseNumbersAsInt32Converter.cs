using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SelsaLia.macOS.Lib
{
    public class ParseNumbersAsInt32Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Claiming object too means untyped values such as dictionary entries pass through
            // ReadJson, so their integers come back as int.
            return objectType == typeof(long) ||
                   objectType == typeof(long?) ||
                   objectType == typeof(object);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Nested objects and arrays are read whole as JObject or JArray.
            if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
            {
                return JToken.Load(reader);
            }
            // Read JSON integers as Int32 for untyped values, passing other values (including null) through
            if (reader.Value != null && reader.Value is long)
            {
                // Values outside the Int32 range, e.g. 3000000000, and long members stay long.
                long number = (long)reader.Value;
                if (objectType == typeof(object) && number >= int.MinValue && number <= int.MaxValue)
                {
                    return (int)number;
                }
                return number;
            }
            // Strings, doubles, booleans and null are returned as read.
            return reader.Value;
        }
    }
}
