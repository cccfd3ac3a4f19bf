/*
 * Validates a download-progress report and posts it to UDC. HandleCommand builds the payload from
 * the command's JSON, while ExecuteCommand takes an already built payload so that other code can
 * report progress, optionally without logging the request and response.
 */
using FluentValidation.Results;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.Validations;
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    public class DownloadProgressHandler : BaseHandler
    {
        public DownloadProgressHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {

            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Executing command: DownloadProgress ...");

            var payload = new DownloadProgressPayload(data);

            return ExecuteCommand(payload);
        }

        /// <summary>
        /// With silent set, SendInvokeCommand skips its "sending" and "result" log lines; failed
        /// validation returns the errors as JSON and sends no request.
        /// </summary>
        public string ExecuteCommand(DownloadProgressPayload payload, bool silent = false)
        {
            var validator = new DownloadProgressParametersValidator();
            ValidationResult validationResult = validator.Validate(payload.Parameters);

            if (!validationResult.IsValid)
            {
                return JsonConvert.SerializeObject(validationResult.Errors);
            }

            var relativeUrl = $"/mp/udc/v2/downloadProgress?deviceId={payload.Parameters.DeviceId}";
            return SendInvokeCommand(relativeUrl, payload.ToString(), silent);
        }
    }
}
