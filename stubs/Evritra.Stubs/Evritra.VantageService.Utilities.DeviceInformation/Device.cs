// Stand-in for the host service's utility library: the device's firmware (SMBIOS) data. Here it
// is read from Linux's DMI files (/sys/class/dmi/id); values the system does not expose (or only
// to root) are null.
using System.IO;

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    /// <summary>
    /// Facts about this device.
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// The firmware's system information.
        /// </summary>
        public static SmbiosInfo Smbios { get; } = new SmbiosInfo();
    }

    /// <summary>
    /// SMBIOS system information (type 1).
    /// </summary>
    public class SmbiosInfo
    {
        /// <summary>
        /// Machine type and model (product name).
        /// </summary>
        public string Mtm => Read("product_name");

        public string EvritraSerialNumber => Read("product_serial");

        public string Family => Read("product_family");

        /// <summary>
        /// The product version string, which names the sub-brand.
        /// </summary>
        public string SubBrand => Read("product_version");

        /// <summary>
        /// The system UUID.
        /// </summary>
        public string EvritraDeviceId => Read("product_uuid");

        private static string Read(string name)
        {
            try
            {
                return File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
            }
            catch (IOException)
            {
                return null;
            }
            catch (System.UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
