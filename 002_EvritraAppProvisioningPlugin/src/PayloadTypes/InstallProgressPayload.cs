using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;
using System;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    /// <summary>  
    /// Payload specific definition for the InstallProgess command request.
    /// </summary> 
    public class InstallProgressPayload : BasePayload<InstallProgressParameters>
    {
        #region Public members

        /// <summary>  
        /// Default InstallProgessPayload constructor.
        /// </summary> 
        public InstallProgressPayload(int installStatus, string deviceId, string l1FruPn, string moduleFruPn, string message = "") : base()
        {
            // Set payload type
            Type = "installProgress";

            // The time is UTC, but "hh" is a 12-hour field and "-ff:ff" repeats the hundredths of
            // a second. For 14:05:09.37 UTC the result is "…T02:05:09-37:37", not the offset form
            // the parameter docs describe.
            Parameters = new InstallProgressParameters
            {
                Action = installStatus,
                CustDeviceDate = DateTime.UtcNow.ToString("yyyy-MM-ddThh:mm:ss-ff:ff"),
                DeviceId = deviceId,
                L1FruPn = l1FruPn,
                ModuleFruPn = moduleFruPn,
                Message = message
            };
        }

        /// <summary>  
        /// Default InstallProgessPayload constructor.
        /// </summary> 
        public InstallProgressPayload(string parametersJson) : base()
        {
            // Set payload type
            Type = "installProgress";

            // Deserialize json string into PayloadParameters and assign to Parameters.
            Parameters = JsonConvert.DeserializeObject<InstallProgressParameters>(parametersJson);
        }

        #endregion

    }
}
