using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    /// <summary>  
    /// Payload specific definition for the IsEntitled command Parameters.
    /// </summary> 
    public class IsEntitledParameters : BaseParameter
    {
        /// <summary>  
        /// The component version of the app.
        /// </summary>
        [JsonProperty("componentVersion", NullValueHandling = NullValueHandling.Ignore)]
        public ComponentVersion ComponentVersion { get; set; }

        /// <summary>
        /// An object describing the device.
        /// </summary>
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public object Device { get; set; }
    }
}
