using System;
using System.IO;
using System.Xml;
using CalnoNia.EvritraOOBE;
using CalnoNia.Shared;

namespace CalnoNia.Utilities
{
    /// <summary>
    /// Whether the marketing box (checkbox1 of the setup's registration page) is ticked in
    /// advance for a location, as oobe.xml configures it: Info\&lt;geo id&gt;\oobe.xml for the
    /// location, else Info\oobe.xml.
    /// </summary>
    public static class CMarketingCheck
    {
        /// <summary>
        /// True when the box is ticked in advance for the geo id.
        /// </summary>
        public static bool IsChecking(string geoId)
        {
            string infoDir = Path.Combine(CurrentUserDirectory.GetWindowsDir, OobeInfo.System32FolderName, "OOBE", "Info");
            string file = Path.Combine(infoDir, geoId ?? string.Empty, "oobe.xml");
            if (string.IsNullOrEmpty(geoId) || !File.Exists(file))
            {
                file = Path.Combine(infoDir, "oobe.xml");
            }
            try
            {
                var xml = new XmlDocument { XmlResolver = null };
                xml.Load(file);
                XmlNode value = xml.SelectSingleNode("/FirstExperience/oobe/oem/registration/checkbox1/defaultValue");
                return string.Equals(value?.InnerText.Trim(), "true", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Logger.Warn("Read " + file + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
