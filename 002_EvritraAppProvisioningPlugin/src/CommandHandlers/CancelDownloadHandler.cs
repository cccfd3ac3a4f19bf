/*
 * Handles the cancel-download command by asking the shared DownloadManager instance to cancel its
 * current download and reporting the outcome as a JSON object; the incoming data string is not
 * read.
 */
using Evritra.Managers.AppProvisioningPlugin;
using Newtonsoft.Json;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    public class CancelDownloadHandler : BaseHandler
    {
        public CancelDownloadHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Executing command: CancelDownload...");
            bool abortResult = DownloadManager.GetInstance().CancelDownload();

            // ActionStatus 0 means the download was aborted and 1 means it was not.
            return JsonConvert.SerializeObject(new { ActionStatus = abortResult ? 0 : 1, ActionMessage = abortResult ? "Download was aborted sucessfuly" : "Download could not be aborted" });
        }
    }
}
