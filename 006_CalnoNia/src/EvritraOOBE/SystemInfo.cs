/*
 * Collects device and locale details into a singleton that is created on first use, once per
 * process. Country comes from the OOBE registry, which is seeded from the user's GEO setting, or
 * else from the current region. Locale and location come from the current culture and the Windows
 * geo calls, and the version comes from the executing assembly. Hardware identity comes from six
 * cached OOBE registry values when all of them are present. Otherwise it is gathered from
 * machine-info registry values and SMBIOS data and, by default, written back as that cache. The
 * constructor swallows every exception, so any property may be left null.
 */
using System;
using System.Globalization;
using System.Reflection;
using CalnoNia.Shared;
using CalnoNia.EvritraOOBE;
using Evritra.VantageService.Utilities.DeviceInformation;

namespace CalnoNia.EvritraOOBE
{
    public class SystemInfo
    {
        #region Data Members

        private const byte NULL = 0;
        private static readonly object MLock = new object();
        /// <summary>
        /// The single shared instance; it is assigned only inside GetInstance, while it is still
        /// null.
        /// </summary>
        private static SystemInfo mInstance = null;
        #endregion Data Members

        #region Constructor

        /// <summary>
        /// saveInRegistry controls whether freshly gathered hardware data is written to the OOBE
        /// registry cache. GetInstance uses the default of true.
        /// </summary>
        private SystemInfo(bool saveInRegistry = true)
        {
            try
            {
                // Starting from null means each hardware field is either set from a source below
                // or stays null.
                ModelNumber = null;
                SerialNumber = null;
                Brand = null;
                Subbrand = null;
                Family = null;
                DeviceId = null;

                string countryCode = ReadCountryFromRegistry();
                // An empty registry country falls back to the current region's two-letter code,
                // for example "US".
                if (string.IsNullOrEmpty(countryCode))
                {
                    countryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                    Logger.Info("Read country from RegionInfo: " + countryCode);
                }
                Country = countryCode;
                // Two-letter language code, for example "en" for an English culture.
                Locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

                Location = SafeNativeMethods.GetLocationFriendlyName();
                LocationGeoId = SafeNativeMethods.GetLocationGeoIDToString();
                var oobeAssembly = Assembly.GetExecutingAssembly();
                OobeVersion = oobeAssembly != null ? oobeAssembly.GetName().Version.ToString() : string.Empty;
                Os = "Windows 10";

                // A true result means all six cached values were found and already assigned. No
                // other source is read then, and nothing is saved.
                if (!ReadInfoFromRegistry())
                {
                    string mtm = null;
                    string brand = null;
                    string family = null;
                    string serial = null;
                    mtm = RegistryAccessEx.ReadRegistryFromMachineInfo("MTM");
                    serial = RegistryAccessEx.ReadRegistryFromMachineInfo("SerialNumber");
                    family = RegistryAccessEx.ReadRegistryFromMachineInfo("Version");
                    brand = RegistryAccessEx.ReadRegistryFromMachineInfo("BrandName");
                    string subbrand = string.Empty;
                    // Subbrand is the first space-separated word of the version string; for
                    // example, "Alpha Beta 5" gives "Alpha".
                    if (family != null)
                    {
                        // Only care about the first version item
                        subbrand = family.Split(' ')[0];
                    }

                    // Brand is not part of this check. If the model, serial, family or subbrand is
                    // missing, all four are replaced from SMBIOS together, while brand keeps its
                    // machine-info value.
                    if (string.IsNullOrEmpty(mtm) || string.IsNullOrEmpty(serial) || string.IsNullOrEmpty(family) || string.IsNullOrEmpty(subbrand))
                    {
                        mtm = Device.Smbios.Mtm;
                        serial = Device.Smbios.EvritraSerialNumber;
                        family = Device.Smbios.Family;

                        subbrand = Device.Smbios.SubBrand;
                    }

                    // Only non-empty values overwrite a field. A field that both sources leave
                    // empty keeps whatever ReadInfoFromRegistry assigned, which may be a partial
                    // cached value or null.
                    if (!string.IsNullOrEmpty(mtm)) ModelNumber = mtm;
                    if (!string.IsNullOrEmpty(serial)) SerialNumber = serial;
                    if (!string.IsNullOrEmpty(brand)) Brand = brand;
                    if (!string.IsNullOrEmpty(subbrand)) Subbrand = subbrand;
                    if (!string.IsNullOrEmpty(family)) Family = family;

                    // On this path the device ID always comes from SMBIOS, whatever the other
                    // sources supplied.
                    DeviceId = Device.Smbios.EvritraDeviceId;

                    // All six values are passed to the registry, null ones included.
                    if (saveInRegistry)
                        SaveInfoToRegistry();
                }
            }
            catch
            {
            }
        }
        #endregion Constructor

