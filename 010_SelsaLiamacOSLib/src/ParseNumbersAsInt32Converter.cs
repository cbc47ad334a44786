using Newtonsoft.Json;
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

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Read JSON integers as Int32, passing other values (including null) through
            if (reader.Value != null && reader.Value is long)
            {
                // Convert.ToInt32 throws OverflowException for values outside the Int32 range,
                // e.g. 3000000000.
                return Convert.ToInt32(reader.Value);
            }
            // Strings, doubles, booleans and null are returned as read.
            return reader.Value;
        }
    }
}
