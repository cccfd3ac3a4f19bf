/*
 * Handles the Install-EntitledApps command by sending the validated payload to the
 * download-request endpoint and reading the response body from the reply. A result code of 0
 * starts a background thread that downloads the listed files, extracts the CAB, runs its
 * install.ps1 in PowerShell as either the current user or the system, and then runs a check
 * script. Each app's progress, keyed by L1FruPn and ModuleFruPn, is written to the shared
 * PluginState singleton and reported to the install-progress endpoint through
 * InstallProgressHandler. The DownloadManager singleton says whether a download is running or
 * cancelled, and it removes extracted files. The command returns as soon as the thread starts, so
 * callers see the outcome only through that progress state and those reports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evritra.AppProvisioningPlugin.CommandHandlers.Interfaces;
using Evritra.AppProvisioningPlugin.Extensions;
using Evritra.AppProvisioningPlugin.Models;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Evritra.AppProvisioningPlugin.ResponseTypes;
using Evritra.AppProvisioningPlugin.ResponseTypes.ResponseBody;
using Evritra.AppProvisioningPlugin.Validations;
using Evritra.Common.Utilities;
using Evritra.Common.Utilities.Impersonation;
using Evritra.Common.Utilities.Process;
using Evritra.Managers.AppProvisioningPlugin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    public class InstallEntitledAppsHandler : BaseHandler
    {
        public InstallEntitledAppsHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        /// <summary>
        /// Invalid parameters return the serialized validation errors without contacting the
        /// endpoint. Otherwise the endpoint's reply is handed to InstallEntitledApps along with the
        /// device id.
        /// </summary>
        public override string HandleCommand(string data)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Executing command: Install-EntitledApps ...");
            var payload = new InstallEntitledAppsPayload(data);
            var inputValidator = new InstallEntitledAppsParametersValidator();
            var validationResult = inputValidator.Validate(payload.Parameters);
            if (!validationResult.IsValid)
            {
                return JsonConvert.SerializeObject(validationResult.Errors);
            }

            var commandEndPoint = "/mp/udc/v2/downloadRequest?deviceId=" + payload.Parameters.DeviceId;
            var commandResult = SendInvokeCommand(commandEndPoint, payload.ToString(), false);
            // A null reply becomes an empty string so that the sanitizing extension is called on a
            // string; parsing then fails and the 503 branch below answers.
            commandResult = commandResult ?? string.Empty;
            return InstallEntitledApps(commandResult, payload.Parameters.DeviceId);
        }
        private string InstallEntitledApps(string commandResult, string deviceId)
        {
            // This check comes before any parsing, so a request that arrives while DownloadManager
            // reports a running download gets a 403 and no progress entry is touched.
            if (DownloadManager.GetInstance().IsDownloadRunning())
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Download has already started.");
                var downloadAlreadyStartedResponse = new
                {
                    Success = false,
                    Error = new { Code = 403, Source = "InstallEntitledAppdHandler", Message = "Download has already started." }
                };
                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "response = " + JsonConvert.SerializeObject(downloadAlreadyStartedResponse));
                return JsonConvert.SerializeObject(downloadAlreadyStartedResponse);
            }

            string responseBody;
            try
            {
                var sanitizedCommandResult = commandResult.GetSanitizedUdcResponse();
                // An empty reply deserializes to null, and a reply that is not a JSON object fails
                // the cast. Either way an exception is thrown here and lands in the catch.
                var responseBodyToken = ((JObject)JsonConvert.DeserializeObject(sanitizedCommandResult ?? string.Empty))
                    .SelectToken("cppCliMessage.response.data.responseBody");
                // A missing responseBody path becomes an empty string. Deserializing that at the
                // next step yields null, so the reply falls to the Code 1 answer.
                responseBody = responseBodyToken == null ? string.Empty : responseBodyToken.ToString(Formatting.None);
                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, responseBody ?? "");
            }
            catch (Exception e)
            {
                // Whatever the exception is, the caller gets the same 503 "empty response" object;
                // only the log keeps the real message.
                _pluginHostInvoker.LogMessage((int)LogSeverity.Error, $"\n\n{e.Message}");
                return JsonConvert.SerializeObject(new
                {
                    Success = false,
                    Error = new { Code = 503, Source = "InstallEntitledAppdHandler", Message = "The request returned an empty response" }
                });
            }

            var installEntitledAppsResponseBody = JsonConvert.DeserializeObject<InstallEntitledAppsResponseBody>(responseBody);
            // Work starts only when Result.Code is exactly 0. A null body, a null Result or any
            // other code returns Code 1.
            if (installEntitledAppsResponseBody?.Result?.Code == 0)
            {
                var appProgress = PluginState.GetInstance().GetAppProgress(installEntitledAppsResponseBody.Result.L1FruPn, installEntitledAppsResponseBody.Result.ModuleFruPn);
                // Only an entry recorded as INSTALL with InstallStarted blocks a new run. No
                // entry, a DOWNLOAD-step entry, or a finished or failed install all let it
                // proceed.
                if (appProgress != null && appProgress.Step == AppStep.INSTALL && appProgress.Status == InstallStatus.InstallStarted)
                {
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Install has already started.");
                    var installAlreadyStartedResponse = JsonConvert.SerializeObject(new
                    {
                        Success = false,
                        Error = new { Code = 403, Source = "InstallEntitledAppdHandler", Message = "Install has already started." }
                    });
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "response = " + installAlreadyStartedResponse);
                    return installAlreadyStartedResponse;
                }
                else
                {
                    // The thread blocks on the async download with GetResult, so an exception from
                    // download, install or check surfaces in this catch. There it is logged and
                    // recorded through UpdateInstallationFailed. IsBackground stops the thread
                    // from keeping the process alive at shutdown.
                    var thread = new Thread(() => {
                        try
                        {
                            DownloadAppAsync(deviceId, installEntitledAppsResponseBody).GetAwaiter().GetResult();
                        }
                        catch (Exception e)
                        {
                            _pluginHostInvoker.LogMessage((int)LogSeverity.Error, $"\n\n{e.Message}");
                            UpdateInstallationFailed(deviceId, installEntitledAppsResponseBody.Result.L1FruPn, installEntitledAppsResponseBody.Result.ModuleFruPn);
                        }
                    })
                    { IsBackground = true };
                    thread.Start();
                    // This success reply uses a Code/Message shape, unlike the Success/Error shape
                    // of the refusals above. Callers must handle both shapes.
                    return JsonConvert.SerializeObject(new { Code = 0, Message = "Process Started" });
                }
            }
            else
            {
                return JsonConvert.SerializeObject(new { Code = 1, Message = "Something went wrong" });
            }
        }

        /// <summary>
        /// This method was not included in the GUTS for endpoint apis since is an async method is doing function calls to BE intefaces defined in the Evritra.Managers.AppProvisioningPlugin assembly
        /// </summary>
        /// <param name="deviceId">The ID of the device to which the App is provisioned</param>
        /// <param name="installEntitledAppsResponseBody">Response Body defined in InstallEntitledAppsResponseBody class</param>
        [ExcludeFromCodeCoverage]
        private async Task DownloadAppAsync(string deviceId, InstallEntitledAppsResponseBody installEntitledAppsResponseBody)
        {
            var l1FruPn = installEntitledAppsResponseBody.Result.L1FruPn;
            var moduleFruPn = installEntitledAppsResponseBody.Result.ModuleFruPn;
            var message = installEntitledAppsResponseBody.Result.Message;
            // A null FileList makes Any throw, which the thread's catch turns into an install
            // failure. An empty list records DownloadCancelled carrying the server's message and
            // sends no progress report.
            if (!installEntitledAppsResponseBody.Result.FileList.Any())
            {
                var appProgress = new AppProgress
                {
                    L1FruPn = l1FruPn,
                    ModuleFruPn = moduleFruPn,
                    Progress = 0,
                    Message = message,
                    Status = DownloadStatus.DownloadCancelled,
                    Step = AppStep.DOWNLOAD
                };
                PluginState.GetInstance().SetAppProgress(appProgress);

                return;
            }
            else
            {
                // DownloadStarted is recorded at progress 0 before the download begins, so a later
                // Install-EntitledApps for the same app sees this entry rather than a stale one.
                var appProgress = new AppProgress
                {
                    L1FruPn = l1FruPn,
                    ModuleFruPn = moduleFruPn,
                    Progress = 0,
                    Status = DownloadStatus.DownloadStarted,
                    Step = AppStep.DOWNLOAD
                };
                PluginState.GetInstance().SetAppProgress(appProgress);
                var downloadRequest = new DownloadRequest(deviceId, l1FruPn, moduleFruPn, installEntitledAppsResponseBody.Result.FileList.ToList());
                var downloadResult = await  DownloadManager.GetInstance().DownloadSoftwareAsync(downloadRequest, false);

                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, $"Download Success = {downloadResult}, Download Cancelled = {DownloadManager.GetInstance().IsCancelled()}");
                // Only a true download result moves on to installation. A false result ends the
                // run here without calling UpdateInstallationFailed.
                if (downloadResult)
                {
                    InstallApp(deviceId, installEntitledAppsResponseBody, l1FruPn, moduleFruPn);
                }
            }
        }
        /// <summary>
        /// This method was not included in the GUTS for endpoint apis since it is doing function calls to BE intefaces defined in the Evritra.Managers.AppProvisioningPlugin assembly
        /// </summary>
        /// <param name="deviceId">The ID of the device to which the App is provisioned</param>
        /// <param name="installEntitledAppsResponseBody">Response Body defined in InstallEntitledAppsResponseBody class</param>
        /// <param name="l1FruPn">An additional parameter to identify the desired device</param>
        /// <param name="moduleFruPn">An additional parameter to identify the desired device</param>
        [ExcludeFromCodeCoverage]
        private void InstallApp(string deviceId, InstallEntitledAppsResponseBody installEntitledAppsResponseBody, string l1FruPn, string moduleFruPn)
        {
            // Single throws unless exactly one file name contains ".CAB" in any case, and that
            // exception reaches the thread's catch. Example: "App.cab" gives destinationPath
            // UdcDownloadDirectory\App and sourcePath UdcDownloadDirectory\App\App.cab. The CAB is
            // thus looked for inside a folder named after itself.
            var cabfile = installEntitledAppsResponseBody.Result.FileList.Where(file => file.Name.ToUpper().Contains(".CAB")).Select(x => x.Name).Single();
            var destinationPath = Path.Combine(Constants.UdcDownloadDirectory, Path.GetFileNameWithoutExtension(cabfile));
            var sourcePath = Path.Combine(destinationPath, cabfile);
            // A CAB name that is rooted or contains ".." segments can resolve outside
            // destinationPath. Such a path is rejected before anything is extracted.
            if (!IsWithinDirectory(destinationPath, sourcePath))
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Install file path '" + sourcePath + "' is outside of '" + destinationPath + "'");
                UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                DownloadManager.GetInstance().RemoveInstallFiles(destinationPath);
                return;
            }
            try
            {
                // Extraction writes into destinationPath, so the same folder must later hold
                // install.ps1. A failure records the error and removes that folder's files.
                ExtractCabfile(destinationPath, sourcePath);
            }
            catch (Exception ex)
            {
                UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                DownloadManager.GetInstance().RemoveInstallFiles(destinationPath);
                _pluginHostInvoker.LogMessage((int)LogSeverity.Error, $"{ex?.Message}");
                return;
            }
            var installPs1File = Path.Combine(destinationPath, "install.ps1");
            // Only the top of the extracted folder is searched for install.ps1. When it is
            // missing, this path records the failure without calling RemoveInstallFiles.
            if (!File.Exists(installPs1File))
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "error retrieving install file " + installPs1File);
                UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                return;
            }

            // The per-app access level stored in PluginState chooses between the impersonated
            // launch and the direct PowerShell process below.
            var isUserAccessLevel = PluginState.GetInstance().IsEntitleAppUserAccessLevel(l1FruPn, moduleFruPn);
            string user = isUserAccessLevel ? "user" : "system";
            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "installing software under " + user + " privileges");

            // The script path is wrapped in double quotes and followed by -command "install".
            var cmdLine = Constants.PowerShellScriptCmdLineWithSecurityDisabled + " \"" + installPs1File + "\" -command \"install\"";
            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Start installation...");
            // Progress 50 marks the start of installation. This InstallStarted entry is also the
            // state that makes InstallEntitledApps refuse a second run.
            var appProgressInstall = new AppProgress
            {
                L1FruPn = l1FruPn,
                ModuleFruPn = moduleFruPn,
                Progress = 50,
                Status = InstallStatus.InstallStarted,
                Step = AppStep.INSTALL
            };
            PluginState.GetInstance().SetAppProgress(appProgressInstall);

            var installProgressPayload = new InstallProgressPayload(InstallStatus.InstallStarted, deviceId, l1FruPn, moduleFruPn, "");
            SendInstallProgressCommand(installProgressPayload);
            // Cancellation is checked only after InstallStarted has been recorded and reported. A
            // cancelled run therefore reports InstallStarted and then Error.
            if (DownloadManager.GetInstance().IsCancelled())
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Installation cancelled, aborting...");
                UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                DownloadManager.GetInstance().RemoveInstallFiles(destinationPath);
                return;
            }
            if (isUserAccessLevel)
            {
                try
                {
                    StringBuilder output;
                    // In the user branch only an exception counts as failure. The captured output
                    // is logged, but neither error text nor exit code is inspected.
                    ProcessImpersonationService.StartProcessAsCurrentUser(null, Constants.PowerShellPath + " " + cmdLine, destinationPath, false, true, out output);
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, $"Output:\n{output}");
                }
                catch (Exception ex)
                {
                    UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                    DownloadManager.GetInstance().RemoveInstallFiles(destinationPath);
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Error, $"{ex?.Message}");
                    return;
                }
            }
            else
            {
                try
                {
                    // In the system branch, standard error is read asynchronously while standard
                    // output is read to the end. This keeps one full pipe from stalling the script
                    // while the other is being drained.
                    using var installProcess = ProcessFactory.CreatePowershellProcess(Constants.PowerShellPath, cmdLine, destinationPath);
                    installProcess.Start();
                    var stdErrorRead = installProcess.StandardError.ReadToEndAsync();
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Info, installProcess.StandardOutput.ReadToEnd() ?? "");
                    installProcess.WaitForExit();
                    var stdError = stdErrorRead.Result;
                    // Any text on standard error counts as failure, even if the script exits with
                    // code 0. The exit code itself is not read in this branch.
                    if (!string.IsNullOrEmpty(stdError))
                    {
                        _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Error " + stdError);
                        UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                        DownloadManager.GetInstance().RemoveInstallFiles(destinationPath);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                    DownloadManager.GetInstance().RemoveInstallFiles(destinationPath);
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Error, $"{ex?.Message}");
                    return;
                }
            }

            // CheckInstall is reached from either branch only when no failure path returned first.
            CheckInstall(deviceId, installEntitledAppsResponseBody, l1FruPn, moduleFruPn, destinationPath);
        }
        /// <summary>
        /// This method was not included in the GUTS for endpoint apis since it is doing function calls to BE intefaces defined in the Evritra.Managers.AppProvisioningPlugin assembly
        /// </summary>
        /// <param name="deviceId">The ID of the device to which the App is provisioned</param>
        /// <param name="installEntitledAppsResponseBody">Response Body defined in InstallEntitledAppsResponseBody class</param>
        /// <param name="l1FruPn">An additional parameter to identify the desired device</param>
        /// <param name="moduleFruPn">An additional parameter to identify the desired device</param>
        /// <param name="downloadDirectory">The directory where the App will be downloaded</param>
        [ExcludeFromCodeCoverage]
        private void CheckInstall(string deviceId, InstallEntitledAppsResponseBody installEntitledAppsResponseBody, string l1FruPn, string moduleFruPn, string downloadDirectory)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Checking installation...");
            // The check script is the downloaded file whose name contains ".PS1". When there is
            // none, the install is marked failed. With two or more, SingleOrDefault throws outside
            // any try, which reaches the thread's catch.
            var checkFile = installEntitledAppsResponseBody.Result.FileList.Where(file => file.Name.ToUpper().Contains(".PS1")).Select(x => x.Name).SingleOrDefault();
            if (string.IsNullOrEmpty(checkFile))
            {
                UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                return;
            }
            // The check script is looked up in UdcDownloadDirectory itself, not in the folder the
            // CAB was extracted to. The containment test below uses that directory as its base.
            var checkFilePath = Path.Combine(Constants.UdcDownloadDirectory, checkFile);
            if (!IsWithinDirectory(Constants.UdcDownloadDirectory, checkFilePath))
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Install check file path '" + checkFilePath + "' is outside of the download directory");
                UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                DownloadManager.GetInstance().RemoveInstallFiles(downloadDirectory);
                return;
            }
            if (!File.Exists(checkFilePath))
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Error retrieving install check file '" + checkFilePath + "'");
                UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
                return;
            }
            var cmdLine = Constants.PowerShellScriptCmdLineWithSecurityDisabled + " \"" + checkFilePath + "\"";
            try
            {
                using var checkProcess = ProcessFactory.CreatePowershellProcess(Constants.PowerShellPath, cmdLine, downloadDirectory);
                checkProcess.Start();
                var output = checkProcess.StandardOutput.ReadToEnd();
                checkProcess.WaitForExit();
                // Exit code 0 records InstallComplete at progress 100. Any other code records
                // Error, leaving Progress at its default. In both cases the report is sent before
                // PluginState is updated.
                if (checkProcess.ExitCode != 0)
                {
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Not Installed: " + output);
                    var installProgressPayload = new InstallProgressPayload(InstallStatus.Error, deviceId, l1FruPn, moduleFruPn, "");
                    SendInstallProgressCommand(installProgressPayload);
                    var appProgressFinal = new AppProgress
                    {
                        L1FruPn = l1FruPn,
                        ModuleFruPn = moduleFruPn,
                        Status = InstallStatus.Error,
                        Step = AppStep.INSTALL
                    };
                    PluginState.GetInstance().SetAppProgress(appProgressFinal);
                }
                else
                {
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Installation successful:" + output);
                    var installProgressPayload = new InstallProgressPayload(InstallStatus.InstallComplete, deviceId, l1FruPn, moduleFruPn, "");
                    SendInstallProgressCommand(installProgressPayload);
                    var appProgressFinal = new AppProgress
                    {
                        L1FruPn = l1FruPn,
                        ModuleFruPn = moduleFruPn,
                        Progress = 100,
                        Status = InstallStatus.InstallComplete,
                        Step = AppStep.INSTALL
                    };
                    PluginState.GetInstance().SetAppProgress(appProgressFinal);
                }
            }
            catch (Exception e)
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "CheckInstall failed! Exception: " + e.Message + ".");
                UpdateInstallationFailed(deviceId, l1FruPn, moduleFruPn);
            }
            // Cleanup runs after either exit-code outcome and after a caught exception. The early
            // returns for a missing or absent check file skip it.
            DownloadManager.GetInstance().RemoveInstallFiles(downloadDirectory);
        }

        /// <summary>
        /// Records INSTALL/Error at progress 0 and then reports Error to the endpoint. The thread's
        /// catch also uses it for failures in the download phase.
        /// </summary>
        public void UpdateInstallationFailed(string deviceId, string l1FruPn, string moduleFruPn)
        {
            var appProgress = new AppProgress
            {
                L1FruPn = l1FruPn,
                ModuleFruPn = moduleFruPn,
                Progress = 0,
                Status = InstallStatus.Error,
                Step = AppStep.INSTALL
            };
            PluginState.GetInstance().SetAppProgress(appProgress);

            var installProgressPayload = new InstallProgressPayload(InstallStatus.Error, deviceId, l1FruPn, moduleFruPn, "");
            SendInstallProgressCommand(installProgressPayload);
        }
        /// <param name="installProgressPayload">The installProgressPayload object defined in the InstallProgressPayload file</param>
        public void SendInstallProgressCommand(InstallProgressPayload installProgressPayload)
        {
            // A fresh handler is built for each report. Passing true selects ExecuteCommand's
            // silent send, and its return value is discarded.
            var installProgressHandler = new InstallProgressHandler(_pluginHostInvoker);
            installProgressHandler.ExecuteCommand(installProgressPayload, true);
        }
        /// <summary>
        /// This method is being tested within the EvritraCommonUtilities package and apis to EMMA drivers which are not allowed in cloud pipelines
        /// </summary>
        /// <param name="destinationPath">The current us + destination path the cabfile is located</param>
        /// <param name="sourcePath">The source CabFile path URL</param>
        [ExcludeFromCodeCoverage]
        private void ExtractCabfile(string destinationPath, string sourcePath)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, $"Extracting files from '{sourcePath}'...");
            // Expands the CAB at sourcePath into destinationPath. Its exceptions propagate to
            // InstallApp's catch.
            new CabExtractor(sourcePath, destinationPath).ExtractCabFile();
            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Files sucessfully extracted.");
        }

        /// <summary>
        /// Both paths are made absolute and compared case-insensitively, with a separator forced
        /// onto the base. Example: base D:\d\App becomes D:\d\App\, so D:\d\App\App.cab passes
        /// while D:\d\AppX\a.cab fails. An empty base means the current directory.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            var basePath = string.IsNullOrEmpty(baseDirectory) ? Directory.GetCurrentDirectory() : Path.GetFullPath(baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
