/*
 * Validates a clear-user-software request and forwards it to UDC through the base handler's HTTP
 * invoke; invalid parameters stop the call, and the validation errors are returned serialized as
 * JSON instead.
 */
using FluentValidation.Results;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.Validations;
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    public class ClearUserSoftwareHandler : BaseHandler
    {
        public ClearUserSoftwareHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Executing command: ClearUserSoftware ...");

            var payload = new ClearUserSoftwarePayload(data);

            var validator = new ClearUserSoftwareParametersValidator();
            ValidationResult validationResult = validator.Validate(payload.Parameters);

            if (!validationResult.IsValid)
            {
                return JsonConvert.SerializeObject(validationResult.Errors);
            }

            // The device id goes into the query string, while the full serialized payload, type
            // included, is sent as the POST body.
            var relativeUrl = $"/mp/udc/v2/clearUserSoftware?deviceId={payload.Parameters.DeviceId}";
            return SendInvokeCommand(relativeUrl, payload.ToString());
        }
    }
}
