using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalnoNia.Metrics.Common.Logging;
using CalnoNia.Metrics.CoreTypes;
using CalnoNia.Metrics.Services.EventOfflineCache;
using CalnoNia.Metrics.Services.FileDownloader;
using CalnoNia.Metrics.Services.Settings;
using CalnoNia.Metrics.Services.SubscriptionCache;
using CalnoNia.Metrics.Services.Xml;

namespace CalnoNia.Metrics
{
    /// <summary>
    /// Usage statistics of one application: keeps the subscription file current, collects events
    /// only while policy, subscription and user opt in allow it (in that order), posts each event
    /// as XML to the collection URL and caches it in the user folder when it cannot be sent.
    /// </summary>
    public sealed class EvritraQualityStats : IEvritraQualityStats
    {
        /// <summary>
        /// The setting that policy and subscription use to allow or forbid data collection.
        /// </summary>
        private const string DataCollectionSetting = "ReportUsageStatistics";

        private readonly string _appId;
        private readonly string _systemFolder;
        private readonly string _collectionUrl;
        private readonly string _subscriptionFileUrl;
        private readonly SystemSettingsManager _systemSettings;
        private readonly UserSettingsManager _userSettings;
        private readonly IEventCacheProvider _eventCache;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly object _cacheLock = new object();
        private SubscriptionManager _subscriptionManager;

        /// <summary>
        /// appId names the application in the subscription file; systemFolder holds Settings.xml
        /// and the subscription file, userFolder UserSettings.xml and the event cache. Events are
        /// posted to collectionUrl; the subscription file is downloaded from subscriptionFileUrl.
        /// </summary>
        public EvritraQualityStats(string appId, string systemFolder, string userFolder, string collectionUrl, string subscriptionFileUrl)
        {
            _appId = appId;
            _systemFolder = systemFolder;
            _collectionUrl = collectionUrl;
            _subscriptionFileUrl = subscriptionFileUrl;
            // Settings.xml and the subscription file are saved into it, but neither creates it.
            Directory.CreateDirectory(systemFolder);
            _systemSettings = new SystemSettingsManager(appId, systemFolder);
            _userSettings = new UserSettingsManager(appId, userFolder);
            _eventCache = new EventCacheFile(userFolder);
            _subscriptionManager = new SubscriptionManager(systemFolder, subscriptionFileUrl);
        }

        /// <summary>
        /// Downloads the subscription file when it is due or not trusted and records when it was
        /// checked. Returns the DownloadSubscriptionFileResult as int, or -1 when threaded.
        /// </summary>
        public int Initialize(bool threaded = false)
        {
            if (threaded)
            {
                Task.Run(() => CheckSubscriptionFile(), _cancellation.Token);
                return -1;
            }
            return (int)CheckSubscriptionFile();
        }

        public void ResetSession()
        {
            _userSettings.SessionID = string.Empty;
        }

        /// <summary>
        /// Work queued by Initialize(true) or LogEvent that has not started yet does not run.
        /// </summary>
        public void Cancel()
        {
            _cancellation.Cancel();
        }

        public bool AreMetricsEnabled()
        {
            switch (GetOptInSettingLocation())
            {
                case SettingReason.EnabledByPolicy:
                    return true;
                case SettingReason.EnabledByUserSetting:
                    return _subscriptionManager.DataCollectionEnabled(_appId, DataCollectionSetting);
                default:
                    return false;
            }
        }

        public bool CanUserChangeOptinSetting()
        {
            return !_subscriptionManager.DataCollectionSetByAdminOrEvritra(_appId, DataCollectionSetting);
        }

        public SettingReason GetOptInSettingLocation()
        {
            SettingReason reason = _subscriptionManager.DataCollectionGetLocation(_appId, DataCollectionSetting);
            if (reason == SettingReason.NotSet)
            {
                reason = _userSettings.UserOptedIn ? SettingReason.EnabledByUserSetting : SettingReason.DisabledByUserSetting;
            }
            return reason;
        }

        public Dictionary<string, string> GetSettings()
        {
            return _subscriptionManager.GetSettings(_appId);
        }

        public void SetUserOptInState(bool userOptedIn)
        {
            _userSettings.UserOptedIn = userOptedIn;
        }

        public void LogEvent(string eventName, Dictionary<string, string> eventParms, string eventCategory = null, string eventSubCategory = null, EventPriority priority = EventPriority.Normal)
        {
            Task.Run(() => LogEventWaited(eventName, eventParms, eventCategory, eventSubCategory, priority), _cancellation.Token);
        }

