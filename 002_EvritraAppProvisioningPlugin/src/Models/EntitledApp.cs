using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.Models
{
    /// <summary>  
    /// Class representing EntitledApp object.
    /// </summary> 
    public class EntitledApp
    {
        /// <summary>  
        /// l1FruPn is the app L1 FRUPN.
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
