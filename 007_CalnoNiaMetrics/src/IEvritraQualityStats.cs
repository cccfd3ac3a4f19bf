using System.Collections.Generic;
using System.Management;
using System.Linq;
using System.Runtime.Serialization.Json;
using CalnoNia.Metrics.Common.Logging;
using CalnoNia.Metrics.CoreTypes;
using CalnoNia.Metrics.Services.ConversionManager;
using CalnoNia.Metrics.Services.EventOfflineCache;
using CalnoNia.Metrics.Services.FileDownloader;
using CalnoNia.Metrics.Services.Settings;
using CalnoNia.Metrics.Services.SubscriptionCache;

namespace CalnoNia.Metrics
{
    /// <summary>
    /// Contract for the usage-statistics entry point: callers initialize it once, then log events
    /// only while data collection is enabled by policy, subscription or user opt in.
    /// </summary>
    interface IEvritraQualityStats
    {
        /// <summary>
        /// Initializes EvritraQualityStats object, validates subscription file
        /// </summary>
        /// <param name="threaded">Tells if subscription validation is executed on background</param>
        /// <returns>Initialization status</returns>
        int Initialize(bool threaded = false);

        /// <summary>
        /// Resets session ID to disable data collection. New random session ID is generated in next data collection event
        /// </summary>
        void ResetSession();

        /// <summary>
        /// Cancels processing in a worker thread
        /// </summary>
        void Cancel();

        /// <summary>
        /// Returns the setting for data collection based on registry values
        /// </summary>
        /// <returns>If true, data collection is enabled based on opt in setting</returns>
        bool AreMetricsEnabled();

        /// <summary>
        /// Returns True if allowed by policy
        /// </summary>
        /// <returns>User can opt in/out</returns>
        bool CanUserChangeOptinSetting();

        /// <summary>
        /// Returns location of opt in/out setting. Explains why setting is in current state
        /// </summary>
        /// <returns>Reason why opt in/out is in current state</returns>
        SettingReason GetOptInSettingLocation();

        /// <summary>
        /// Gets plugin specific settings from event subscription file
        /// </summary>
        /// <returns>Settings as Dictionary<string, string></returns>
        Dictionary<string, string> GetSettings();

        /// <summary>
        /// Set or clear the user allows data collection flag
        /// </summary>
        /// <param name="userOptedIn">User setting</param>
        void SetUserOptInState(bool userOptedIn);

        /// <summary>
        /// Logs new usage event in a thread
        /// </summary>
        /// <param name="eventName">Analytics event name</param>
        /// <param name="eventParms">Analytics event parameters</param>
        /// <param name="priority">Event priority can be Normal or High (Offline cache will attempt to send immediately!)</param>
        void LogEvent(string eventName, Dictionary<string, string> eventParms, string eventCategory = null, string eventSubCategory = null, EventPriority priority = EventPriority.Normal);

        /// <summary>
        /// Logs new usage event without processing it in a thread
        /// </summary>
        /// <param name="eventName">Analytics event name</param>
        /// <param name="eventParms">Analytics event parameters</param>
        /// <param name="priority">Event priority can be Normal or High (Offline cache will attempt to send immediately!)</param>
        LogEventStatus LogEventWaited(string eventName, Dictionary<string, string> eventParms, string eventCategory = null, string eventSubCategory = null, EventPriority priority = EventPriority.Normal);

        /// <summary>
        /// Event cache status
        /// </summary>
        /// <returns>True if cache file contains user/system locked event data</returns>
        bool DoesCacheContainData();

        /// <summary>
        /// Flushes offline cache to be sent up
        /// </summary>
        /// <returns>True if success</returns>
        bool FlushCache();
        
    }

    /// <summary>
    /// Result of a waited log call, so the caller can tell an event sent now from one left in the
    /// offline cache.
    /// </summary>
    public enum LogEventStatus
    {
        SuccessfullySent,
        /// <summary>
        /// The event was stored in the offline cache and will be sent on a later flush.
        /// </summary>
        Cached,
        /// <summary>
        /// The event was neither sent nor cached, for example when data collection is disabled.
        /// </summary>
        NotSent
    }

}
