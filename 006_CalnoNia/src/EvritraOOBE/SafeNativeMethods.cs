/*
 * Wraps kernel32 calls that read the raw SMBIOS firmware table and the user's nation-level
 * geographic location. The table read uses two calls. The first, with a null buffer, asks for the
 * size; unmanaged memory is then allocated, the second call fills it, and the data is copied into
 * a managed array without its first 8 bytes. The geo lookups get the user's nation GeoID and turn
 * it into a friendly name in the user's default locale. The string helpers return empty text when
 * an exception occurs.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CalnoNia.Shared;

namespace CalnoNia.EvritraOOBE
{
    internal static class SafeNativeMethods
    {
        #region public methods
        /// <summary>
        /// Gets the SMBios table.
        /// </summary>
        /// <returns>SMBios byte array, or null on failure</returns>
        public static byte[] GetSMBiosTable()
        {
            byte[] retArray = null;
            IntPtr ptrBuff = default(IntPtr);
            try
            {
                // Called with a null buffer and size 0, the function returns the required size. A
                // result of 0 skips the allocation, and the method returns null.
                uint bufferSize = GetSystemFirmwareTable(RSMB, 0x0, default(IntPtr), 0x0);
                if (bufferSize > 0)
                {
                    ptrBuff = Marshal.AllocHGlobal((int)bufferSize);
                    UInt32 val = GetSystemFirmwareTable(RSMB, 0x0, ptrBuff, bufferSize);
                    // The copy runs only if the second call filled exactly the requested size; a
                    // mismatch leaves the result null. Example: a 1000-byte result gives a
                    // 992-byte array that starts at source offset 8.
                    if (val > 0 && bufferSize == val)
                    {
                        retArray = new byte[bufferSize - 8];
                        Marshal.Copy(ptrBuff + 8, retArray, 0, ((int)bufferSize) - 8);
                    }
                    // On the normal path the buffer is freed and zeroed here, so the finally block
                    // skips it. If an exception is thrown before this point, the finally block
                    // frees it instead.
                    Marshal.FreeHGlobal(ptrBuff);
                    ptrBuff = default(IntPtr);
                }
            }
            catch
            {
                // Any exception yields null, the same value returned when the table can't be read.
                retArray = null;
            }
            finally
            {
				try
                {
                    if(ptrBuff!= default(IntPtr))
                    {
                        Marshal.FreeHGlobal(ptrBuff);
                        ptrBuff = default(IntPtr);
                        PluginState.GetInstance().LogMessage(MessageType.Info, $"pointer was unloaded successfuly. [{ptrBuff}]");
                    }
                }
                catch { }
            }
            return retArray;
        }

        /// <summary>
        /// Gets the GEO ID for the user.
        /// </summary>
        /// <returns></returns>
        public static int GetLocationGeoID()
        {
            // There is no exception handling here, so failures reach the caller, and
            // GetLocationFriendlyName inherits that behaviour.
            return GetUserGeoID(GEO_CLASS_NATION);
        }

        /// <summary>
        /// Gets the string representation for GEO ID for the user.
        /// </summary>
        /// <returns></returns>
        public static string GetLocationGeoIDToString()
        {
            string locationId = string.Empty;
            try
            {
                // An exception leaves locationId as the empty string instead of a GeoID.
                locationId = GetUserGeoID(GEO_CLASS_NATION).ToString();
            }
            catch (Exception)
            {
            }
            return locationId;
        }

        /// <summary>
        /// Gets the country friendly name for the user.
        /// </summary>
        /// <returns></returns>
        public static string GetLocationFriendlyName()
        {
            int locationGeoID = GetLocationGeoID();
            return GetGeoFriendlyName(locationGeoID);
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Gets the geographic friendly name.
        /// </summary>
        /// <param name="geoId">The geo identifier.</param>
        /// <returns></returns>
        private static string GetGeoFriendlyName(int geoId)
        {
            // The buffer holds 128 characters, and its capacity is passed as the size limit. If
            // the call throws, the builder is still empty and empty text is returned.
            StringBuilder sb = new StringBuilder(128);
            try
            {
                // The friendly name is localized to the user's default locale ID.
                int locale = GetUserDefaultLCID();
                GetGeoInfo(geoId, GEO_FRIENDLYNAME, sb, sb.Capacity, locale);
            }
            catch (Exception)
            {
            }
            return sb.ToString();
        }
        #endregion private methods

        #region Native pInvoke

        /// <summary>
        /// The raw SMBIOS firmware table provider signature.
        /// </summary>
        public const uint RSMB = 1381190978;

        /// <summary>
        /// Returns the number of bytes written. With a buffer that is too small it returns the
        /// needed size, and it returns 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetSystemFirmwareTable")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetSystemFirmwareTable([In] uint signature, [In] uint tableID, [Out] IntPtr buffer, [In] uint bufferSize);

        [DllImport("kernel32.dll", EntryPoint = "GetUserGeoID")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int GetUserGeoID(int geoId);

        /// <summary>
        /// cchData is the buffer size in characters. The return value, the count written, is not
        /// used by GetGeoFriendlyName.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetGeoInfo")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int GetGeoInfo(int geoid, int GeoType, StringBuilder lpGeoData, int cchData, int langid);

        [DllImport("kernel32.dll", EntryPoint = "GetUserDefaultLCID")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int GetUserDefaultLCID();

        /// <summary>
        /// The geo class used to request the user's nation-level GeoID.
        /// </summary>
        private const int GEO_CLASS_NATION = 16;
        private const int GEO_NATION = 1;
        private const int GEO_LATITUDE = 2;
        private const int GEO_LONGITUDE = 3;
        private const int GEO_ISO2 = 4;
        private const int GEO_ISO3 = 5;
        private const int GEO_RFC1766 = 6;
        private const int GEO_LCID = 7;
        private const int GEO_FRIENDLYNAME = 8;
        private const int GEO_OFFICIALNAME = 9;
        private const int GEO_TIMEZONES = 10;
        private const int GEO_OFFICIALLANGUAGES = 11;
        #endregion Native pInvoke
    }
}
