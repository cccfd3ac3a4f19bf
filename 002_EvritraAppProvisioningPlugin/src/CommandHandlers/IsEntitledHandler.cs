/*
 * Handles the Is-Entitled command by building a payload from the raw data and the UDC version held
 * in PluginState. It validates the parameters and forwards the payload to the entitlement
 * endpoint, returning that endpoint's reply unchanged.
 */
using Evritra.AppProvisioningPlugin.CommandHandlers.Interfaces;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.Validations;
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    public class IsEntitledHandler: BaseHandler {
        public IsEntitledHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Executing command: Is-Entitled ...");
            // The payload includes the UDC version that PluginState holds at the moment the
            // command runs.
            var payload = new IsEntitledPayload(data, PluginState.GetInstance().UdcVersion);
            var inputValidator = new IsEntitledParametersValidator();
            var validationResult = inputValidator.Validate(payload.Parameters);
            if (!validationResult.IsValid)
            {
                // Validation errors are logged at debug level and returned in place of an endpoint
                // reply, so no request is sent.
                var errorJson = JsonConvert.SerializeObject(validationResult.Errors);
                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, errorJson ?? "");
                return errorJson;
            }

            // The device id is concatenated into the query string as it stands.
            var commandEndPoint = "/mp/udc/v2/hasEntitlement?deviceId=" + payload.Parameters.DeviceId;
            return SendInvokeCommand(commandEndPoint, payload.ToString(), false);
        }
    } 
}
