using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    /// <summary>  
    /// Base class for all payload Parameters.
    /// </summary> 
    public abstract class BaseParameter
    {
        /// <summary>  
        /// deviceId is parameter: mtm|serialnumber. Ex "deviceId": "21DAS07K00|TP00687"
        /// </summary> 
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
    }
}
