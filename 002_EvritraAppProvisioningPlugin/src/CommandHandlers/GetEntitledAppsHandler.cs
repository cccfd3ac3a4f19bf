/*
 * Runs the Get-EntitledApps command: it validates the device parameters, asks the entitlement
 * endpoint for the device's software list, then reworks the JSON reply in stages before returning
 * it. The reply first gets its licence keys decrypted, then gets an install status from a
 * per-module PowerShell script, which is downloaded first when absent. The final text is also
 * loaded into the shared PluginState singleton. Each stage parses the reply again and leaves it as
 * it was unless the isSuccess and result.code gate passes.
 */
using Evritra.AppProvisioningPlugin.Models;
using Evritra.AppProvisioningPlugin.Cryptography;
using Evritra.AppProvisioningPlugin.Extensions;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.ResponseTypes.ResponseBody;
using Evritra.AppProvisioningPlugin.Validations;
using Evritra.Common.Utilities.Process;
using Evritra.Managers.AppProvisioningPlugin;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    public class GetEntitledAppsHandler : BaseHandler
    {
        /// <summary>
        /// One key pair per handler: its public half travels in every request payload, and its
        /// private half decrypts the licence keys that come back.
        /// </summary>
        private readonly EccKeys eccKeys;

        public GetEntitledAppsHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
            eccKeys = new EccKeys();
        }

        public override string HandleCommand(string data)
        {
            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Executing command: Get-EntitledApps ...");

            // Besides the raw command data, the payload carries the public key and the UdcVersion
            // held in shared plugin state.
            var payload = new GetEntitledAppsPayload(data, eccKeys.PublicKey, PluginState.GetInstance().UdcVersion);
            var validator = new GetEntitledAppsParametersValidator();

            var validationResult = validator.Validate(payload.Parameters);
            if (!validationResult.IsValid)
            {
                // On invalid parameters no request is sent and the caller gets the serialized
                // error list instead of an endpoint reply.
                return Newtonsoft.Json.JsonConvert.SerializeObject(validationResult.Errors);
            }

            var endpoint = $"/mp/udc/v2/entitlement?deviceId={payload.Parameters.DeviceId}";
            var result = SendInvokeCommand(endpoint, payload.ToString(), false);
            // Order matters: decryption runs first, so the redemption URLs are complete before the
            // install check and the state save see the reply.
            var decryptedResult = DecryptLicenseKeyAndReplaceResult(eccKeys.PrivateKey, result);
            var preparedResult = CheckSoftwareInstallAndAppendResult(decryptedResult, payload.Parameters.DeviceId);

            // PluginState therefore stores plain licence keys and the status fields added by the
            // install check.
            SaveUserAccessLevelApps(preparedResult);

            return preparedResult;
        }

        private void SaveUserAccessLevelApps(string commandResult)
        {
            if (string.IsNullOrEmpty(commandResult))
            {
                return;
            }

            var jsonObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(commandResult.GetSanitizedUdcResponse());
            try
            {
                var isSuccess = jsonObject.SelectToken("isSuccess");
                var resultCode = jsonObject.SelectToken("cppCliMessage.response.data.responseBody.result.code");
                // Comparisons use compact JSON text, so a boolean false or a numeric 1 stops
                // processing, as does a missing isSuccess or result.code.
                if (isSuccess == null || isSuccess.ToString(Newtonsoft.Json.Formatting.None) == "false" || resultCode == null || resultCode.ToString(Newtonsoft.Json.Formatting.None) == "1")
                {
                    return;
                }
            }
            catch
            {
                return;
            }

            // The body is taken from the unsanitized commandResult, while the gate above read the
            // sanitized text.
            var result = ((JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(commandResult)).SelectToken("cppCliMessage.response.data.responseBody");

            var userAccessLevelApps =
                Newtonsoft.Json.JsonConvert.DeserializeObject<GetEntitledAppsResponseBody>(result == null
                    ? string.Empty
                    : result.ToString(Newtonsoft.Json.Formatting.None));

            PluginState.GetInstance().LoadUserAccessLevelApps(userAccessLevelApps);
        }

        public string DecryptLicenseKeyAndReplaceResult(string privateKey, string commandResult)
        {
            if (string.IsNullOrEmpty(commandResult))
            {
                return commandResult;
            }

            var jsonObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(commandResult.GetSanitizedUdcResponse());
            try
            {
                var isSuccess = jsonObject.SelectToken("isSuccess");
                // Same gate as the other stages; on any failure the original unsanitized string is
                // returned unchanged.
                var resultCode = jsonObject.SelectToken("cppCliMessage.response.data.responseBody.result.code");
                if (isSuccess == null || isSuccess.ToString(Newtonsoft.Json.Formatting.None) == "false" || resultCode == null || resultCode.ToString(Newtonsoft.Json.Formatting.None) == "1")
                {
                    return commandResult;
                }
            }
            catch
            {
                return commandResult;
            }

            var apps = jsonObject.SelectToken("cppCliMessage.response.data.responseBody.result.swList");
            // A missing swList gives no iterations, but the sanitized, re-serialized JSON is still
            // returned rather than the input.
            foreach (var app in apps == null ? new JToken[0] : apps.ToArray())
            {
                // Only the first module of each app is decrypted; a missing key is passed on as an
                // empty string.
                var encryptedKey = app.SelectToken("moduleList[0].licenseKey");
                var licenseKey = AppProvisioningAgent.GetPlainTextLicense(encryptedKey == null
                    ? string.Empty
                    : encryptedKey.ToString(), privateKey);
                var licenseKeyToken = JToken.FromObject(licenseKey);

                // The token is written back only if it exists, so a missing key is never added to
                // the app.
                if (app.SelectToken("moduleList[0].licenseKey") != null)
                {
                    app.SelectToken("moduleList[0].licenseKey").Replace(licenseKeyToken);
                }

                var redemptionUrl = app.SelectToken("moduleList[0].redemptionUrl");
                // Quotes from the compact JSON text are stripped, then the placeholder is swapped:
                // "a?k=MyPlaceHolder4ActivationKey" with licence "ABC" becomes "a?k=ABC".
                var newRedemptionUrl =
                    ((redemptionUrl == null ? string.Empty : redemptionUrl.ToString(Newtonsoft.Json.Formatting.None))
                        .Replace("\"", "")).Replace("MyPlaceHolder4ActivationKey", licenseKey);

                var newRedemptionUrlToken = JToken.FromObject(newRedemptionUrl);
                if (app.SelectToken("moduleList[0].redemptionUrl") != null)
                {
                    app.SelectToken("moduleList[0].redemptionUrl").Replace(newRedemptionUrlToken);
                }
            }
            return jsonObject.ToString(Newtonsoft.Json.Formatting.None);
        }

        public string CheckSoftwareInstallAndAppendResult(string commandResult, string deviceId)
        {
            if (string.IsNullOrEmpty(commandResult))
            {
                return commandResult;
            }

            var jsonObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(commandResult.GetSanitizedUdcResponse());
            try
            {
                var isSuccess = jsonObject.SelectToken("isSuccess");
                var resultCode = jsonObject.SelectToken("cppCliMessage.response.data.responseBody.result.code");
                if (isSuccess == null || isSuccess.ToString(Newtonsoft.Json.Formatting.None) == "false" || resultCode == null || resultCode.ToString(Newtonsoft.Json.Formatting.None) == "1")
                {
                    return commandResult;
                }
            }
            catch
            {
                return commandResult;
            }

            var apps = jsonObject.SelectToken("cppCliMessage.response.data.responseBody.result.swList");
            foreach (var app in apps == null ? new JToken[0] : apps.ToArray())
            {
                var downloadFrom = app.SelectToken("moduleList[0].downloadFrom");
                // Only apps whose first module comes from "evritra" (any case) get a status field;
                // every other app is left untouched.
                if (downloadFrom != null && downloadFrom.ToString(Newtonsoft.Json.Formatting.None).Replace("\"", "").Equals("evritra", StringComparison.OrdinalIgnoreCase))
                {
                    var installed = false;
                    var moduleName = (app.SelectToken("moduleList[0].moduleName") == null ? string.Empty : app.SelectToken("moduleList[0].moduleName").ToString(Newtonsoft.Json.Formatting.None)).Replace("\"", "");
                    // A module named "Foo" maps to Foo.PS1 inside CheckInstallDirectory.
                    var scriptFilePath = Path.Combine(Constants.CheckInstallDirectory, moduleName + ".PS1");
                    // A module name with parent-directory segments could resolve outside the
                    // directory, so such apps are marked not installed without running anything.
                    if (!IsInsideDirectory(Constants.CheckInstallDirectory, scriptFilePath))
                    {
                        _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Check install script path is outside the check install directory for module: " + moduleName);
                        app["status"] = "not installed";
                        continue;
                    }
                    // A failed download is only logged, and the script is still run below; any
                    // failure there leaves installed false.
                    if (!File.Exists(scriptFilePath))
                    {
                        var l1FruPn = (app.SelectToken("l1FruPn") == null ? string.Empty : app.SelectToken("l1FruPn").ToString(Newtonsoft.Json.Formatting.None)).Replace("\"", "");
                        var moduleFruPn = (app.SelectToken("moduleList[0].moduleFruPn") == null ? string.Empty : app.SelectToken("moduleList[0].moduleFruPn").ToString(Newtonsoft.Json.Formatting.None)).Replace("\"", "");
                        try
                        {
                            DownloadCheckInstallFileForSoftware(deviceId, l1FruPn, moduleFruPn);
                        }
                        catch (Exception ex)
                        {
                            _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Exception during download check install. " + ex.Message);
                        }
                    }
                    try
                    {
                        //disable security policies and execute
                        string cmdLine = $"{Constants.PowerShellScriptCmdLineWithSecurityDisabled} \"{scriptFilePath}\"";
                        using var process = ProcessFactory.CreatePowershellProcess(Constants.PowerShellPath, cmdLine, Constants.CheckInstallDirectory);
                        process.Start();
                        // Standard output is read to the end before waiting, so a child that fills
                        // its output pipe cannot block WaitForExit.
                        process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        // Exit code 0 is the only result counted as installed.
                        installed = process.ExitCode == 0;
                    }
                    catch (Exception ex)
                    {
                        _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Exception while trying to execute check install " + ex.Message);
                    }
                    app["status"] = installed ? "installed" : "not installed";
                }
            }

            return jsonObject.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            try
            {
                // Both paths are made absolute, so relative segments are resolved before the
                // prefix test; an empty base means the current directory.
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
                // The trailing separator keeps "C:\Check" from matching "C:\CheckOther\x.PS1".
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                // The prefix test ignores case; a path that cannot be resolved raises an
                // exception, which yields false.
                return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path error counts as outside, so the caller never runs the script.
                return false;
            }
        }

        /// <summary>
        /// Exceptions here are not caught; they reach the install check, which logs them.
        /// </summary>
        private void DownloadCheckInstallFileForSoftware(string deviceId, string l1FruPn, string moduleFruPn)
        {
            var payload = new InstallEntitledAppsPayload(deviceId, l1FruPn, moduleFruPn);
            var relativeUrl = $"/mp/udc/v2/downloadRequest?deviceId={deviceId}";
            var result = SendInvokeCommand(relativeUrl, payload.ToString(), false);
            result = result == null ? string.Empty : result;
            var sanitized = result.GetSanitizedUdcResponse();
            // A null result turns into an empty JObject, and a null sanitized string does the
            // same.
            var body = sanitized == null ? new JObject() : (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(sanitized);
            var responseBodyToken = body.SelectToken("cppCliMessage.response.data.responseBody");
            var installEntitledAppsResponseBody = Newtonsoft.Json.JsonConvert.DeserializeObject<InstallEntitledAppsResponseBody>(responseBodyToken == null ? string.Empty : responseBodyToken.ToString(Newtonsoft.Json.Formatting.None));
            var downloadRequest =
                new DownloadRequest(deviceId, l1FruPn, moduleFruPn,
                    installEntitledAppsResponseBody.Result.FileList.ToList());
            var downloadManager = DownloadManager.GetInstance();
            // The wait blocks until the download task ends, so the script file is in place before
            // the install check runs it.
            downloadManager.DownloadSoftwareAsync(downloadRequest, true).Wait();
        }
    }
}
