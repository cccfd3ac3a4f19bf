using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    /// <summary>  
    /// Payload specific definition for the GetEntitledApps command parameters.
    /// </summary> 
    public class GetEntitledAppsParameters : BaseParameter
    {
        /// <summary>  
        /// The public key used to encrypt the license data in the response.
        /// </summary>
        [JsonProperty("publicKey")]
        public string PublicKey { get; set; }

        /// <summary>
        /// The component version of the app. It is required for logging.
        /// </summary> 
        [JsonProperty("componentVersion", NullValueHandling = NullValueHandling.Include )]
        public ComponentVersion ComponentVersion { get; set; }

        /// <summary>
        /// An object describing the device.
        /// </summary>
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public string Device { get; set; }
    }
}
