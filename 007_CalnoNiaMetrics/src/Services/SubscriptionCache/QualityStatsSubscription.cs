using System.Xml.Serialization;

namespace CalnoNia.Metrics.Services.SubscriptionCache
{
    /// <summary>
    /// Content of the subscription file: global settings and, per application, whether it reports
    /// usage statistics and its own settings.
    /// </summary>
    public class QualityStatsSubscription
    {
        /// <summary>
        /// Global settings.
        /// </summary>
        [XmlArray("Settings")]
        [XmlArrayItem("Setting")]
        public QualityStatsSetting[] Settings { get; set; }

        /// <summary>
        /// Applications.
        /// </summary>
        [XmlElement("App")]
        public QualityStatsApp[] App { get; set; }
    }

    /// <summary>
    /// One setting: &lt;Setting Key="..." KeyValue="..."/&gt;.
    /// </summary>
    public class QualityStatsSetting
    {
        /// <summary>
        /// Setting name.
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>
        /// Setting value.
        /// </summary>
        [XmlAttribute]
        public string KeyValue { get; set; }
    }

    /// <summary>
    /// One application: &lt;App AppId="..." ReportUsageStatistics="true"&gt; with its settings.
    /// </summary>
    public class QualityStatsApp
    {
        /// <summary>
        /// Application id.
        /// </summary>
        [XmlAttribute]
        public string AppId { get; set; }

        /// <summary>
        /// "true" when the application may report usage statistics.
        /// </summary>
        [XmlAttribute]
        public string ReportUsageStatistics { get; set; }

        /// <summary>
        /// The application's settings.
        /// </summary>
        [XmlElement("Setting")]
        public QualityStatsSetting[] Setting { get; set; }
    }
}
