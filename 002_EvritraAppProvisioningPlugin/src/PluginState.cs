using Evritra.AppProvisioningPlugin.Models;
using Evritra.AppProvisioningPlugin.ResponseTypes.ResponseBody;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.AppProvisioningPlugin
{
    /// <summary>
    /// Process-wide state of the plugin: what the host reported at init, the progress of each
    /// app's download and install, and the entitled apps that install at user level.
    /// </summary>
    public sealed class PluginState
    {
        private static readonly PluginState _instance = new PluginState();
        private readonly ConcurrentDictionary<string, AppProgress> _appProgress = new ConcurrentDictionary<string, AppProgress>();
        private HashSet<string> _userAccessLevelApps = new HashSet<string>();
        private IPluginHostInvoker _pluginHostInvoker;

        /// <summary>
        /// The host's version, from Get-UdcStatus; empty when it could not be read.
        /// </summary>
        public string UdcVersion { get; private set; } = string.Empty;

        /// <summary>
        /// The version of this plugin's assembly.
        /// </summary>
        public string PluginVersion { get; } = typeof(PluginState).Assembly.GetName().Version.ToString();

        /// <summary>
        /// The text of a failure during init, empty when there was none.
        /// </summary>
        public string InitError { get; private set; } = string.Empty;

        /// <summary>
        /// The text of a failure to read the host's version, empty when there was none.
        /// </summary>
        public string GetUdcVersionError { get; private set; } = string.Empty;

        /// <summary>
        /// The host's registered instance, from Get-UdcStatus, sent with every request.
        /// </summary>
        public string MtlsUri { get; private set; } = string.Empty;

        private PluginState()
        {
        }

        public static PluginState GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Keeps the host invoker and reads the host's version and registered instance.
        /// </summary>
        public void Init(IPluginHostInvoker pluginHostInvoker)
        {
            _pluginHostInvoker = pluginHostInvoker;
            try
            {
                ReadUdcStatus();
            }
            catch (Exception e)
            {
                GetUdcVersionError = e.Message;
                _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Get-UdcStatus failed: " + e.Message);
            }
        }

        /// <summary>
        /// Reads the version from JSON nested inside a string: the outer response carries
        /// cppCliMessage.response.data, and that text is itself JSON with a version field.
        /// </summary>
        private void ReadUdcStatus()
        {
            string getUdcStatusResponse = _pluginHostInvoker.Send("Get-UdcStatus", "");
            if (!string.IsNullOrEmpty(getUdcStatusResponse))
            {
                JObject udcStatusObject = (JObject)JsonConvert.DeserializeObject(getUdcStatusResponse);
                JToken udcDataToken = udcStatusObject?.SelectToken("cppCliMessage.response.data");
                string udcData = udcDataToken == null ? string.Empty : udcDataToken.Value<string>();
                JObject udcDataObject = (JObject)JsonConvert.DeserializeObject(udcData);
                UdcVersion = udcDataObject?.SelectToken("version")?.Value<string>() ?? string.Empty;
                MtlsUri = udcDataObject?.SelectToken("mtlsUri")?.Value<string>() ?? string.Empty;
            }
        }

        /// <summary>
        /// The last progress recorded for the app, or null when there is none.
        /// </summary>
        public AppProgress GetAppProgress(string l1FruPn, string moduleFruPn)
        {
            _appProgress.TryGetValue(l1FruPn + "|" + moduleFruPn, out var appProgress);
            return appProgress;
        }

        /// <summary>
        /// Records the app's progress in place of the last one; safe from any thread.
        /// </summary>
        public void SetAppProgress(AppProgress appProgress)
        {
            _appProgress[appProgress.L1FruPn + "|" + appProgress.ModuleFruPn] = appProgress;
        }

        /// <summary>
        /// Remembers which entitled apps have a module with the "user" access level.
        /// </summary>
        public void LoadUserAccessLevelApps(GetEntitledAppsResponseBody entitledApps)
        {
            _userAccessLevelApps = new HashSet<string>(
                from app in entitledApps?.Result?.SwList ?? Enumerable.Empty<EntitledAppResponse>()
                from module in app.ModuleList ?? Enumerable.Empty<ModuleListResponse>()
                where string.Equals(module.AccessLevel, "user", StringComparison.OrdinalIgnoreCase)
                select app.L1FruPn + "|" + module.ModuleFruPn);
        }

        /// <summary>
        /// True when the last entitled apps loaded list the app's module at the "user" access level.
        /// </summary>
        public bool IsEntitleAppUserAccessLevel(string l1FruPn, string moduleFruPn)
        {
            return _userAccessLevelApps.Contains(l1FruPn + "|" + moduleFruPn);
        }
    }
}
