/*
 * Extends BaseParameter with the part number pair and a public key for a redemption-codes request.
 * The three values map to the camel-case JSON names l1FruPn, moduleFruPn and publicKey through
 * Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    public class GetAppsRedemptionCodesParameters : BaseParameter
    {
        [JsonProperty("l1FruPn")]
        public string L1FruPn
        {
            get;
            set;
        }

        [JsonProperty("moduleFruPn")]
        public string ModuleFruPn
        {
            get;
            set;
        }

        [JsonProperty("publicKey")]
        public string PublicKey
        {
            get;
            set;
        }
    }
}
