// Stand-in for the usage metrics cloud service of 007: it collects the posted metric events
// (GET lists them) and serves the subscription files of the data file's "metrics" section,
// signed as the maker signs what it publishes (those under "unsigned" are served as they are).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// /metrics/events (POST collects an event, GET lists them) and /metrics/config/&lt;file&gt;.
    /// </summary>
    public sealed class MetricsService : IBackendService
    {
        private const string ConfigPath = "/metrics/config/";
        private readonly List<string> _events = new List<string>();
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly DateTime _lastModified;

        public MetricsService(JObject data)
        {
            // Whole seconds, as HTTP dates carry them.
            DateTime now = DateTime.UtcNow;
            _lastModified = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            foreach (JProperty file in data["metrics"]?["files"] ?? new JObject())
            {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml((string)file.Value);
                XmlSigning.Sign(doc);
                _files[file.Name] = Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            foreach (JProperty file in data["metrics"]?["unsigned"] ?? new JObject())
            {
                _files[file.Name] = Encoding.UTF8.GetBytes((string)file.Value);
            }
        }

        public bool Handle(HttpListenerContext context, string body)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/metrics/events")
            {
                lock (_events)
                {
                    if (context.Request.HttpMethod == "POST")
                    {
                        _events.Add(body);
                        Console.WriteLine(body);
                        BackendServer.Reply(context, 200, "text/plain", "OK");
                    }
                    else
                    {
                        BackendServer.Reply(context, 200, "application/json", JsonConvert.SerializeObject(_events));
                    }
                }
                return true;
            }
            if (!path.StartsWith(ConfigPath) || !_files.TryGetValue(path.Substring(ConfigPath.Length), out byte[] file))
            {
                return false;
            }
            string since = context.Request.Headers["If-Modified-Since"];
            if (since != null && DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime sinceDate) && sinceDate >= _lastModified)
            {
                BackendServer.Reply(context, 304, "text/plain", "");
                return true;
            }
            context.Response.AddHeader("Last-Modified", _lastModified.ToString("r"));
            BackendServer.Reply(context, 200, "application/xml", file);
            return true;
        }
    }
}
