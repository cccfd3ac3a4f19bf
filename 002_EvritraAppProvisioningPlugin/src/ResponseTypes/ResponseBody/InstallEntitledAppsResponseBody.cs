/*
 * Json.NET shapes for the install reply: a type plus a result naming the app and module part
 * numbers and the files to fetch, each with a name, CRC, size and download URL.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.AppProvisioningPlugin.ResponseTypes.ResponseBody
{
    public class InstallEntitledAppsResponseBody
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("result")]
        public InstallEntitledAppsResult Result { get; set; }
    }

    public class InstallEntitledAppsResult
    {
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("l1FruPn")]
        public string L1FruPn { get; set; }
        [JsonProperty("moduleFruPn")]
        public string ModuleFruPn { get; set; }
        [JsonProperty("fileList")]
        public IEnumerable<UdcFile> FileList { get; set; }
    }

    public class UdcFile
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Kept as text; this type computes and compares no checksum.
        /// </summary>
        [JsonProperty("crc")]
        public string Crc { get; set; }
        /// <summary>
        /// Because this is an int, a size above 2147483647 makes deserialization throw instead of
        /// yielding a value.
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }
    }
}
