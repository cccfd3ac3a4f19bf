/*
 * Exposes the subscription file download interval in days and its last-modified and last-checked
 * timestamps.
 */
using System;

namespace CalnoNia.Metrics.Services.Settings
{
    interface ISystemSettingsManager
    {
        uint NumberofDaysBetweenSubscriptionFileDownloads { get; set; }
        DateTime SubscriptionFileLastModified { get; set; }
        DateTime SubscriptionFileLastChecked { get; set; }

    }
}
