using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes
{
    /// <summary>  
    /// Payload specific definition for the DownloadProgress command Parameters.
    /// </summary> 
    public class DownloadProgressParameters : BaseParameter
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
        /// It is the status indicator on progrss of download of the app. 
        /// </summary> 
        [JsonProperty("action")]
        public int Action { get; set; }

        /// <summary>  
        /// It is the message information about the download activity. 
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        /// <summary>  
        /// It is the name of the file being downloaded. 
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>  
        /// Progress value can be from 0 to 100 
        /// </summary>
        [JsonProperty("progress")]
        public int Progress { get; set; }

        /// <summary>  
        /// The current date of the customer device from. The expected format is "yyyy-MM-ddThh:mm:ss±hh:mm". 
        /// </summary>
        [JsonProperty("custDeviceDate")]
        public string CustDeviceDate { get; set; }
    }


    /// <summary>  
    /// This struct identifies the download status.
    /// The HWD will use this information to show various stage in the installation UI.
    /// </summary> 
    public struct DownloadStatus
    {
        /// <summary>
        /// These are static readonly fields, not const, so they cannot be used as switch case
        /// labels. The values are the "action" numbers sent to the backend.
        /// </summary>
        public static readonly int Error = -1;
        public static readonly int DownloadStarted = 0;
        public static readonly int DownloadPause = 1;
        public static readonly int DownloadResume = 2;
        public static readonly int DownloadCancelled = 3;
        /// <summary>
        /// DownloadComplete is 4. It is not the same value as InstallComplete (2), so the two sets
        /// must not be mixed.
        /// </summary>
        public static readonly int DownloadComplete = 4;
    }
}
