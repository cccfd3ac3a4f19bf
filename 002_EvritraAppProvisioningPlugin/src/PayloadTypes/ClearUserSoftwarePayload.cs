/*
 * Builds the clearUserSoftware message from caller-supplied parameter JSON, but writes only the
 * type when serialized.
 */
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    public class ClearUserSoftwarePayload : BasePayload<ClearUserSoftwareParameters>
    {
        public ClearUserSoftwarePayload(string parametersJson)
        {
            Type = "clearUserSoftware";
            Parameters = JsonConvert.DeserializeObject<ClearUserSoftwareParameters>(parametersJson);
        }

        public override string ToString()
        {
            JObject json = JObject.FromObject(this);
            // Drops the whole parameters property, so the output is exactly
            // {"type":"clearUserSoftware"}; this still works when Parameters is null, because the
            // null value keeps its property as parent.
            json["parameters"].Parent.Remove();
            return json.ToString(Formatting.None);
        }
    }
}
