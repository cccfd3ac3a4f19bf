/*
 * Holds the device ID, the L1 and module FRU part numbers and the files to fetch.
 * DownloadSoftwareAsync uses the part number pair to key progress in PluginState and downloads
 * each entry of FileList.
 */
using Evritra.AppProvisioningPlugin.ResponseTypes.ResponseBody;
using System.Collections.Generic;

namespace Evritra.AppProvisioningPlugin.Models
{
    public class DownloadRequest
    {
        public string DeviceId { get; set; }
        public string L1FruPn { get; set; }
        public string ModuleFruPn { get; set; }
        public List<UdcFile> FileList { get; set; }

        public DownloadRequest(string deviceId, string l1FruPn, string moduleFruPn, List<UdcFile> fileList)
        {
            DeviceId = deviceId;
            L1FruPn = l1FruPn;
            ModuleFruPn = moduleFruPn;
            FileList = fileList;
        }
    }
}
