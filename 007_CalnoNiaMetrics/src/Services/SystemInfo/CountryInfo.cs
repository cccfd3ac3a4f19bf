using CalnoNia.Metrics.Common.Logging;
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace CalnoNia.Metrics.Services.SystemInfo
{
    /// <summary>
    /// Defines CountryInfo class for retrieving country information and 
    /// Geographic and GeoClass IDs.
    /// </summary>
    static class CountryInfo
    {
        private const int GEOCLASS_NATION = 16;

        //Country info on GEOID.
        private const int GEO_NATION = 0x0001;
        private const int GEO_LATITUDE = 0x0002;
        private const int GEO_LONGITUDE = 0x0003;
        private const int GEO_ISO2 = 0x0004;
        private const int GEO_ISO3 = 0x0005;
        private const int GEO_RFC1766 = 0x0006;
        private const int GEO_LCID = 0x0007;
        private const int GEO_FRIENDLYNAME = 0x0008;
        private const int GEO_OFFICIALNAME = 0x0009;
        private const int GEO_TIMEZONES = 0x000A;
        private const int GEO_OFFICIALLANGUAGES = 0x000B;

        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoId);

        [DllImport("kernel32.dll", EntryPoint = "GetGeoInfo")]
        private static extern int GetGeoInfo(int geoid, int GeoType, StringBuilder lpGeoData, int cchData, int langid);

        [DllImport("kernel32.dll", EntryPoint = "GetUserDefaultLCID")]
        private static extern int GetUserDefaultLCID();

        /// <summary>
        /// Retrieves the users current Two Letter Country Code by invoking
        /// GetUserGeoID(GEOCLASS_NATION) and invoking the GetGeoInfo function. 
        /// </summary>
        /// <returns>Returns The Two Letter Country Code</returns>
        public static string GetUsersTwoLetterCountryCode()
        {
            // The buffer is sized with GEO_TIMEZONES, which is 10 characters, enough for a
            // two-letter code plus terminator.
            StringBuilder geoSB = new StringBuilder(GEO_TIMEZONES);

            try
            {
                // Any failure is logged and swallowed; the caller then gets whatever the buffer
                // holds, which is empty if GetGeoInfo never wrote to it.
                int geoId = GetUserGeoID(GEOCLASS_NATION);
                int lcid = GetUserDefaultLCID();

                // The return value is ignored, so a failed lookup is not distinguished from an
                // empty result.
                GetGeoInfo(geoId, GEO_ISO2, geoSB, geoSB.Capacity, lcid);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception occurred in DownloadSubscriptionFile: {0}", ex.Message);
            }

            return geoSB.ToString();
        }
    }
}
