using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    /// <summary>  
    /// Payload specific definition for the InstallEntitledApps command parameters.
    /// </summary> 
    public class InstallEntitledAppsParameters : BaseParameter
    {
        /// <summary>  
        /// l1FruPn is app L1 FRUPN.
        /// </summary> 
        [JsonProperty("l1FruPn")]
        public string L1FruPn { get; set; }

        /// <summary>  
        /// moduleFruPn is app Module FRUPN. If it is only L1, then the value is 0. 
        /// </summary> 
		[JsonProperty("moduleFruPn")]
        public string ModuleFruPn { get; set; }
    }
}
