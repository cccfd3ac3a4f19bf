/*
 * Requests app redemption codes from UDC and returns its response with the license key decrypted.
 * A key pair is made once per handler: its public key travels in the request so the license comes
 * back encrypted for it, and the private key decrypts that license afterwards. Responses that are
 * empty, unsuccessful or shaped differently are returned untouched.
 */
using FluentValidation.Results;
using Evritra.AppProvisioningPlugin.Cryptography;
using Evritra.AppProvisioningPlugin.Extensions;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.Validations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    public class GetAppsRedemptionCodesHandler : BaseHandler
    {
        /// <summary>
        /// The same key pair serves every command this handler instance handles.
        /// </summary>
        private readonly EccKeys eccKeys;

        public GetAppsRedemptionCodesHandler(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
            eccKeys = new EccKeys();
        }

        public override string HandleCommand(string data)
        {

            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, $"Executing command: Get-AppsRedemptionCodes ...");

            var payload = new GetAppsRedemptionCodesPayload(data, eccKeys.PublicKey);

            var validator = new GetAppsRedemptionCodesParametersValidator();
            ValidationResult validationResult = validator.Validate(payload.Parameters);

            if (!validationResult.IsValid)
            {
                return JsonConvert.SerializeObject(validationResult.Errors);
            }

            var relativeUrl = $"/mp/udc/v2/requestRedemptionCode?deviceId={payload.Parameters.DeviceId}";
            var commandResult = SendInvokeCommand(relativeUrl, payload.ToString());

            return DecryptLicenseKeyAndReplaceResult(eccKeys.PrivateKey, commandResult);
        }

        /// <summary>
        /// Works on a parsed copy of the response, rewriting only licenseKey and redemptionUrl
        /// under the redemption info path, and re-serializes it without indentation.
        /// </summary>
        public string DecryptLicenseKeyAndReplaceResult(string privateKey, string commandResult)
        {
            if (string.IsNullOrEmpty(commandResult)) return commandResult;
            // Sanitizing first turns escaped, string-embedded JSON into nested objects, so the
            // dotted paths below can reach into the response body.
            var jsonObj = (JObject)JsonConvert.DeserializeObject(commandResult.GetSanitizedUdcResponse());

            // validate UDC call was successful and has expected structure
            try
            {
                var isSuccess = jsonObj.SelectToken("isSuccess");
                var statusCode = jsonObj.SelectToken($"cppCliMessage.response.data.responseBody.result.code");
                // For example, isSuccess true with result code 0 goes on to decryption, while a
                // missing isSuccess, isSuccess false or code 1 returns the raw text.
                if (isSuccess == null || isSuccess.ToString(Newtonsoft.Json.Formatting.None) == "false" || statusCode == null || statusCode.ToString(Newtonsoft.Json.Formatting.None) == "1")
                {
                    return commandResult;
                }
            }
            catch
            {
                return commandResult;
            }

            var tokenLicenceKey = jsonObj.SelectToken($"cppCliMessage.response.data.responseBody.result.redemptionInfo.licenseKey");
            // Serializing a string token yields it wrapped in quotes, which are stripped; a
            // missing key becomes empty, which GetPlainTextLicense returns unchanged.
            var licenseKeyStr = tokenLicenceKey == null ? string.Empty : tokenLicenceKey.ToString(Newtonsoft.Json.Formatting.None).Replace("\"", "");
            var tokenRedemptionUrl = jsonObj.SelectToken($"cppCliMessage.response.data.responseBody.result.redemptionInfo.redemptionUrl");
            var redemptionUrl = tokenRedemptionUrl == null ? string.Empty : tokenRedemptionUrl.ToString(Newtonsoft.Json.Formatting.None).Replace("\"", "");

            var plainTextStr = AppProvisioningAgent.GetPlainTextLicense(licenseKeyStr, privateKey);
            // The plain-text key is spliced into the redemption URL wherever the placeholder token
            // appears.
            var modifiedRedemptionUrl = redemptionUrl.Replace("MyPlaceHolder4ActivationKey", plainTextStr);

            var decryptedLicense = JToken.FromObject(plainTextStr);
            var decryptedRedemptionUrl = JToken.FromObject(modifiedRedemptionUrl);

            // Fields are replaced only where they exist, so a response lacking one keeps its
            // shape.
            if (jsonObj.SelectToken($"cppCliMessage.response.data.responseBody.result.redemptionInfo.licenseKey") != null)
            {
                jsonObj.SelectToken($"cppCliMessage.response.data.responseBody.result.redemptionInfo.licenseKey").Replace(decryptedLicense);
            }

            if (jsonObj.SelectToken($"cppCliMessage.response.data.responseBody.result.redemptionInfo.redemptionUrl") != null)
            {
                jsonObj.SelectToken($"cppCliMessage.response.data.responseBody.result.redemptionInfo.redemptionUrl").Replace(decryptedRedemptionUrl);
            }

            return jsonObj.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