        #region Properties
        public string ModelNumber { get; private set; }

        public string SerialNumber { get; private set; }

        public string Brand { get; private set; }

        public string Family { get; private set; }

        public string Subbrand { get; private set; }

        public string Os { get; private set; }

        public string Locale { get; private set; }

        public string Country { get; private set; }

        public string Location { get; private set; }

        public string LocationGeoId { get; private set; }

        public string DeviceId { get; private set; }

        public string OobeVersion { get; private set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>SystemInfo.</returns>
        public static SystemInfo GetInstance()
        {
            // Double-checked locking: the lock is taken only while no instance exists. The second
            // check stops a thread that waited on the lock from building a second instance.
            if (mInstance == null)
            {
                lock (MLock)
                {
                    if (mInstance == null)
                    {
                        mInstance = new SystemInfo();
                    }
                }
            }
            return mInstance;
        }
        #endregion

        public static string ReadAndSaveCountryToOobeRegistry()
        {
            // The first call seeds OobeCountry from the user's GEO setting, and later calls return
            // the stored value. The fallback value is written even when it is empty.
            string countryCode = RegistryAccessEx.ReadRegistryValueFromOOBESys("OobeCountry");
            Logger.Info("Read country from OOBE registry: " + countryCode);

            if (string.IsNullOrEmpty(countryCode))
            {
                countryCode = RegistryAccessEx.ReadRegistryValueString("Control Panel\\International\\GEO", "Name", false);
                Logger.Info("Read country from system registry: " + countryCode);

                RegistryAccessEx.SetRegistryValueInOOBESys("OobeCountry", countryCode);
            }
            return countryCode;
        }

        #region Private method

        private bool SaveInfoToRegistry()
        {
            // The key order must match ReadInfoFromRegistry, which maps the results back to
            // properties by position.
            return RegistryAccessEx.SetRegistryValueInOOBESys(
                new string[] { "MTM", "Brand", "Subbrand", "Family", "Serial", "SystemID", },
                new string[] { ModelNumber, Brand, Subbrand, Family, SerialNumber, DeviceId });
        }

        private bool ReadInfoFromRegistry()
        {
            string[] infos = RegistryAccessEx.ReadRegistryValueFromOOBESys(new string[] { "MTM", "Brand", "Subbrand", "Family", "Serial", "SystemID" });
            // Values are mapped by position, so a shorter array leaves the trailing fields
            // unchanged. The method returns true only when all six fields are non-empty.
            if (infos != null)
            {
                if (infos.Length > 0) ModelNumber = infos[0];
                if (infos.Length > 1) Brand = infos[1];
                if (infos.Length > 2) Subbrand = infos[2];
                if (infos.Length > 3) Family = infos[3];
                if (infos.Length > 4) SerialNumber = infos[4];
                if (infos.Length > 5) DeviceId = infos[5];
            }
            return !string.IsNullOrEmpty(ModelNumber) && !string.IsNullOrEmpty(Brand) &&
                !string.IsNullOrEmpty(Subbrand) && !string.IsNullOrEmpty(Family) &&
                !string.IsNullOrEmpty(SerialNumber) && !string.IsNullOrEmpty(DeviceId);
        }

        private string ReadCountryFromRegistry()
        {
            return ReadAndSaveCountryToOobeRegistry();
        }

        private bool IsIdeaPad(byte brandType, byte enclosureType)
        {
            return (brandType == 0x3 && enclosureType == 0x2);
        }

        #endregion
    }
}
