/*
 * Tests a metrics client against a local backend server that the static constructor starts once
 * for the whole class. Before starting it, the constructor writes a JSON data file describing the
 * subscription files the server offers and a service that fails its first request. Each test
 * creates instances through Metrics, which takes its own folder under a temporary root. Instances
 * that share a folder share what is stored there, and several tests rely on that. Events collected
 * on the server are shared by every test and read back through Collected, filtered by event name,
 * so each test uses its own event names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Backend;
using CalnoNia.Metrics;
using CalnoNia.Metrics.CoreTypes;
using CalnoNia.Metrics.Services.FileDownloader;
using CalnoNia.Metrics.Services.Xml;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalnoNiaMetrics.Tests
{
    public class MetricsTests
    {
        /// <summary>
        /// Machine policy key written by the policy test and removed again in its finally block.
        /// </summary>
        private const string PolicyKey = @"SOFTWARE\Policies\Evritra\QualityStats";
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) makes the root unique per run, so
        /// leftovers from earlier runs are never reused.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "metrics-tests-" + Guid.NewGuid().ToString("N"));
        private static readonly BackendServer Server;

        /// <summary>
        /// Runs once, before any test. The root must exist before the registry path and data file
        /// point into it. The environment variable is set before any Registry call, so Mono's
        /// file-based registry lives under the root.
        /// </summary>
        static MetricsTests()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            // The entries under "files" are the subscriptions the tests treat as trusted, and the
            // one under "unsigned" is reported as Untrusted. short.xml allows zero minutes between
            // posts, which the session test uses to force a new session per event.
            var data = new JObject
            {
                ["metrics"] = new JObject
                {
                    ["files"] = new JObject
                    {
                        ["on.xml"] = Subscription("true", "30"),
                        ["off.xml"] = Subscription("false", "30"),
                        ["short.xml"] = Subscription("true", "0"),
                    },
                    ["unsigned"] = new JObject { ["unsigned.xml"] = Subscription("true", "30") },
                },
                // The account service answers its first request with 503.
                ["oobe"] = new JObject { ["unavailable"] = 1 },
            };
            string dataFile = Path.Combine(Root, "data.json");
            File.WriteAllText(dataFile, data.ToString());
            Server = new BackendServer(FreePort(), dataFile);
            Server.Start();
        }

        /// <summary>
        /// Values are concatenated without escaping, so callers pass only plain values such as
        /// "true" or "30". The App element gives app "Test" the setting Color=blue, which
        /// GetSettings returns.
        /// </summary>
        private static string Subscription(string collection, string minutesBetweenPosts)
        {
            return "<QualityStatsSubscription><Settings><Setting Key=\"ReportUsageStatistics\" KeyValue=\"" + collection + "\" />"
                + "<Setting Key=\"Session_MaxMinutesBetweenPosts\" KeyValue=\"" + minutesBetweenPosts + "\" /></Settings>"
                + "<App AppId=\"Test\" ReportUsageStatistics=\"true\"><Setting Key=\"Color\" KeyValue=\"blue\" /></App></QualityStatsSubscription>";
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port. The listener is stopped after reading
        /// the port, leaving it unused. The result is used for the server and for a collector
        /// address nothing listens on.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Only builds the path; a test that needs the folder to exist creates it itself.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Root, Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Metrics of app "Test" with the given subscription file; without collectorUp, events go
        /// to a closed port.
        /// </summary>
        private static EvritraQualityStats Metrics(string folder, string subscriptionFile, bool collectorUp = true)
        {
            // A port that was just freed has no listener, so sends to this collector fail.
            string collector = collectorUp ? Server.BaseUrl + "metrics/events" : "http://127.0.0.1:" + FreePort() + "/metrics/events";
            return new EvritraQualityStats("Test", Path.Combine(folder, "System"), Path.Combine(folder, "User"), collector, Server.BaseUrl + "metrics/config/" + subscriptionFile);
        }

        /// <summary>
        /// Session ids of the collected events with the given name, in the order they arrived.
        /// </summary>
        private static List<string> Collected(string eventName)
        {
            using (var client = new WebClient())
            {
                // The server returns a JSON array of strings, each an XML event. Two events named
                // "Cached" give a list of two session ids.
                return JArray.Parse(client.DownloadString(Server.BaseUrl + "metrics/events"))
                    .Select(e => XElement.Parse((string)e))
                    .Where(e => (string)e.Element("EventName") == eventName)
                    .Select(e => (string)e.Element("SessionId"))
                    .ToList();
            }
        }

        [Fact]
        public void FromDictionary_EscapesValuesOnce()
        {
            // "x&y<z" must become "x&amp;y&lt;z"; escaping twice would give "&amp;amp;".
            Assert.Equal("<root><Name>x&amp;y&lt;z</Name></root>", XmlString.FromDictionary(new Dictionary<string, string> { { "Name", "x&y<z" } }));
        }

        [Fact]
        public void DownloadFile_SuccessThenNotModified_NotFound_UnsignedIsUntrusted_ErrorsFail()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(folder);
            // MinValue means no earlier download is known. A success replaces it, and the second
            // request with that date returns NotModified.
            DateTime lastModified = DateTime.MinValue;
            string config = Server.BaseUrl + "metrics/config/";

            Assert.Equal(DownloadSubscriptionFileResult.Success, SubscriptionFileDownloader.DownloadFile(config + "on.xml", folder, "s.xml", ref lastModified));
            Assert.True(SubscriptionFileDownloader.IsFileTrusted(Path.Combine(folder, "s.xml"), false));
            Assert.NotEqual(DateTime.MinValue, lastModified);
            Assert.Equal(DownloadSubscriptionFileResult.NotModified, SubscriptionFileDownloader.DownloadFile(config + "on.xml", folder, "s.xml", ref lastModified));
            Assert.Equal(DownloadSubscriptionFileResult.NotFound, SubscriptionFileDownloader.DownloadFile(config + "none.xml", folder, "n.xml", ref lastModified));
            // Reset so the unsigned request is made without a date.
            lastModified = DateTime.MinValue;
            Assert.Equal(DownloadSubscriptionFileResult.Untrusted, SubscriptionFileDownloader.DownloadFile(config + "unsigned.xml", folder, "u.xml", ref lastModified));
            Assert.False(File.Exists(Path.Combine(folder, "u.xml")));
            // This URL reaches the account service that answers its first request with 503, so the
            // download fails.
            Assert.Equal(DownloadSubscriptionFileResult.Failed, SubscriptionFileDownloader.DownloadFile(Server.BaseUrl + "lps/win10/oobe/2.0/", folder, "e.xml", ref lastModified));
            // A file that cannot be saved keeps the date, so the next request downloads it again.
            Assert.Equal(DownloadSubscriptionFileResult.Failed, SubscriptionFileDownloader.DownloadFile(config + "on.xml", Path.Combine(folder, "missing"), "s.xml", ref lastModified));
            Assert.Equal(DateTime.MinValue, lastModified);
        }

        [Fact]
        public void HaveWeAttemptedToDownloadTheFile_DueTheNextDay_AndRecordsTheAttempt()
        {
            // With a one-day interval, a date from yesterday is due. The first call returns false
            // and writes today's date through the ref, so the second call reports the attempt.
            DateTime yesterday = DateTime.Now.AddDays(-1);
            Assert.False(SubscriptionFileDownloader.HaveWeAttemptedToDownloadTheFile(1, ref yesterday));
            Assert.Equal(DateTime.Now.Date, yesterday.Date);
            Assert.True(SubscriptionFileDownloader.HaveWeAttemptedToDownloadTheFile(1, ref yesterday));
        }

        [Fact]
        public void Initialize_DownloadsTheSubscriptionOnceADay_AndGetSettingsReadsIt()
        {
            string folder = NewFolder();
            EvritraQualityStats metrics = Metrics(folder, "on.xml");

            // Nothing has been downloaded yet, so there are no settings.
            Assert.Null(metrics.GetSettings());
            Assert.Equal((int)DownloadSubscriptionFileResult.Success, metrics.Initialize());
            Assert.Equal("blue", metrics.GetSettings()["Color"]);
            // A new instance on the same folder sees today's attempt and does not download again.
            Assert.Equal((int)DownloadSubscriptionFileResult.AlreadyAttemptedDownloadToday, Metrics(folder, "on.xml").Initialize());
        }

        [Fact]
        public void LogEventWaited_SendsOrCaches_AndFlushCacheSendsTheCachedEvents()
        {
            string folder = NewFolder();
            EvritraQualityStats metrics = Metrics(folder, "on.xml");
            metrics.Initialize();
            Assert.Equal(LogEventStatus.SuccessfullySent, metrics.LogEventWaited("Sent", new Dictionary<string, string> { { "Tag", "1" } }));
            Assert.Single(Collected("Sent"));

            // The offline instance shares the folder and therefore the cache. Both of its events
            // are cached, and its own flush fails because the collector is closed.
            EvritraQualityStats offline = Metrics(folder, "on.xml", false);
            Assert.Equal(LogEventStatus.Cached, offline.LogEventWaited("Cached", null));
            Assert.Equal(LogEventStatus.Cached, offline.LogEventWaited("Cached", null));
            Assert.False(offline.FlushCache());
            Assert.True(metrics.DoesCacheContainData());
            Assert.Empty(Collected("Cached"));

            // Flushing from the online instance sends both cached events and empties the cache.
            Assert.True(metrics.FlushCache());
            Assert.Equal(2, Collected("Cached").Count);
            Assert.False(metrics.DoesCacheContainData());
        }

        [Fact]
        public void Session_KeptBetweenPosts_NewAfterResetOrTooLongAGap()
        {
            // Two events in a row share a session id, and ResetSession starts a new one. With
            // short.xml's zero-minute gap, each event starts a new session, so two events give two
            // distinct ids.
            EvritraQualityStats metrics = Metrics(NewFolder(), "on.xml");
            metrics.Initialize();
            metrics.LogEventWaited("Session", null);
            metrics.LogEventWaited("Session", null);
            metrics.ResetSession();
            metrics.LogEventWaited("Session", null);
            EvritraQualityStats shortGap = Metrics(NewFolder(), "short.xml");
            shortGap.Initialize();
            shortGap.LogEventWaited("ShortGap", null);
            shortGap.LogEventWaited("ShortGap", null);

            List<string> sessions = Collected("Session");
            Assert.Equal(sessions[0], sessions[1]);
            Assert.NotEqual(sessions[1], sessions[2]);
            Assert.Equal(2, Collected("ShortGap").Distinct().Count());
        }

        [Fact]
        public void Collection_PolicyOverSubscriptionOverOptIn()
        {
            string folder = NewFolder();
            EvritraQualityStats metrics = Metrics(folder, "on.xml");
            metrics.Initialize();
            // With a subscription that allows collection and no stored choice, the user setting
            // enables metrics.
            Assert.Equal(SettingReason.EnabledByUserSetting, metrics.GetOptInSettingLocation());
            metrics.SetUserOptInState(false);
            // A new instance whose first call writes the session keeps the stored opt out.
            metrics = Metrics(folder, "on.xml");
            metrics.ResetSession();
            Assert.False(metrics.AreMetricsEnabled());
            Assert.Equal(SettingReason.DisabledByUserSetting, metrics.GetOptInSettingLocation());
            // Opting out is the user's own setting, so the user may change it back.
            Assert.True(metrics.CanUserChangeOptinSetting());
            Assert.Equal(LogEventStatus.NotSent, metrics.LogEventWaited("OptedOut", null));

            // A subscription that disables collection overrides the user, who cannot change it.
            EvritraQualityStats off = Metrics(NewFolder(), "off.xml");
            off.Initialize();
            Assert.False(off.AreMetricsEnabled());
            Assert.Equal(SettingReason.DisabledBySubscription, off.GetOptInSettingLocation());
            Assert.False(off.CanUserChangeOptinSetting());

            try
            {
                // Policy value 1 enables both the instance whose subscription disables collection
                // and the instance that opted out. Value 0 disables even a fresh instance whose
                // subscription allows collection.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + PolicyKey, "ReportUsageStatistics", 1, RegistryValueKind.DWord);
                Assert.True(off.AreMetricsEnabled());
                Assert.True(metrics.AreMetricsEnabled());
                Assert.Equal(SettingReason.EnabledByPolicy, off.GetOptInSettingLocation());
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + PolicyKey, "ReportUsageStatistics", 0, RegistryValueKind.DWord);
                Assert.Equal(SettingReason.DisabledByPolicy, Metrics(NewFolder(), "on.xml").GetOptInSettingLocation());
            }
            finally
            {
                // Passing false means no exception if the key is already gone, and removing it
                // keeps the policy from affecting other tests.
                Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            }
        }
    }
}
