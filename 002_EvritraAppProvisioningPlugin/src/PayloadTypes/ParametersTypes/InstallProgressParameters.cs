using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    /// <summary>  
    /// Payload specific definition for the InstallProgress command parameters.
    /// </summary> 
    public class InstallProgressParameters : BaseParameter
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

        /// <summary>  
        /// It is the status indicator on progrss of installation of the app. 
        ///  InstallStarted: 0
        ///  InstallCancelled: 1
        ///  InstallComplete: 2
        ///  InstallFailed: -1
        /// </summary> 
        [JsonProperty("action")]
        public int Action { get; set; }

        /// <summary>  
        /// It is the message information about the success or failure of the app installation activity. 
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        /// <summary>  
        /// The current date of the customer device from. The expected format is "yyyy-MM-ddThh:mm:ss±hh:mm". 
        /// </summary>
        [JsonProperty("custDeviceDate")]
        public string CustDeviceDate { get; set; }
    }


    /// <summary>  
    /// This struct identifies the intallation status.
    /// The HWD will use this information to show various stage in the installation UI.
    /// </summary> 
    public struct InstallStatus
    {
        /// <summary>
        /// Same numbering as the "action" list in the doc comment above. Changing a value changes
        /// what the backend receives.
        /// </summary>
        public static readonly int Error = -1;
        public static readonly int InstallStarted = 0;
        public static readonly int InstallCancelled = 1;
        public static readonly int InstallComplete = 2;
    }
}
