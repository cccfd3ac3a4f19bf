/*
 * Process-wide singleton that holds the plugin host invoker and the UDC version the host reports.
 * Init must run before LogMessage, since both the version query and logging use the invoker it
 * stores. Each Init call queries the host again.
 */
using CalnoNia.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalnoNia
{
    public sealed class PluginState
    {
        private static PluginState _instance = null;
        private IPluginHostInvoker _pluginHostInvoker;

        public string UdcVersion
        {
            get; set;
        }

        private PluginState()
        {
        }

        public static PluginState GetInstance()
        {
            if (_instance == null)
                _instance = new PluginState();
            return _instance;
        }

        public void Init(IPluginHostInvoker pluginHostInvoker)
        {
            _pluginHostInvoker = pluginHostInvoker;

            UdcVersion = GetUdcVersion();
        }

        private string GetUdcVersion()
        {
            // The host reply is JSON whose cppCliMessage.response.data field is itself a JSON
            // string, and the version field of that inner document is returned. An empty reply or
            // a missing token gives an empty string rather than null.
            string getUdcStatusResponse = _pluginHostInvoker.Send("Get-UdcStatus", "");
            if (!string.IsNullOrEmpty(getUdcStatusResponse))
            {
                JObject udcStatusObject = (JObject)JsonConvert.DeserializeObject(getUdcStatusResponse);
                JToken udcDataToken = udcStatusObject?.SelectToken("cppCliMessage.response.data");
                string udcData = udcDataToken == null ? string.Empty : udcDataToken.Value<string>();
                JObject udcDataObject = (JObject)JsonConvert.DeserializeObject(udcData);
                JToken udcVersionToken = udcDataObject?.SelectToken("version");
                return udcVersionToken == null ? string.Empty : udcVersionToken.Value<string>();
            }
            return string.Empty;
        }

        public void LogMessage(int severity, string message) => _pluginHostInvoker.LogMessage(severity, message);
    }
}
