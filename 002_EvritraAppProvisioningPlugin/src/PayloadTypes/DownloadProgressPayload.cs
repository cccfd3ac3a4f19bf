/*
 * Creates downloadProgress messages either from live download values or by deserializing parameter
 * JSON. Both constructors fix Type, and the base ToString strips deviceId when the message is
 * written.
 */
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Evritra.AppProvisioningPlugin.PayloadTypes
{
    public class DownloadProgressPayload : BasePayload<DownloadProgressParameters>
    {
        /// <summary>
        /// Builds a progress report from live values; CustDeviceDate is stamped with the device's
        /// current local time and its UTC offset.
        /// </summary>
        public DownloadProgressPayload(int downloadStatus, string deviceId, string filename, string l1FruPn, string moduleFruPn, int progress, string message = "")
        {
            Type = "downloadProgress";
            // The invariant culture keeps digits and separators fixed whatever the device locale,
            // and the T is copied literally. A device at UTC+8 gives, for example,
            // 2000-01-02T03:04:05+08:00, which is the form the custDeviceDate rule in
            // InstallProgressParametersValidator accepts. The download status is stored as Action.
            Parameters = new DownloadProgressParameters
            {
                Action = downloadStatus,
                CustDeviceDate = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture),
                DeviceId = deviceId,
                FileName = filename,
                L1FruPn = l1FruPn,
                ModuleFruPn = moduleFruPn,
                Message = message,
                Progress = progress
            };
        }

        public DownloadProgressPayload(string parametersJson)
        {
            Type = "downloadProgress";
            Parameters = JsonConvert.DeserializeObject<DownloadProgressParameters>(parametersJson);
        }
    }
}
