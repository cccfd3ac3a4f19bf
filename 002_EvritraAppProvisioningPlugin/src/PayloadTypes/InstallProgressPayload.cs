using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;
using System;
using System.Globalization;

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

            // The device's local time with its UTC offset, e.g. "2024-01-02T14:05:09-05:00", the
            // form the parameter docs describe.
            Parameters = new InstallProgressParameters
            {
                Action = installStatus,
                CustDeviceDate = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture),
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
