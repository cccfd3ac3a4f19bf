/*
 * Converts telemetry objects to and from JSON using one shared settings object, built on first use
 * by either method. With these settings, property names become snake_case, null properties are
 * left out, output stays on a single line, and dates carry their offset.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Evritra.Udc.TelemetrySdk
{
    public class EventDataSerializer
    {
        private static JsonSerializerSettings SerializerSettings { get; set; }

        public static string JsonSerialize<T>(T item)
        {
            if (null == SerializerSettings)
            {
                SerializerSettings = CreateSerializerSettings();
            }

            return JsonConvert.SerializeObject(item, SerializerSettings);
        }

        public static T JsonDeserialize<T>(string jsonString)
        {
            if (null == SerializerSettings)
            {
                SerializerSettings = CreateSerializerSettings();
            }

            return JsonConvert.DeserializeObject<T>(jsonString, SerializerSettings);
        }

        private static JsonSerializerSettings CreateSerializerSettings()
        {
            // Example: a DatasetId property is written as dataset_id, and a date is written as
            // year-month-day, T, hour:minute:second, followed by an offset such as +08:00.
            return new JsonSerializerSettings()
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy()
                },
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatString = "yyyy-MM-ddTHH:mm:sszzz"
            };
        }
    }
}
