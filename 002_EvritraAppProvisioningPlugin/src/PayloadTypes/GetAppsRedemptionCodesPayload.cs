/*
 * Builds a requestRedemptionCode message from parameter JSON, then sets the public key from a
 * separate argument, replacing any key the JSON carried.
 */
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    public class GetAppsRedemptionCodesPayload : BasePayload<GetAppsRedemptionCodesParameters>
    {
        public GetAppsRedemptionCodesPayload(string parametersJson, string publicKey)
        {
            Type = "requestRedemptionCode";
            Parameters = JsonConvert.DeserializeObject<GetAppsRedemptionCodesParameters>(parametersJson);
            // Throws NullReferenceException if parametersJson deserializes to null, for example
            // the literal null.
            Parameters.PublicKey = publicKey;
        }
    }
}
