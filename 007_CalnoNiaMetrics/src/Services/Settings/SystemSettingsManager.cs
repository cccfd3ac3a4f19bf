using System;
using System.Globalization;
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
    /// Stores system-wide settings in Settings.xml. Access is coordinated between processes by a
    /// named mutex per appName.
    /// </summary>
    internal sealed class SystemSettingsManager : ISystemSettingsManager
    {
        private readonly string _qualityStatsSettingsFile;
        private QualityStatsSystemSettings _settings;
        private const string SettingsFileName = "Settings.xml";
        private const string SettingsGuid = "4C979090-880A-4BE3-990A-375B6A8AC7B9";
        /// <summary>
        /// The mutex is static, so each construction replaces it for every instance in the process.
        /// </summary>
        private static Mutex _SettingsLock;

        // Number of days of running before checking for subscription updates
        public uint NumberofDaysBetweenSubscriptionFileDownloads
        {
            get
            {
                if (_settings == null)
                    LoadSettings();

                    // An unparsable or missing value gives 0.
                    UInt32.TryParse(_settings.NumberofDaysBetweenSubscriptionFileDownloads, out uint result);

                return result;
            }
            // Every property set loads the file first, then rewrites the whole file.
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.NumberofDaysBetweenSubscriptionFileDownloads = value.ToString();

                SaveSettings();
            }
        }

        // Last datetime the Subscription file was checked
        public DateTime SubscriptionFileLastModified
        {
            get
            {
                DateTime modified = DateTime.MinValue;
                if (_settings == null)
                    LoadSettings();

                DateTime.TryParse(_settings.SubscriptionFileLastModified, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out modified);

                return modified;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();

                // The value is saved in the round-trip format, which reads the same under any culture.
                _settings.SubscriptionFileLastModified = value.ToString("o", CultureInfo.InvariantCulture);

                SaveSettings();
            }
        }

        public DateTime SubscriptionFileLastChecked
        {
            get
            {
                DateTime modified = DateTime.MinValue;
                if (_settings == null)
                    LoadSettings();

                DateTime.TryParse(_settings.SubscriptionFileLastChecked, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out modified);

                return modified;
            }
            set
            {
                if (_settings == null)
                    LoadSettings();

                _settings.SubscriptionFileLastChecked = value.ToString("o", CultureInfo.InvariantCulture);

                SaveSettings();
            }
        }

        /// <summary>
        /// The mutex grants full control to Everyone, so processes running as different accounts
        /// can share it.
        /// </summary>
        public SystemSettingsManager(string appName, string qualityStatsDataFolder)
        {
            bool createdNew;
            MutexSecurity mutSec = new MutexSecurity();
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            mutSec.AddAccessRule(rule);
            // The mutex is created before the folder is validated, so it exists even when the
            // constructor throws.
            _SettingsLock = new Mutex(false, SettingsGuid + "-" + appName, out createdNew, mutSec);

            if (string.IsNullOrEmpty(qualityStatsDataFolder))
            {
                throw new ArgumentNullException(qualityStatsDataFolder);
            }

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
        /// Always replaces _settings. On a missing file or failure, fields keep the defaults of a
        /// new settings object.
        /// </summary>
        private bool LoadSettings()
        {
            bool result = false;
            bool lockTaken = false;
            _settings = new QualityStatsSystemSettings();

            StreamReader reader = null;
            try
            {
                if (File.Exists(_qualityStatsSettingsFile))
                {

                    XmlSerializer xReader = new XmlSerializer(typeof(QualityStatsSystemSettings));
                    //Sometimes this settings file can contain thousands of NULL characters, this prevents the XML deserializer from reading this file and causing an exception
                    //To fix this, we have created a "Clean" stream with just the valid characters in it, and we then read that into the serializer
                    // An abandoned mutex is owned when WaitOne throws, so it is marked taken first.
                    lockTaken = true;
                    _SettingsLock.WaitOne();
                    reader = new StreamReader(_qualityStatsSettingsFile);
                    Stream CleanBuffer = CleanedStream(reader.BaseStream);
                    if (CleanBuffer != null)
                    {
                        _settings = (QualityStatsSystemSettings)xReader.Deserialize(CleanBuffer);
                    }

                    // True means the file existed and was read. It is false when the file is
                    // missing or too large, or when an exception occurs.
                    result = true;
                    _SettingsLock.ReleaseMutex();
                    lockTaken = false;
                }

                if (_settings == null)
                {
                    Logger.Log(Logger.LogSeverity.Information, "Unable to deserialize settings XML file, possible corruption");
                    _settings = new QualityStatsSystemSettings();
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
        /// Saving truncates and rewrites the file while the mutex is held. Failures are logged
        /// only, and the method always returns false.
        /// </summary>
        private bool SaveSettings()
        {
            bool result = false;
            bool lockTaken = false;
            try
            {
                if (_settings != null)
                {
                    XmlSerializer xWriter = new XmlSerializer(typeof(QualityStatsSystemSettings));

                    // An abandoned mutex is owned when WaitOne throws, so it is marked taken first.
                    lockTaken = true;
                    _SettingsLock.WaitOne();
                    using (TextWriter writer = new StreamWriter(_qualityStatsSettingsFile))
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
