using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CalnoNia.Metrics.Common.Logging;
using CalnoNia.Metrics.CoreTypes;
using CalnoNia.Metrics.Services.ActiveDirectory;
using CalnoNia.Metrics.Services.FileDownloader;
using CalnoNia.Metrics.Services.Settings;
using Evritra.CertificateValidation;
using System.Xml;

namespace CalnoNia.Metrics.Services.SubscriptionCache
{
    /// <summary>
    /// Reads settings from a signed subscription file that is cached on disk, and gives directory
    /// policy precedence over it. The parsed file is kept for the lifetime of the instance.
    /// </summary>
    internal sealed class SubscriptionManager : ISubscriptionManager
    {
        private static readonly string ProdSubscriptionFileUrl = "https://filedownload.vendor.example/enm/qualitystats/config/subscription-1.3.xml";
        private static readonly string TestSubscriptionFileUrl = "https://filedownload.vendor.example/enm/qualitystats/config/subscription-1.3.xml";

        private const int defaultMaxMinutesBetweenPosts = 30;
        private const int defaultMaxMinutesForSession = 1440;     // 1 day in minutes
        private const int defaultDaysBetweenSubscriptionDownloads = 1;    // Every day

        private const string xmlFileName = "subscription-1.3.xml";
        private readonly string _subscriptionFileCacheLocation;
        private readonly string _subscriptionFile;
        private readonly string _subscriptionFileUrl;
        private QualityStatsSubscription _subscription;
        private object _lock = new object();

        /// <summary>
        /// Throws if fileLocation is null or empty. The cached file path is fixed here, so the
        /// cache location cannot change later. The file is downloaded from subscriptionFileUrl, or
        /// from the production URL when that is null.
        /// </summary>
        public SubscriptionManager(string fileLocation, string subscriptionFileUrl = null)
        {
            if (String.IsNullOrEmpty(fileLocation))
                throw new ArgumentNullException(fileLocation);

            _subscriptionFileCacheLocation = fileLocation;
            _subscriptionFile = GetSubscriptionFileName();
            _subscriptionFileUrl = subscriptionFileUrl ?? ProdSubscriptionFileUrl;
        }

        /// <summary>
        /// True only after a trusted file has been parsed. It stays false while the file is
        /// missing, untrusted or unreadable.
        /// </summary>
        public bool SubscriptionFileLoaded
        {
            get
            {
                return (_subscription != null);
            }
        }

        //// <summary>
        ////  returns the origin of the setting: enabled or disabled by policy, disabled by the Subscription file, or not set
        //// </summary>
        //// <param name="appId">The application whose collection state is checked</param>
        //// <param name="settingName">The name of the setting to be checked</param>
        //// <returns>SettingReason</returns>
        public SettingReason DataCollectionGetLocation(string appId, string settingName)
        {
            // Stays NotSet when settingName is empty, when the file has no matching key, or when
            // the key is present but collection is still allowed.
            SettingReason sr = SettingReason.NotSet;
            if (!string.IsNullOrEmpty(settingName))
            {
                // A policy value, when one exists, wins over anything in the subscription file.
                ActiveDirectoryResults result = ActiveDirectoryAblenessChecker.GetSettingValue(settingName);

                // The subscription file is consulted only when no policy exists for this setting.
                if(result.Value == ActiveDirectoryAblenessChecker.ActiveDirectorySettingkeyState.NotFound)
                {
                    QualityStatsSubscription subscription = DeserializeSubscriptionFile();
                    if (subscription != null && subscription.Settings != null)
                    {
                        //Get the QualityStatsSetting object where the key matches the setting name
                        QualityStatsSetting setting = subscription.Settings.FirstOrDefault(x => x.Key.Equals(settingName, StringComparison.OrdinalIgnoreCase));
                        //Check if the setting was something related to sending, and if it's set to false or if collection is disable for the app, then we are done.
                        //if it's some other setting we don't to anything with it, and that setting will call this method again when it needs the result
                        if (setting != null && !string.IsNullOrEmpty(setting.Key) && (setting.KeyValue.Equals("false", StringComparison.OrdinalIgnoreCase) || !CollectionEnabledByEvritra(appId)))
                        {
                            sr = SettingReason.DisabledBySubscription;
                        }
                    }
                }
                else
                {
                    // Any policy state other than the one whose name is "enabled" counts as
                    // disabled by policy.
                    if(result.Value.ToString().Equals("enabled", StringComparison.OrdinalIgnoreCase))
                    {
                        sr = SettingReason.EnabledByPolicy;
                    }
                    else
                    {
                        sr = SettingReason.DisabledByPolicy;
                    }
                }
            }

            return sr;
        }

