using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CalnoNia.Metrics;

namespace CalnoNia.Shared
{
    /// <summary>
    /// Sends the setup events through the usage metrics library as the app "CalnoNia", to the
    /// metrics service that PluginConfig.xml names (MetricsUrl); the library keeps its settings
    /// and the events it could not send in the plug-in's local app data folder.
    /// </summary>
    public class ReportMetrics
    {
        private readonly EvritraQualityStats _qualityStats;
        private readonly string _oobeVersion;
        private readonly string _country;

        /// <summary>
        /// optIn is the user's opt in to usage statistics; the subscription file is checked at
        /// once.
        /// </summary>
        public ReportMetrics(string oobeVersion, string country, bool optIn)
        {
            _oobeVersion = oobeVersion;
            _country = country;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra", "CalnoNia", "Metrics");
            string url = PluginConfig.Instance.MetricsUrl?.TrimEnd('/');
            _qualityStats = new EvritraQualityStats("CalnoNia", folder, folder, url + "/events", url + "/config/subscription-1.3.xml");
            _qualityStats.SetUserOptInState(optIn);
            _qualityStats.Initialize();
        }

        /// <summary>
        /// Starts a new session with the next event.
        /// </summary>
        public void ResetData()
        {
            _qualityStats.ResetSession();
        }

        /// <summary>
        /// Sends the event with its tags, the plug-in version and the country (a tag of the same
        /// name wins); true when it was sent or cached for a later send. The library sends each
        /// tag as an XML element, so tag names are XML-encoded ("3rdPartyStatus" becomes
        /// "_x0033_rdPartyStatus").
        /// </summary>
        public bool CallLogEventWaited(string eventName, Dictionary<string, string> tags)
        {
            var parameters = new Dictionary<string, string> { ["PluginVersion"] = _oobeVersion, ["Country"] = _country };
            foreach (var tag in tags)
            {
                parameters[XmlConvert.EncodeLocalName(tag.Key)] = tag.Value;
            }
            LogEventStatus status = _qualityStats.LogEventWaited(eventName, parameters);
            MetricsLogger.PluginHostInvoker?.LogMessage(LogLevel.INFO, "Metric " + eventName + ": " + status);
            return status != LogEventStatus.NotSent;
        }
    }
}
