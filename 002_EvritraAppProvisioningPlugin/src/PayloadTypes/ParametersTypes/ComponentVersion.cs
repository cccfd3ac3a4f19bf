using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    /// <summary>  
    /// Class representing ComponentVersion object.
    /// </summary> 
    public class ComponentVersion
    {
        /// <summary>  
        /// UDC version supported by the app.
        /// </summary> 
        [JsonProperty("udc", NullValueHandling = NullValueHandling.Ignore)]
        public string Udc { get; set; }

        /// <summary>  
        /// The IMC version for the app.
        /// </summary> 
        [JsonProperty("imc", NullValueHandling = NullValueHandling.Ignore)]
        public string Imc { get; set; }

        /// <summary>  
        /// The app name.
        /// </summary> 
        [JsonProperty("appName", NullValueHandling = NullValueHandling.Ignore)]
        public string AppName { get; set; }

        /// <summary>  
        /// The app version.
        /// </summary> 
        [JsonProperty("appVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string AppVersion { get; set; }

        /// <summary>  
        /// Additional information, such as the installed plugin version.
        /// </summary> 
        [JsonProperty("otherInfo", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> OtherInfo { get; set; }
    }
}
