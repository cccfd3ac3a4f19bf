using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using CalnoNia.Metrics.Common.Logging;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CalnoNia.Metrics.Services.Settings
{
    /// <summary>
    /// Stores per-user opt-in and session details in UserSettings.xml, guarded by a named mutex per
    /// appName.
    /// </summary>
    internal class UserSettingsManager : IUserSettingsManager
    {
        private readonly string _qualityStatsSettingsFile;
        private readonly string _qualityStatsSettingsFolder;
        private QualityStatsUserSettings _settings;
        private const string SettingsFileName = "UserSettings.xml";
        private const string SettingsGuid = "D3D67351-3DA3-44B3-BF19-0C21908F827B";
        /// <summary>
        /// The mutex is static, so each construction replaces it for every instance in the process.
        /// </summary>
        private static Mutex _SettingsLock;

        public bool UserOptedIn
        {
            get
            {
                // Users count as opted in unless the file holds a value. A non-boolean value gives
                // false.
                bool result = true;
                if (_settings == null)
                    LoadSettings();

                string opt = _settings.UserOptedIn;
                if (!string.IsNullOrEmpty(opt))
                {
                    Boolean.TryParse(opt, out result);
                }

                return result;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.UserOptedIn = value.ToString();

                SaveSettings();
            }
        }

        public string SessionID
        {
            get
            {
                if (_settings == null)
                    LoadSettings();

                // SessionInformation is read without a null check, so a file that lacks it makes
                // this throw.
                return (_settings.SessionInformation.SessionID);
            }

            // Every set loads the file first, then writes the whole file.
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.SessionInformation.SessionID = value;

                SaveSettings();
            }
        }

        public string SessionCreated
        {
            get
            {
                if (_settings == null)
                    LoadSettings();

                return (_settings.SessionInformation.SessionCreated);
            }

            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.SessionInformation.SessionCreated = value;

                SaveSettings();
            }
        }

        public string LastEventLogged
        {
            get
            {
                if (_settings == null)
                    LoadSettings();

                return (_settings.SessionInformation.LastEventLogged);
            }

            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.SessionInformation.LastEventLogged = value;

                SaveSettings();
            }
        }

        public UserSettingsManager(string appName, string qualityStatsDataFolder)
        {
            bool createdNew;
            MutexSecurity mutSec = new MutexSecurity();
            // Full control for Everyone lets separate user processes share the lock.
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            mutSec.AddAccessRule(rule);
            // The mutex is created before the folder check, so it exists even when the constructor
            // throws.
            _SettingsLock = new Mutex(false, SettingsGuid + "-" + appName, out createdNew, mutSec);

            if (string.IsNullOrEmpty(qualityStatsDataFolder))
            {
                throw new ArgumentNullException(qualityStatsDataFolder);
            }

            _qualityStatsSettingsFolder = qualityStatsDataFolder;
            _qualityStatsSettingsFile = Path.Combine(qualityStatsDataFolder, SettingsFileName);

        }

        //Use a memory stream to hold any valid XML that is in the giant stream
        private Stream CleanedStream(Stream dirtyStream)
        {
            MemoryStream CleanBuffer = null;
            string sLine = string.Empty;


            //Some instances of the file will be valid, however some will contain corruptions in the form of MANY "null" characters at the end, sometimes MANY thousands.
            //This is a patch to work around this and allows us to still function properly.
            if (dirtyStream.Length < 10000)
            {
                CleanBuffer = new MemoryStream();
                StreamWriter CleanWriter = new StreamWriter(CleanBuffer);
                using (StreamReader sr = new StreamReader(dirtyStream))
                {
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        //Parse every character in every line to see if its a VALID XML Character
                        char[] arr = sLine.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray();
                        sLine = new string(arr);
                        CleanWriter.Write(sLine);
                    }
                }

                CleanWriter.Flush();
                CleanBuffer.Position = 0;
            }

            return CleanBuffer;
        }

        /// <summary>
        /// Always replaces _settings. It returns true only when the file existed and was read
        /// without error.
        /// </summary>
        private bool LoadSettings()
        {
            bool result = false;
            bool lockTaken = false;
            _settings = new QualityStatsUserSettings();

            StreamReader reader = null;
            try
            {
                if (File.Exists(_qualityStatsSettingsFile))
                {

                    XmlSerializer xReader = new XmlSerializer(typeof(QualityStatsUserSettings));

                    //Sometimes this settings file can contain thousands of NULL characters, this prevents the XML deserializer from reading this file and causing an exception
                    //To fix this, we have created a "Clean" stream with just the valid characters in it, and we then read that into the serializer
                    // An abandoned mutex is owned when WaitOne throws, so it is marked taken first.
                    lockTaken = true;
                    _SettingsLock.WaitOne();
                    reader = new StreamReader(_qualityStatsSettingsFile);                    
                    Stream CleanBuffer = CleanedStream(reader.BaseStream);
                    if(CleanBuffer != null)
                    {
                        _settings = (QualityStatsUserSettings)xReader.Deserialize(CleanBuffer);
                    }

                    result = true;
                    _SettingsLock.ReleaseMutex();
                    lockTaken = false;
                }

                if (_settings == null)
                {
                    Logger.Log(Logger.LogSeverity.Information, "Unable to deserialize settings XML file, possible corruption");
                    _settings = new QualityStatsUserSettings();
                }
            }
            catch (Exception e) { Logger.Log(Logger.LogSeverity.Information, "Exception Thrown in LoadSettings: {0}", e.Message); }
            finally 
            {
                if (reader != null) { reader.Close(); }

                //Release the mutex if it is still held after an exception
                if (lockTaken)
                {
                    _SettingsLock.ReleaseMutex();
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the folder if it is missing, then rewrites the whole file while holding the
        /// mutex. It always returns false.
        /// </summary>
        private bool SaveSettings()
        {
            bool result = false;
            bool lockTaken = false;
            try
            {
                if (_settings != null)
                {
                    XmlSerializer xWriter = new XmlSerializer(typeof(QualityStatsUserSettings));
                    // An abandoned mutex is owned when WaitOne throws, so it is marked taken first.
                    lockTaken = true;
                    _SettingsLock.WaitOne();
                    //Check to see if the directory already exists
                    if (!Directory.Exists(this._qualityStatsSettingsFolder))
                    {
                        //if it doesn't, create it
                        Directory.CreateDirectory(this._qualityStatsSettingsFolder);
                    }
                    using (TextWriter writer = new StreamWriter(this._qualityStatsSettingsFile))
                    {
                        xWriter.Serialize(writer, this._settings);
                    }
                    _SettingsLock.ReleaseMutex();
                    lockTaken = false;
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "settings object null");
                }
            }
            catch (Exception e1) { Logger.Log(Logger.LogSeverity.Information, "Exception Thrown: {0}", e1.Message); }
            finally
            {
                //Release the mutex if it is still held after an exception
                if (lockTaken)
                {
                    _SettingsLock.ReleaseMutex();
                }
            }

            return result;
        }
    }
}
