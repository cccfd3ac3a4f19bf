using System;
using System.IO;
using System.Linq;
using CalnoNia.PayloadTypes.Response;

namespace CalnoNia.Shared.UWPSettings
{
    /// <summary>
    /// The account choices the user made in the companion app, read from its
    /// EvritraID_User_Settings.xml (settings in the UAPOOBEDataResponse form).
    /// </summary>
    public class EvritraIDUserSettings
    {
        private static readonly EvritraIDUserSettings _instance = new EvritraIDUserSettings();
        private Setting[] _settings = new Setting[0];

        /// <summary>
        /// The one instance of the process.
        /// </summary>
        public static EvritraIDUserSettings GetInstance() => _instance;

        /// <summary>
        /// Loads the settings file; false when it is missing or unreadable.
        /// </summary>
        public bool Init(string xmlPath)
        {
            try
            {
                if (!File.Exists(xmlPath))
                {
                    return false;
                }
                _settings = Serializer.Deserialize<UAPOOBEDataResponse>(File.ReadAllText(xmlPath)).List[0].Settings;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn("Read " + xmlPath + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when the user signed in, opted out, or made a starter account in the app.
        /// </summary>
        public bool IsLogOptin_outOrCreateStarter()
        {
            return _settings.Any(s => s != null && (s.Key == "LogOptin_out" || s.Key == "CreateStarter")
                && string.Equals(s.Value, "true", StringComparison.OrdinalIgnoreCase));
        }
    }
}
