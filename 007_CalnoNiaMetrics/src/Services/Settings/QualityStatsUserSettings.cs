namespace CalnoNia.Metrics.Services.Settings
{
    /// <summary>
    /// Content of the user's UserSettings.xml: the opt in choice and the session.
    /// </summary>
    public class QualityStatsUserSettings
    {
        /// <summary>
        /// "True" or "False"; empty until the user chooses.
        /// </summary>
        public string UserOptedIn { get; set; }

        /// <summary>
        /// The current session.
        /// </summary>
        public QualityStatsSessionInformation SessionInformation { get; set; } = new QualityStatsSessionInformation();
    }

    /// <summary>
    /// The session part of UserSettings.xml.
    /// </summary>
    public class QualityStatsSessionInformation
    {
        /// <summary>
        /// Session id; empty when a new one is due.
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// UTC ticks when the session was created.
        /// </summary>
        public string SessionCreated { get; set; }

        /// <summary>
        /// UTC ticks when the last event was logged.
        /// </summary>
        public string LastEventLogged { get; set; }
    }
}