        //// <summary>
        ////  Check if the requested setting was set by a policy or by the Subscription file
        //// </summary>
        //// <param name="appId">The application whose collection state is checked</param>
        //// <param name="settingName">The name of the setting to be checked</param>
        //// <returns>bool</returns>
        public bool DataCollectionSetByAdminOrEvritra(string appId, string settingName)
        {
            // Returns true when a policy exists, or when the subscription file turns collection
            // off for this setting or for the app.
            bool setByAdmin = false;
            if (!string.IsNullOrEmpty(settingName))
            {
                ActiveDirectoryResults result = ActiveDirectoryAblenessChecker.GetSettingValue(settingName);
                // Policy presence alone makes this true, whatever value the policy holds.
                if (result.Value == ActiveDirectoryAblenessChecker.ActiveDirectorySettingkeyState.NotFound)
                {
                    QualityStatsSubscription subscription = DeserializeSubscriptionFile();
                    // With no readable subscription file and no policy, the result stays false.
                    if (subscription != null && subscription.Settings != null)
                    {
                        //Get the QualityStatsSetting object where the key matches the setting name
                        QualityStatsSetting setting = subscription.Settings.FirstOrDefault(x => x.Key.Equals(settingName, StringComparison.OrdinalIgnoreCase));
                        // Even when the setting is missing, the app's ReportUsageStatistics flag
                        // in the file can still mark collection as disabled.
                        if (setting != null && !string.IsNullOrEmpty(setting.Key))
                        {
                            if (setting.KeyValue.Equals("false", StringComparison.OrdinalIgnoreCase))
                            {
                                setByAdmin = true;
                            }
                            else
                            {
                                setByAdmin = !CollectionEnabledByEvritra(appId);   ////  If telemetry was ent-disabled by Evritra (via the subscription file), then we derive the DATA from that
                            }
                        }
                        else
                        {
                            setByAdmin = !CollectionEnabledByEvritra(appId);       ////  If telemetry was ent-disabled by Evritra (via the subscription file), then we derive the DATA from that
                        }
                    }
                }
                else
                {
                    setByAdmin = true;
                }
            }
            return setByAdmin;
        }

        /// <summary>
        /// Returns the policy value when one exists, otherwise the subscription file value. Returns
        /// an empty string when neither is found or when an error occurs.
        /// </summary>
        public string GetSettingsValue(string settingName)
        {
            string result = String.Empty;

            try
            {
                QualityStatsSubscription subscription = DeserializeSubscriptionFile();
                // The policy is read even without a trusted subscription file.
                if (!String.IsNullOrEmpty(settingName))
                {
                    ActiveDirectoryResults activeDirectoryResult = ActiveDirectoryAblenessChecker.GetSettingValue(settingName);
                    if (activeDirectoryResult.Value == ActiveDirectoryAblenessChecker.ActiveDirectorySettingkeyState.NotFound)
                    {
                        //Get the QualityStatsSetting object where the key matches the setting name
                        QualityStatsSetting setting = subscription?.Settings?.FirstOrDefault(x => x.Key.Equals(settingName, StringComparison.OrdinalIgnoreCase));
                        if (setting != null && !string.IsNullOrEmpty(setting.Key))
                        {
                            result = setting.KeyValue;
                        }
                    }
                    else
                    {
                        // The policy state is returned as its enum name, so callers compare it to
                        // strings such as "Enabled".
                        result = activeDirectoryResult.Value.ToString();
                    }
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "settingName is null or empty in {0}", "GetSettingsValue");
                }
            }
            catch (Exception e) { Logger.Log(Logger.LogSeverity.Information, "Exception occurred in GetSettingsValue: {0}", e.Message); }

            return result;
        }

        public uint GetDaysBetweenSubscriptionDownloads()
        {
            // Defaults to 1 day when the setting is absent.
            uint store = defaultDaysBetweenSubscriptionDownloads;
            var strDaysBetweenDownloadValue = GetSettingsValue("DaysBetweenSubscriptionDownload");
            if (!String.IsNullOrEmpty(strDaysBetweenDownloadValue))
            {
                // TryParse writes 0 to store on a malformed value, so the default is lost in that
                // case. For example, "abc" yields 0.
                UInt32.TryParse(strDaysBetweenDownloadValue, out store);
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Information, "Unable to read DaysBetweenSubscriptionDownload in {0}", "GetMaxMinutesForSession");
            }

