using Evritra.AppProvisioningPlugin.CommandHandlers.Interfaces;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.Validations;
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    /// <summary>
    /// Reports install state to installProgress for the payload's device. It is used both for host
    /// commands and internally by InstallEntitledAppsHandler.
    /// </summary>
    public class InstallProgressHandler : BaseHandler
    {
        public InstallProgressHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Executing command: InstallProgress ...");
            var payload = new InstallProgressPayload(data);
            return ExecuteCommand(payload);
        }
        /// <param name="payload">Payload defined in the InstallProgressPayload class</param>
        /// <param name="silent">If this parameter is true the function will not make an apis call to Endpoint but will internaly (via cloud endpoint)</param>
        public string ExecuteCommand(InstallProgressPayload payload, bool silent = false)
        {
            var inputValidator = new InstallProgressParametersValidator();
            var validationResult = inputValidator.Validate(payload.Parameters);
            // If the parameters are invalid, the error list is returned as JSON and nothing is
            // sent.
            if (!validationResult.IsValid)
            {
                return JsonConvert.SerializeObject(validationResult.Errors);
            }

            var commandEndPoint = "/mp/udc/v2/installProgress?deviceId=" + payload.Parameters.DeviceId;
            return SendInvokeCommand(commandEndPoint, payload.ToString(), silent);
        }
    }
}
