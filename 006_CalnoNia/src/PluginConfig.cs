/*
 * Loads plugin settings lazily, once, from a PluginConfig.xml file into the OobeUrl and MetricsUrl
 * properties. The file is looked for in the application base directory, then beside the executing
 * assembly. It must pass a trust check by XMLFileValidator before it is parsed. A missing file, a
 * failed check or an exception leaves the defaults in place and is only logged. The nested DTO
 * turns the XML setting list into a key/value dictionary, and Setting controls how each value is
 * read from and written to XML text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities.SerializeUtil;
using CalnoNia.Shared;
using Newtonsoft.Json;

namespace CalnoNia
{
    public sealed class PluginConfig
    {
        /// <summary>
        /// Lazy creates the instance on the first access to Instance, so the file is read once per
        /// process, at first use.
        /// </summary>
        private static readonly Lazy<PluginConfig> instance = new Lazy<PluginConfig>(() => new PluginConfig());

        public static PluginConfig Instance => instance.Value;

        public string OobeUrl { get; private set; } = "https://id.example/lps/win10/oobe/2.0/";

        /// <summary>
        /// The usage metrics service (MetricsUrl); null when the config does not name one.
        /// </summary>
        public string MetricsUrl { get; private set; }

        public string ConfigFileName { get; private set; } = Path.Combine(AppContext.BaseDirectory, "PluginConfig.xml");

        private PluginConfig()
        {
            LoadFromFile();
        }

        private void LoadFromFile()
        {
            try
            {
                if (!File.Exists(ConfigFileName))
                {
                    Logger.Warn(string.Format("'{0}' is not exist.", ConfigFileName));
                    // Fallback path: the same file name in the executing assembly's directory.
                    // ConfigFileName keeps this path afterwards.
                    ConfigFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PluginConfig.xml");
                    Logger.Info(string.Format("'Use {0}' instead.", ConfigFileName));

                    if (!File.Exists(ConfigFileName))
                    {
                        Logger.Warn(string.Format("'{0}' is not exist.", ConfigFileName));
                        return;
                    }
                }

                PluginConfigDto pluginConfigDTO = null;

                #region Validate plugin config file.
                XMLFileValidator xmlFileValidator = new XMLFileValidator();
                TrustStatus trustStatus = xmlFileValidator.GetTrustStatus(ConfigFileName);
                // Any status other than TRUST_E_SUCCESS stops loading before the content is
                // parsed, so the defaults remain.
                if (trustStatus != TrustStatus.TRUST_E_SUCCESS)
                {
                    Logger.Warn(string.Format("Plugin config file validation failed! Trust status:{0}", trustStatus));
                    return;
                }
                #endregion

                string xmlContent = File.ReadAllText(ConfigFileName);
                pluginConfigDTO = PluginConfigDto.FromXml(xmlContent);
                if (pluginConfigDTO != null)
                {
                    // MetricsUrl is assigned before OobeUrl. If the Win10OobeUrl key is absent,
                    // the indexer throws KeyNotFoundException, which is caught below with
                    // MetricsUrl already set and OobeUrl still at its default. A file with no
                    // Settings element leaves PluginSettings null, and the resulting exception is
                    // caught the same way.
                    MetricsUrl = pluginConfigDTO.PluginSettings.TryGetValue("MetricsUrl", out string metricsUrl) ? metricsUrl : null;
                    OobeUrl = pluginConfigDTO.PluginSettings["Win10OobeUrl"];
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Read plugin config file failed! Exception:" + ex.Message);
            }
        }

        [XmlRoot("Plugin")]
        public sealed class PluginConfigDto : Serialization<PluginConfigDto>
        {
            private Setting[] _settings;

            [XmlArray("Settings"), XmlArrayItem("Setting")]
            public Setting[] Settings
            {
                get { return _settings; }
                // The dictionary is rebuilt whenever a non-null array is assigned; with duplicate
                // keys, the later setting wins. A null array leaves any previous dictionary in
                // place.
                set
                {
                    _settings = value;
                    if (_settings != null)
                    {
                        PluginSettings = new Dictionary<string, string>();
                        foreach (Setting setting in _settings)
                        {
                            PluginSettings[setting.Key] = setting.Value;
                        }
                    }
                }
            }

            [JsonIgnore, XmlIgnore]
            public Dictionary<string, string> PluginSettings { get; private set; }
        }

        public class Setting
        {
            [XmlAttribute("key")]
            public string Key { get; set; }

            [XmlText]
            public XmlNode[] ValueNode
            {
                // Text containing a double quote, <, :, > or a newline is written as a CDATA
                // section, and other text as a plain text node. For example, "a:b" becomes CDATA
                // and "abc" a text node, while an empty value writes nothing.
                get
                {
                    if (string.IsNullOrEmpty(Value))
                        return null;

                    if (!Regex.IsMatch(Value, "[\"<:>\\n]"))
                        return new XmlNode[1] { new XmlDocument().CreateTextNode(Value) };

                    return new XmlNode[1] { new XmlDocument().CreateCDataSection(Value) };
                }
                set
                {
                    // Only the first node is read, and its value is trimmed. An empty node array
                    // leaves Value unchanged.
                    if (value.Length != 0)
                    {
                        Value = value[0].Value?.Trim();
                    }
                }
            }

            [XmlIgnore]
            public string Value { get; set; }
        }
    }
}
