// Example for part 007: initializes the usage metrics library against a backend, sends what an
// earlier run cached, logs two events and prints the status of each.
using System;
using System.Collections.Generic;
using System.IO;
using CalnoNia.Metrics;

namespace MetricsExample
{
    class Program
    {
        /// <summary>
        /// MetricsExample.exe &lt;backend url&gt; &lt;data folder&gt;
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: MetricsExample.exe <backend url> <data folder>");
                return 2;
            }

            string url = args[0].TrimEnd('/');
            var metrics = new EvritraQualityStats("MetricsExample", Path.Combine(args[1], "System"), Path.Combine(args[1], "User"),
                url + "/metrics/events", url + "/metrics/config/subscription-1.3.xml");
            Console.WriteLine("Subscription file: " + (CalnoNia.Metrics.Services.FileDownloader.DownloadSubscriptionFileResult)metrics.Initialize());
            Console.WriteLine("Metrics enabled: " + metrics.AreMetricsEnabled() + " (" + metrics.GetOptInSettingLocation() + ")");
            if (metrics.DoesCacheContainData())
            {
                Console.WriteLine("Cached events flushed: " + metrics.FlushCache());
            }
            Console.WriteLine("ExampleStarted: " + metrics.LogEventWaited("ExampleStarted", new Dictionary<string, string> { { "Version", "1.0" } }));
            Console.WriteLine("ExampleFinished: " + metrics.LogEventWaited("ExampleFinished", new Dictionary<string, string> { { "Result", "OK" } }));
            return 0;
        }
    }
}
