using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.Models
{
    /// <summary>
    /// The status numbers listed below differ from the DownloadStatus and InstallStatus codes. For
    /// example, Completed is 1 here but 4 or 2 there.
    /// </summary>
    public class AppProgress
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
        /// It is the current stage at which the download/installation operation is running on. 
        /// </summary>  
        [JsonProperty("step")]
        public AppStep Step { get; set; }

        /// <summary>  
        /// It is the status indicator of the progress of download/installation of the app. 
        ///  Running: 0
        ///  Completed: 1
        ///  Failed: -1
        ///  Cancel: 2
        ///  Pause: 3
        ///  Resume: 4
        ///  Unknown: 5
        /// </summary> 
        [JsonProperty("status")]
        public int Status { get; set; }

        /// <summary>  
        /// It is the message information about the success or failure of the app installation activity. It can be done in multiple languages as per locale 
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>  
        /// It is the progress of the activity. Progress value can be from 0 to 100.
        /// </summary>
        [JsonProperty("progress")]
        public int Progress { get; set; }
    }
}
