using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    /// <summary>  
    /// Payload specific definition for the InstallEntitledApps command request.
    /// </summary> 
    public class InstallEntitledAppsPayload : BasePayload<InstallEntitledAppsParameters>
    {
        #region Public members

        /// <summary>  
        /// Default InstallEntitledAppsPayload constructor.
        /// </summary>
        public InstallEntitledAppsPayload(string parametersJson) : base()
        {
            // Set payload type
            Type = "downloadRequest";

            // Deserialize json string into PayloadParameters and assign to Parameters.
            Parameters = JsonConvert.DeserializeObject<InstallEntitledAppsParameters>(parametersJson);
        }


        /// <summary>  
        /// Default InstallEntitledAppsPayload constructor.
        /// </summary> 
        public InstallEntitledAppsPayload(string deviceId, string l1FruPn, string moduleFruPn) : base()
        {
            // Set payload type
            Type = "downloadRequest";

            // No FRU values are checked here. Validation, if any, happens where the payload is
            // used.
            Parameters = new InstallEntitledAppsParameters
            {
                DeviceId = deviceId,
                L1FruPn = l1FruPn,
                ModuleFruPn = moduleFruPn,
            };
        }

        #endregion


    }
}
