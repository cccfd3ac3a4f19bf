/*
 * Newtonsoft converter that reads Guid values from strings and writes them as upper-case text. A
 * null or empty JSON value is read as null, and a malformed string makes Guid.Parse throw a
 * FormatException.
 */
using Newtonsoft.Json;
using System;

namespace Evritra.Udc.TelemetrySdk.utils
{
    public class GuidConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Guid) == objectType;
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (string.IsNullOrEmpty(reader.Value?.ToString()))
            {
                return null;
            }

            return Guid.Parse(reader.Value.ToString());
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var guid = (Guid)value;
            writer.WriteValue(guid.ToString().ToUpper());
        }
    }
}
