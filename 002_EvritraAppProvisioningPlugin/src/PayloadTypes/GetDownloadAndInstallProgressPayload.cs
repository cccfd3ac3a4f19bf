/*
 * A plain Json.NET data holder mapping the l1FruPn and moduleFruPn fields, with no
 * type-and-parameters envelope.
 */
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    public class GetDownloadAndInstallProgressPayload
    {
        [JsonProperty("l1FruPn")]
        public string L1FruPn { get; set; }
        [JsonProperty("moduleFruPn")]
        public string ModuleFruPn { get; set; }
    }
}
