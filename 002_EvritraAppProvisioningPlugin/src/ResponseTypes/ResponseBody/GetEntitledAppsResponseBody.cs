/*
 * Json.NET shapes for the entitled-apps reply. An envelope holds type and result; the result
 * carries a status code and message, entitlement flags and a list of apps, and each app has its
 * own list of downloadable modules.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.AppProvisioningPlugin.ResponseTypes.ResponseBody
{
    public class GetEntitledAppsResponseBody
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("result")]
        public GetEntitledAppsResult Result { get; set; }
    }

    /// <summary>
    /// Fields missing from the JSON keep their defaults of 0, false or null, so an absent
    /// hasEntitlement reads the same as false.
    /// </summary>
    public class GetEntitledAppsResult
    {
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("snType")]
        public int SnType { get; set; }
        [JsonProperty("hasEntitlement")]
        public bool HasEntitlement { get; set; }
        [JsonProperty("hasPreinstallSw")]
        public bool HasPreinstallSw { get; set; }
        /// <summary>
        /// Elements are untyped: Json.NET yields JObject or JArray for structured tags and
        /// primitive values otherwise.
        /// </summary>
        [JsonProperty("campaignTags")]
        public IEnumerable<object> CampaignTags { get; set; }
        [JsonProperty("swList")]
        public IEnumerable<EntitledAppResponse> SwList { get; set; }
        /// <summary>
        /// This count is deserialized independently of swList; nothing here checks that it equals
        /// the list's length.
        /// </summary>
        [JsonProperty("swCount")]
        public int SwCount { get; set; }
    }

    public class EntitledAppResponse
    {
        [JsonProperty("l1FruPn")]
        public string L1FruPn { get; set; }
        [JsonProperty("partNum")]
        public string PartNum { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("preinstallSw")]
        public bool PreinstallSw { get; set; }
        [JsonProperty("campaignTags")]
        public IEnumerable<object> CampaignTags { get; set; }
        /// <summary>
        /// This is null when the JSON omits moduleList, so callers iterating it need a null check.
        /// </summary>
        [JsonProperty("moduleList")]
        public IEnumerable<ModuleListResponse> ModuleList { get; set; }
        [JsonProperty("allowLinkLid")]
        public bool AllowLinkLid { get; set; }
    }

    public class ModuleListResponse
    {
        [JsonProperty("moduleFruPn")]
        public string ModuleFruPn { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("accessLevel")]
        public string AccessLevel { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        /// <summary>
        /// Kept as a string, so the JSON may carry either a number or text here; this type does no
        /// numeric parsing.
        /// </summary>
        [JsonProperty("size")]
        public string Size { get; set; }
        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }
        [JsonProperty("downloadFrom")]
        public string DownloadFrom { get; set; }
        [JsonProperty("licenseKey")]
        public string LicenseKey { get; set; }
        [JsonProperty("redemptionUrl")]
        public string RedemptionUrl { get; set; }
        [JsonProperty("licenseAgreementUrl")]
        public string LicenseAgreementUrl { get; set; }
        [JsonProperty("swHomePageUrl")]
        public string SwHomePageUrl { get; set; }
    }
}
