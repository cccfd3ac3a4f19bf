namespace CalnoNia.Metrics.Services.Settings
{
    /// <summary>
    /// Content of the machine's Settings.xml.
    /// </summary>
    public class QualityStatsSystemSettings
    {
        /// <summary>
        /// Days between subscription file checks.
        /// </summary>
        public string NumberofDaysBetweenSubscriptionFileDownloads { get; set; }

        /// <summary>
        /// Last modified date the server gave for the subscription file.
        /// </summary>
        public string SubscriptionFileLastModified { get; set; }

        /// <summary>
        /// When the subscription file was last checked.
        /// </summary>
        public string SubscriptionFileLastChecked { get; set; }
    }
}
