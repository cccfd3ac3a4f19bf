/*
 * Reports the stored download and install progress of one app. The command JSON is deserialized
 * straight into the payload, validated, and used to look up the app's progress in the shared
 * PluginState by its L1 and module part numbers; no UDC request is made.
 */
using FluentValidation.Results;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.Validations;
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    public class GetDownloadAndInstallProgressHandler : BaseHandler
    {
        public GetDownloadAndInstallProgressHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Executing command: Get-DownloadAndInstallProgress...");
            // Unlike the other handlers, the data is not wrapped in a payload with a Parameters
            // object; its fields map directly onto the payload class.
            var payload = JsonConvert.DeserializeObject<GetDownloadAndInstallProgressPayload>(data);

            var validator = new GetDownloadAndInstallProgressPayloadValidator();
            ValidationResult validationResult = validator.Validate(payload);

            if (validationResult.IsValid == false)
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Payload for Get-DownloadAndInstallProgress is invalid");
                return JsonConvert.SerializeObject(validationResult.Errors);
            }
            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Payload for Get-DownloadAndInstallProgress is valid");

            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "retrieving progress for app");
            var appProgress = PluginState.GetInstance().GetAppProgress(payload.L1FruPn, payload.ModuleFruPn);
            // A null result means nothing was recorded for that app, and it is reported as
            // ActionStatus 1 rather than as an error.
            if (appProgress == null)
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "The app does not have a progress to report.");
                return JsonConvert.SerializeObject(new { ActionStatus = 1, ActionMessage = "The app does not have a progress to report." });
            }

           _pluginHostInvoker.LogMessage((int)LogSeverity.Info, $"progress: {appProgress.Status} | {appProgress.Step} | {appProgress.Progress}%");
            // On success the whole progress object is returned under ActionResult with
            // ActionStatus 0.
            return JsonConvert.SerializeObject(new { ActionStatus = 0, ActionResult = appProgress });

        }
    }
}