            return store;
        }

        public int GetMaxMinutesForSession()
        {
            // Defaults to 1440 minutes, which is one day. An unparsable value yields 0 rather than
            // the default.
            int store = defaultMaxMinutesForSession;
            var strMaxMinutesForSession = GetSettingsValue("Session_MaxMinutesForSession");
            if (!String.IsNullOrEmpty(strMaxMinutesForSession))
            {
                Int32.TryParse(strMaxMinutesForSession, out store);
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Information, "Unable to read Session_MaxMinutesForSession in {0}", "GetMaxMinutesForSession");
            }

            return store;
        }

        public int GetMaxMinutesBetweenPosts()
        {
            // Defaults to 30 minutes. An unparsable value yields 0 rather than the default.
            int store = defaultMaxMinutesBetweenPosts;
            var strMaxMinutesBetweenPosts = GetSettingsValue("Session_MaxMinutesBetweenPosts");
            if (!String.IsNullOrEmpty(strMaxMinutesBetweenPosts))
            {
                Int32.TryParse(strMaxMinutesBetweenPosts, out store);
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Information, "Unable to read Session_MaxMinutesBetweenPosts in {0}", "GetMaxMinutesBetweenPosts");
            }

            return store;
        }

        /// <summary>
        /// Returns null when appId is empty or no trusted file is loaded. Returns an empty
        /// dictionary when the app or its settings are absent.
        /// </summary>
        public Dictionary<string, string> GetSettings(string appId)
        {
            Dictionary<string, string> result = null;
            if (!String.IsNullOrEmpty(appId))
            {
                var subscription = DeserializeSubscriptionFile();
                if (subscription != null)
                {
                    result = new Dictionary<string, string>();
                    if (subscription.App != null)
                    {
                        // The AppId match here is case-sensitive, unlike the lookup in
                        // CollectionEnabledByEvritra.
                        QualityStatsApp app = subscription.App.FirstOrDefault(x => (x.AppId.Equals(appId)));     ////  Find the app for which we have passed in the AppID (to get its Global Settings)
                        if (app != null && app.Setting != null)
                        {
                            foreach (QualityStatsSetting setting in app.Setting)
                            {
                                // Add throws on duplicate keys, and this method does not catch the
                                // exception.
                                result.Add(setting.Key, setting.KeyValue);
                            }
                        }
                        else
                        {
                            Logger.Log(Logger.LogSeverity.Information, "{0} or {0}.Settings not found in subscription file", appId);
                        }
                    }
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "Unable to deserialze subscription file in {0}", "GetSettings");
                }
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Information, "appId is null or empty");
            }

            return result;
        }


        /// <summary>
        /// Collection is allowed only when both the global setting and the app's own flag permit
        /// it. Empty arguments leave both true.
        /// </summary>
        public bool DataCollectionEnabled(string appId, string setting)
        {
            bool global = true, local = true;

            if (!string.IsNullOrEmpty(setting) && !string.IsNullOrEmpty(appId))
            {
                string settingValue = GetSettingsValue(setting);
                if (!String.IsNullOrEmpty(settingValue))
                {
                    // The value may be a policy state name such as "Disabled" or "Enabled", or a
                    // boolean string from the file.
                    if (settingValue.Equals("Disabled", StringComparison.OrdinalIgnoreCase))
                    {
                        global = false;
                    }
                    else if (settingValue.Equals("Enabled", StringComparison.OrdinalIgnoreCase))
                    {
                        global = true;
                    }
                    else
                    {
                        // A value that is neither a state name nor a boolean sets global to false.
                        Boolean.TryParse(settingValue, out global);
                    }
                }
                else
                {
                    Logger.Log(Logger.LogSeverity.Information, "Unable to get value for {0} in {1}", setting, "DataCollectionEnabled");
                }

                local = CollectionEnabledByEvritra(appId);
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Information, "appId or setting is null or empty in {0}", "DataCollectionEnabled");
            }

            return (local && global);
        }

        /// <summary>
        /// Downloads the file at most once per MinDaysBetweenFileDownloads, unless the cached copy
        /// fails trust checks. Both ref dates are updated for the caller to persist.
        /// </summary>
        public DownloadSubscriptionFileResult DownloadSubscriptionFile(uint MinDaysBetweenFileDownloads, ref DateTime lastModifiedDate, ref DateTime lastCheckedDate)
        {
            DownloadSubscriptionFileResult result = DownloadSubscriptionFileResult.Success;
            try
            {
                Logger.Log(Logger.LogSeverity.Information, "Entering SubscriptionManager.DownloadSubscriptionFile");
                
                // This call may advance lastCheckedDate.
                bool haveAttemptedFileDownload = SubscriptionFileDownloader.HaveWeAttemptedToDownloadTheFile(MinDaysBetweenFileDownloads, ref lastCheckedDate);
                bool fileIsTrusted = SubscriptionFileDownloader.IsFileTrusted(_subscriptionFile, false);

                ////  If we haven't already tried to download a subscription file, OR if the file is not trusted...  Then try to download it
                ////  Having a separation between whether we've downloaded the file, and the state of the file (IsFileTrusted) will make the data as accurate as
                ////  possible, as the rest of the code will revert to defaults if the subscription file is corrupt.
                if (!haveAttemptedFileDownload || !fileIsTrusted)
                {
                    ////  If the existing subscription file is not trusted, then set the lastonlinemodifieddate back to absolute-MIN.  This will force-download a subscription file
                    if (!fileIsTrusted)
                    {
                        // A MinValue modified date stops the server from answering NotModified, so
                        // a fresh copy is fetched.
                        lastModifiedDate = DateTime.MinValue;
                    }

                    string subscriptionFileUrl = _subscriptionFileUrl;
                    string cacheLocation = _subscriptionFileCacheLocation;

                    ////  If the development server is in use, download from the test URL instead.
                    if (SubscriptionFileDownloader.UseDevelopmentServer())
                    {
                        subscriptionFileUrl = TestSubscriptionFileUrl;
                    }

                    result = SubscriptionFileDownloader.DownloadFile(subscriptionFileUrl, cacheLocation, xmlFileName, ref lastModifiedDate, false);
                    Logger.Log(Logger.LogSeverity.Information, "Result from DownloadFile = {0}", result.ToString());
                    if (result == DownloadSubscriptionFileResult.Untrusted)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "Subscription File not trusted");
                        // The untrusted copy is deleted so it cannot be read as settings. The next
                        // call will then try again because the file is no longer trusted.
                        File.Delete(_subscriptionFile);
                    }
                    else if (result != DownloadSubscriptionFileResult.Success && result != DownloadSubscriptionFileResult.NotModified)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "Error occurred while attempting to download subscription file");
                    }
                }
                else
                {
                    result = DownloadSubscriptionFileResult.AlreadyAttemptedDownloadToday;
                }
            }
            catch (Exception e) { Logger.Log(Logger.LogSeverity.Information, "Exception occurred in {0}: {1}", e.Source, e.Message); result = DownloadSubscriptionFileResult.Failed; }
            return result;
        }

        //***********************************************************************************************************************
        //                                               PRIVATE METHODS
        //***********************************************************************************************************************
        private QualityStatsSubscription DeserializeSubscriptionFile()
        {
            StreamReader subReader = null;
            MemoryStream memoryStream = null;
            // The lock serialises the first load across threads. A successful parse is cached and
            // never reloaded, even after a new download.
            lock (_lock)
            {
                // A failed load leaves _subscription null, so the next call tries again.
                if (_subscription == null)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        var validator = new XMLFileValidator();
                        // Whitespace must be preserved because the signature check covers the
                        // exact document text.
                        doc.PreserveWhitespace = true;
                        // No resolver is set, so external entities and DTDs are not fetched while
                        // loading.
                        doc.XmlResolver = null;

                        if (File.Exists(_subscriptionFile))
                        {
                            doc.Load(_subscriptionFile);
                            // Only a document whose signature verifies and is unmodified is
                            // deserialised. Any other file yields null.
                            if (validator.GetTrustStatus(doc) == TrustStatus.TrustedAndNotModified)
                            {
                                XmlSerializer reader = new XmlSerializer(typeof(QualityStatsSubscription));
                                memoryStream = new MemoryStream();
                                // The document is reserialised from the already-validated
                                // XmlDocument, so the file is not reread after the trust check.
                                doc.Save(memoryStream);
                                memoryStream.Flush();
                                memoryStream.Position = 0;

                                subReader = new StreamReader(memoryStream);
                                _subscription = (QualityStatsSubscription)reader.Deserialize(subReader);
                            }
                        }
                    }
                    catch (Exception e) { Logger.Log(Logger.LogSeverity.Information, "Exception Thrown in Outer LoadSubscriptionFile: {0}", e.Message); }
                    finally
                    {
                        if (subReader != null) { subReader.Close(); }
                        if (memoryStream != null) { memoryStream.Dispose(); }
                    }
                }
            }
            return _subscription;
        }

        private string GetSubscriptionFileName()
        {
            return Path.Combine(_subscriptionFileCacheLocation, xmlFileName);
        }

        //// This will check the setting given from a specific application
        private bool CollectionEnabledByEvritra(string appId)
        {
            bool result = false;
            QualityStatsSubscription subscription = DeserializeSubscriptionFile();
            if (subscription != null && subscription.App != null)
            {
                QualityStatsApp appObj = subscription.App.FirstOrDefault(x => x.AppId.Equals(appId, StringComparison.OrdinalIgnoreCase));
                if (appObj != null)
                {
                    Boolean.TryParse(appObj.ReportUsageStatistics, out result);
                }
            }
            else
            {
                // Without a subscription file, or when the file has no App list, collection
                // defaults to enabled.
                result = true;
                Logger.Log(Logger.LogSeverity.Information, "Unable to load Subscription file from {0}", "CollectionEnabledByEvritra");
            }
            return result;
        }
    }
}
