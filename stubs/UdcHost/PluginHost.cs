// Stand-in for the host service that loads the plug-ins: the host object a plug-in is created
// with. Its Send serves the two host commands the plug-ins call, Get-UdcStatus and
// Invoke-HttpRequest (an HTTP request to the backend); its LogMessage writes to standard error.
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UdcHost
{
    /// <summary>
    /// The host object handed to a plug-in's constructor.
    /// </summary>
    public class PluginHost
    {
        private static readonly HttpClient _httpClient = new HttpClient();
        private readonly string _backendUrl;

        /// <summary>
        /// A host whose HTTP requests go to the backend URL.
        /// </summary>
        public PluginHost(string backendUrl)
        {
            _backendUrl = backendUrl.TrimEnd('/');
        }

        /// <summary>
        /// Runs a host command and returns its JSON reply.
        /// </summary>
        public string Send(string command, string data)
        {
            switch (command)
            {
                case "Get-UdcStatus":
                    var status = new JObject { ["version"] = typeof(PluginHost).Assembly.GetName().Version.ToString(), ["mtlsUri"] = _backendUrl };
                    return Wrap(status.ToString(Formatting.None)).ToString(Formatting.None);
                case "Invoke-HttpRequest":
                    return InvokeHttpRequest((JObject)Parse(data));
                default:
                    return new JObject { ["isSuccess"] = false, ["error"] = "Unknown command: " + command }.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Writes a plug-in's log line to standard error.
        /// </summary>
        public void LogMessage(int severity, string msg)
        {
            Console.Error.WriteLine("[" + severity + "] " + msg);
        }

        private string InvokeHttpRequest(JObject request)
        {
            var message = new HttpRequestMessage(new HttpMethod(((string)request["httpMethod"]).ToUpperInvariant()), _backendUrl + (string)request["relativeUrl"]);
            var headers = request["headers"] as JObject ?? new JObject();
            if (request["payload"] != null)
            {
                message.Content = new StringContent(request["payload"].ToString(Formatting.None), Encoding.UTF8, (string)headers["Content-Type"] ?? "application/json");
            }
            foreach (var header in headers.Properties().Where(header => header.Name != "Content-Type"))
            {
                message.Headers.TryAddWithoutValidation(header.Name, (string)header.Value);
            }
            using (var response = _httpClient.SendAsync(message).Result)
            {
                var body = response.Content.ReadAsStringAsync().Result;
                JToken responseBody;
                try
                {
                    responseBody = Parse(body);
                }
                catch (JsonReaderException)
                {
                    responseBody = body;
                }
                var reply = Wrap(new JObject { ["responseBody"] = responseBody });
                reply.AddFirst(new JProperty("isSuccess", response.IsSuccessStatusCode));
                return reply.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Parses JSON text, leaving date strings as they are.
        /// </summary>
        private static JToken Parse(string json)
        {
            return JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private static JObject Wrap(JToken data)
        {
            return new JObject { ["cppCliMessage"] = new JObject { ["response"] = new JObject { ["data"] = data } } };
        }
    }
}