        public LogEventStatus LogEventWaited(string eventName, Dictionary<string, string> eventParms, string eventCategory = null, string eventSubCategory = null, EventPriority priority = EventPriority.Normal)
        {
            LogEventStatus status = LogEventStatus.NotSent;
            try
            {
                if (AreMetricsEnabled())
                {
                    string eventData = BuildEvent(eventName, eventParms, eventCategory, eventSubCategory);
                    if (SendEvent(eventData))
                    {
                        status = LogEventStatus.SuccessfullySent;
                        if (priority == EventPriority.High)
                        {
                            FlushCache();
                        }
                    }
                    else
                    {
                        lock (_cacheLock)
                        {
                            if (_eventCache.AddEventToCache(eventData))
                            {
                                status = LogEventStatus.Cached;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Exception Thrown in LogEventWaited: {0}", e.Message);
            }
            return status;
        }

        public bool DoesCacheContainData()
        {
            return _eventCache.CacheHasData;
        }

        /// <summary>
        /// Sends the cached events in order; stops at the first that fails and keeps it and the rest.
        /// </summary>
        public bool FlushCache()
        {
            lock (_cacheLock)
            {
                List<string> events = _eventCache.ReadEventsFromCache();
                int sent = 0;
                while (sent < events.Count && SendEvent(events[sent]))
                {
                    sent++;
                }
                if (sent < events.Count)
                {
                    _eventCache.UpdateIndexFile(sent);
                    return false;
                }
                _eventCache.ClearCache();
                return true;
            }
        }

        private DownloadSubscriptionFileResult CheckSubscriptionFile()
        {
            DateTime lastModified = _systemSettings.SubscriptionFileLastModified;
            DateTime lastChecked = _systemSettings.SubscriptionFileLastChecked;
            DownloadSubscriptionFileResult result = _subscriptionManager.DownloadSubscriptionFile(_subscriptionManager.GetDaysBetweenSubscriptionDownloads(), ref lastModified, ref lastChecked);
            _systemSettings.SubscriptionFileLastModified = lastModified;
            _systemSettings.SubscriptionFileLastChecked = lastChecked;
            if (result == DownloadSubscriptionFileResult.Success)
            {
                // A SubscriptionManager keeps the file it parsed, so a new one reads the new file.
                _subscriptionManager = new SubscriptionManager(_systemFolder, _subscriptionFileUrl);
            }
            return result;
        }

        /// <summary>
        /// Starts a new session when there is none, or when the session or the gap since the last
        /// event is longer than the subscription allows.
        /// </summary>
        private string GetSessionId()
        {
            DateTime now = DateTime.UtcNow;
            string sessionId = _userSettings.SessionID;
            long.TryParse(_userSettings.SessionCreated, out long created);
            long.TryParse(_userSettings.LastEventLogged, out long lastEvent);
            if (string.IsNullOrEmpty(sessionId)
                || (now - new DateTime(created)).TotalMinutes > _subscriptionManager.GetMaxMinutesForSession()
                || (now - new DateTime(lastEvent)).TotalMinutes > _subscriptionManager.GetMaxMinutesBetweenPosts())
            {
                sessionId = Guid.NewGuid().ToString();
                _userSettings.SessionID = sessionId;
                _userSettings.SessionCreated = now.Ticks.ToString();
            }
            _userSettings.LastEventLogged = now.Ticks.ToString();
            return sessionId;
        }

        private string BuildEvent(string eventName, Dictionary<string, string> eventParms, string eventCategory, string eventSubCategory)
        {
            Dictionary<string, string> data = eventParms == null ? new Dictionary<string, string>() : new Dictionary<string, string>(eventParms);
            data["EventName"] = eventName;
            data["EventCategory"] = eventCategory;
            data["EventSubCategory"] = eventSubCategory;
            data["AppId"] = _appId;
            data["SessionId"] = GetSessionId();
            data["Timestamp"] = DateTime.UtcNow.ToString("o");
            return XmlString.FromDictionary(data, "Event", false);
        }

        private bool SendEvent(string eventData)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_collectionUrl);
                request.Method = "POST";
                request.ContentType = "application/xml; charset=utf-8";
                byte[] body = Encoding.UTF8.GetBytes(eventData);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                // GetResponse throws on any status but 2xx.
                request.GetResponse().Close();
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "Event not sent to {0}: {1}", _collectionUrl, e.Message);
                return false;
            }
        }
    }
}
