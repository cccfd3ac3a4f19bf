using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    /// <summary>  
    /// Payload specific definition for the IsEntitled command request.
    /// </summary> 
    public class IsEntitledPayload : BasePayload<IsEntitledParameters>
    {
        #region Public members

        /// <summary>  
        /// Default IsEntitledPayload constructor.
        /// </summary> 
        public IsEntitledPayload(string parametersJson, string udcVersion) : base()
        {
            // Set payload type
            Type = "hasEntitlement";

            // Deserialize json string into IsEntitledParameters and assign to Parameters.
            Parameters = JsonConvert.DeserializeObject<IsEntitledParameters>(parametersJson);

            /// Create component version objet if it doesn't already
            if (Parameters.ComponentVersion == null)
            {
                // Created when the JSON has no componentVersion, so the assignments below never
                // dereference null.
                Parameters.ComponentVersion = new ComponentVersion();
            }

            // The caller's Imc, Udc and otherInfo are always overwritten. Only appName and
            // appVersion from the caller survive.
            Parameters.ComponentVersion.Imc = "1.2.3.4";
            Parameters.ComponentVersion.Udc = udcVersion;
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
