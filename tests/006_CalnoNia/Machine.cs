using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Backend;
using CalnoNia;
using CalnoNia.CommandHandlers;
using CalnoNia.Shared;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using UdcHost;
using Xunit;
using Registry = CalnoNia.Shared.Registry.Registry;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalnoNia.Tests
{
    /// <summary>
    /// The machine the plug-in runs on, made once per test run in a temporary folder from the
    /// sample setup data (stubs/setup): registry, Windows and app folders, the backend with its
    /// account service, and the signed PluginConfig.xml beside the plug-in that points at it.
    /// </summary>
    internal static class Machine
    {
        public const string PluginKey = @"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "calnonia-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string InfoDir = Path.Combine(Root, "Windows", "System32", "OOBE", "Info");
        public static readonly BackendServer Backend;

        static Machine()
        {
            string setup = Path.Combine(AppContext.BaseDirectory, "setup");
            foreach (string file in Directory.GetFiles(setup, "*", SearchOption.AllDirectories))
            {
                string target = Root + file.Substring(setup.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("windir", Path.Combine(Root, "Windows"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Environment.SetEnvironmentVariable("GEOID", "244");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(Path.Combine(Root, "backend.json"), new JObject
            {
                ["oobe"] = new JObject { ["accounts"] = new JArray("known@example.com") },
                ["metrics"] = new JObject { ["files"] = new JObject { ["subscription-1.3.xml"] = "<QualityStatsSubscription><App AppId=\"CalnoNia\" ReportUsageStatistics=\"true\" /></QualityStatsSubscription>" } },
            }.ToString());
            Backend = new BackendServer(port, Path.Combine(Root, "backend.json"));
            Backend.Start();

            var config = new XmlDocument { PreserveWhitespace = true };
            config.LoadXml("<Plugin><Settings><Setting key=\"Win10OobeUrl\">" + Backend.BaseUrl + "lps/win10/oobe/2.0/</Setting>"
                + "<Setting key=\"MetricsUrl\">" + Backend.BaseUrl + "metrics</Setting></Settings></Plugin>");
            XmlSigning.Sign(config);
            config.Save(Path.Combine(AppContext.BaseDirectory, "PluginConfig.xml"));

            PluginState.GetInstance().Init(Logger.SetPluginHostInvoker(new PluginHost(Backend.BaseUrl)));
            MetricsLogger.SetPluginHostInvoker(new PluginHost(Backend.BaseUrl));
        }

        /// <summary>
        /// Clears what the plug-in wrote: its registry state, the user's hive and the files it
        /// wrote for the apps.
        /// </summary>
        public static void Reset()
        {
            Backend.Data["oobe"]["accounts"] = new JArray("known@example.com");
            Delete(RegistryHive.LocalMachine, @"SOFTWARE\Evritra", "UDC");
            Delete(RegistryHive.LocalMachine, @"SOFTWARE\Evritra", "AnonymousMetrics");
            Delete(RegistryHive.Users, Environment.UserName + @"\SOFTWARE", "Evritra");
            Delete(RegistryHive.Users, Environment.UserName + @"\SOFTWARE", "PartnerShared");
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "Packages"), "*Response.xml", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(Path.Combine(Root, "Packages"), "OOBERegistationStatus.xml", SearchOption.AllDirectories)))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Runs a command, then waits for the user's choices that it saves in the background
        /// (OobeInfo.Init), whose last value is OOBEComplete.
        /// </summary>
        public static string Run(BaseHandler handler)
        {
            Registry.HKLM.Delete(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEComplete");
            string reply = handler.HandleCommand("{}");
            for (int i = 0; i < 50 && Registry.HKLM.GetX86(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEComplete") == null; i++)
            {
                Thread.Sleep(100);
            }
            return reply;
        }

        /// <summary>
        /// Deletes a key. Mono saves a changed key on a timer, even after the key was deleted,
        /// and can then overwrite a key made again under that name; so the values are removed
        /// and saved first.
        /// </summary>
        private static void Delete(RegistryHive hive, string parent, string name)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                RegistryKey key = root.OpenSubKey(parent + "\\" + name, true);
                if (key != null)
                {
                    Clear(key);
                    using (var parentKey = root.OpenSubKey(parent, true))
                    {
                        parentKey.DeleteSubKeyTree(name);
                    }
                }
            }
        }

        private static void Clear(RegistryKey key)
        {
            using (key)
            {
                foreach (string value in key.GetValueNames())
                {
                    key.DeleteValue(value);
                }
                foreach (string subKey in key.GetSubKeyNames())
                {
                    Clear(key.OpenSubKey(subKey, true));
                }
                key.Flush();
            }
        }

        public static void Set(string name, string value) => Registry.HKLM.Set(PluginKey, name, value, RegistryValueKind.String);

        public static string Get(string name) => Registry.HKLM.GetStr(PluginKey, name);

        /// <summary>
        /// The value of a key in a reply's first list (Capabilities or Settings).
        /// </summary>
        public static JToken Reply(string json, string key)
        {
            return JObject.Parse(json)["List"][0].First.First.Single(item => (string)item["Key"] == key)["Value"];
        }
    }
}
