using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    /// <summary>  
    /// Payload specific definition for the GetEntitledApps command request.
    /// </summary> 
    public class GetEntitledAppsPayload : BasePayload<GetEntitledAppsParameters>
    {
        #region Public members

        /// <summary>  
        /// Default GetEntitledAppsPayload constructor.
        /// </summary> 
        public GetEntitledAppsPayload(string parametersJson, string publicKey, string udcVersion) : base()
        {
            // Set payload type
            Type = "entitlement";

            // Deserialize json string into GetEntitledAppsParameters and assign to Parameters.
            Parameters = JsonConvert.DeserializeObject<GetEntitledAppsParameters>(parametersJson);

            /// Create component version objet if it doesn't already
            if (Parameters.ComponentVersion == null)
            {
                // Without this object the version fields below would throw, because the parameters
                // JSON may leave componentVersion out.
                Parameters.ComponentVersion = new ComponentVersion();
            }

            // populate publicKey value.
            Parameters.PublicKey = publicKey;
            // The Imc value is fixed here and overwrites whatever the caller sent. The Udc value
            // always comes from the host-supplied version.
            Parameters.ComponentVersion.Imc = "1.2.3.4";
            Parameters.ComponentVersion.Udc = udcVersion;
            // This replaces any otherInfo from the caller. The values come from plugin state, so
            // init and version-lookup errors travel with every entitlement request.
            Parameters.ComponentVersion.OtherInfo = new Dictionary<string, string>
            {
                { "PluginVersion", PluginState.GetInstance().PluginVersion },
                { "InitError", PluginState.GetInstance().InitError },
                { "GetUdcVersionError", PluginState.GetInstance().GetUdcVersionError }
            };
        }

        #endregion

    }
}
