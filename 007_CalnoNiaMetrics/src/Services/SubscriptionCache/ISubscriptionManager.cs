/*
 * Contract for the subscription file: whether it loaded, per-application settings and
 * data-collection flags, timing limits, and downloading the file.
 */
using CalnoNia.Metrics.CoreTypes;
using CalnoNia.Metrics.Services.FileDownloader;
using System;
using System.Collections.Generic;

namespace CalnoNia.Metrics.Services.SubscriptionCache
{
    interface ISubscriptionManager
    {
        /// <summary>
        /// Returns true if subscription file was loaded
        /// </summary>
        bool SubscriptionFileLoaded
        {
            get;
        }

        /// <summary>
        /// Get all settings for a application
        /// </summary>
        /// <param name="appId"> Application ID</param>
        Dictionary<string, string> GetSettings(string appId);
        /// <summary>
        /// These three methods take an application id plus a setting name.
        /// </summary>
        bool DataCollectionEnabled(string appId, string setting);
        bool DataCollectionSetByAdminOrEvritra(string appId, string setting);
        /// <summary>
        /// Returns the SettingReason that says where the setting's current state comes from.
        /// </summary>
        SettingReason DataCollectionGetLocation(string appId, string setting);
        uint GetDaysBetweenSubscriptionDownloads();
        int GetMaxMinutesBetweenPosts();
        int GetMaxMinutesForSession();

        /// <summary>
        /// Both dates are passed by reference, so the implementation may write them back; the
        /// result reports the download outcome.
        /// </summary>
        DownloadSubscriptionFileResult DownloadSubscriptionFile(uint MinDaysBetweenFileDownloads, ref DateTime lastModifiedDate, ref DateTime lastcheckedDate);
        string GetSettingsValue(string settingName);
    }
}
