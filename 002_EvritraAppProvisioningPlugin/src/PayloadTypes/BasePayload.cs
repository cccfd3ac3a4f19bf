/*
 * A generic JSON envelope that pairs a type string with a typed parameters object and serializes
 * it through Json.NET with the device id stripped out.
 */
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    public class BasePayload<T> where T : BaseParameter
    {
        /// <summary>
        /// TYPE
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Parameters
        /// </summary>
        [JsonProperty("parameters")]
        public T Parameters { get; set; }

        public override string ToString()
        {
            JObject json = JObject.FromObject(this);
            // This needs a non-null Parameters whose serialized form contains deviceId; otherwise
            // the indexer or the Parent access throws.
            json["parameters"]["deviceId"].Parent.Remove();
            return json.ToString(Formatting.None);
        }
    }
}
