using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using Backend;
using Evritra.AppProvisioningPlugin;
using Evritra.AppProvisioningPlugin.Cryptography;
using Newtonsoft.Json.Linq;
using UdcHost;
using Xunit;

namespace Evritra.AppProvisioningPlugin.Tests
{
    /// <summary>
    /// The plug-in as UdcHost runs it: created with UdcHost's host object, whose requests go to
    /// the backend started here on a free loopback port with data made in a temporary folder.
    /// </summary>
    public class PluginTests
    {
        internal static readonly string Device = new string('a', 64);
        internal static readonly string OtherDevice = new string('b', 64);
        internal static readonly string ReportDevice = new string('c', 64);
        internal const string SampleL1 = "0a1b2c3d4e5f60718293a4b5c6d7e8f9";
        internal const string SampleModule = "11112222333344445555666677778888";
        internal const string UserL1 = "5f4dcc3b5aa765d61d8327deb882cf99";
        internal const string UserModule = "aaaabbbbccccddddeeeeffff00001111";
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "aps-tests-" + Guid.NewGuid().ToString("N"));
        internal static readonly BackendServer Server;
        internal static readonly AppProvisioningPlugin Plugin;

        static PluginTests()
        {
            Directory.CreateDirectory(Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            var module = new JObject { ["moduleFruPn"] = SampleModule, ["accessLevel"] = "system", ["moduleName"] = "SampleApp", ["downloadFrom"] = "store", ["licenseKey"] = "SAMPLE-1111", ["redemptionUrl"] = "http://127.0.0.1/redeem?key=MyPlaceHolder4ActivationKey" };
            var userModule = new JObject { ["moduleFruPn"] = UserModule, ["accessLevel"] = "user", ["moduleName"] = "PhotoStudio", ["downloadFrom"] = "store", ["licenseKey"] = "PHOTO-2222", ["redemptionUrl"] = "http://127.0.0.1/redeem?key=MyPlaceHolder4ActivationKey" };
            var data = new JObject
            {
                ["provisioning"] = new JObject
                {
                    ["devices"] = new JObject { [Device] = new JArray(SampleL1, UserL1), [OtherDevice] = new JArray(), [ReportDevice] = new JArray(SampleL1) },
                    ["software"] = new JArray(
                        new JObject { ["l1FruPn"] = SampleL1, ["name"] = "Sample App", ["moduleList"] = new JArray(module) },
                        new JObject { ["l1FruPn"] = UserL1, ["name"] = "Photo Studio", ["moduleList"] = new JArray(userModule) })
                }
            };
            File.WriteAllText(Path.Combine(Root, "backend.json"), data.ToString());

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new BackendServer(port, Path.Combine(Root, "backend.json"));
            Server.Start();
            Plugin = new AppProvisioningPlugin(new PluginHost(Server.BaseUrl));
            Plugin.Init();
        }

        internal static JToken Send(string command, object data)
        {
            return JToken.Parse(Plugin.OnNotification(command, JObject.FromObject(data).ToString()));
        }

        internal static JToken Result(JToken reply)
        {
            return reply.SelectToken("cppCliMessage.response.data.responseBody.result");
        }

        private static object Value(string key, string name)
        {
            using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
            {
                return registryKey?.GetValue(name);
            }
        }

        [Fact]
        public void InitAndStop_WriteThePluginKey()
        {
            const string pluginKey = @"SOFTWARE\Evritra\UDC\UdcPlugins\AppProvisioningPlugin";
            Plugin.Init();
            Assert.Equal(typeof(PluginHost).Assembly.GetName().Version.ToString(), Value(pluginKey, "UdcVersion"));
            Assert.Equal(1, Value(pluginKey, "Status"));
            Assert.Equal(1, Value(@"SOFTWARE\Evritra\UDC", "extension-support"));

            Plugin.Stop();
            Assert.Equal(0, Value(pluginKey, "Status"));
        }

        [Fact]
        public void IsEntitled_AnswersForTheDevice()
        {
            Assert.True((bool)Result(Send("IS-ENTITLED", new { deviceId = Device }))["hasEntitlement"]);
            Assert.False((bool)Result(Send("IS-ENTITLED", new { deviceId = OtherDevice }))["hasEntitlement"]);
        }

        [Fact]
        public void GetEntitledApps_DecryptsKeysAndRemembersUserLevelApps()
        {
            var apps = Result(Send("GET-ENTITLEDAPPS", new { deviceId = Device }))["swList"];

            Assert.Equal(2, apps.Count());
            Assert.Equal("SAMPLE-1111", (string)apps[0]["moduleList"][0]["licenseKey"]);
            Assert.Equal("http://127.0.0.1/redeem?key=PHOTO-2222", (string)apps[1]["moduleList"][0]["redemptionUrl"]);
            Assert.True(PluginState.GetInstance().IsEntitleAppUserAccessLevel(UserL1, UserModule));
            Assert.False(PluginState.GetInstance().IsEntitleAppUserAccessLevel(SampleL1, SampleModule));
            Assert.Empty(Result(Send("GET-ENTITLEDAPPS", new { deviceId = OtherDevice }))["swList"]);
        }

        [Fact]
        public void GetAppsRedemptionCodes_DecryptsTheKey_AndPassesAFailureOn()
        {
            var info = Result(Send("GET-APPSREDEMPTIONCODES", new { deviceId = Device, l1FruPn = UserL1, moduleFruPn = UserModule }))["redemptionInfo"];
            Assert.Equal("PHOTO-2222", (string)info["licenseKey"]);
            Assert.Equal("http://127.0.0.1/redeem?key=PHOTO-2222", (string)info["redemptionUrl"]);

            var refused = Result(Send("GET-APPSREDEMPTIONCODES", new { deviceId = OtherDevice, l1FruPn = UserL1, moduleFruPn = UserModule }));
            Assert.Equal(1, (int)refused["code"]);
        }

        [Fact]
        public void ProgressReports_ReachTheBackendUntilCleared()
        {
            const string date = "2024-01-02T03:04:05-05:00";
            Send("DOWNLOADPROGRESS", new { deviceId = ReportDevice, l1FruPn = SampleL1, moduleFruPn = SampleModule, action = 0, fileName = "SampleApp.CAB", progress = 40, custDeviceDate = date });
            var reports = Result(Send("INSTALLPROGRESS", new { deviceId = ReportDevice, l1FruPn = SampleL1, moduleFruPn = SampleModule, action = 2, custDeviceDate = date }))["reports"];

            Assert.Equal(new[] { "downloadProgress", "installProgress" }, reports.Select(r => (string)r["type"]));
            Assert.Equal(40, (int)reports[0]["parameters"]["progress"]);
            Assert.Null(reports[0]["parameters"]["deviceId"]);
            Assert.Equal(2, (int)Result(Send("CLEARUSERSOFTWARE", new { deviceId = ReportDevice }))["cleared"]);
        }

        [Fact]
        public void InstallWithoutFiles_IsReportedAsCancelledDownload()
        {
            Assert.Equal("Process Started", (string)Send("INSTALL-ENTITLEDAPPS", new { deviceId = Device, l1FruPn = UserL1, moduleFruPn = UserModule })["Message"]);

            JToken progress = null;
            for (var i = 0; i < 50 && progress?["ActionStatus"]?.Value<int>() != 0; i++)
            {
                System.Threading.Thread.Sleep(100);
                progress = Send("GET-DOWNLOADANDINSTALLPROGRESS", new { l1FruPn = UserL1, moduleFruPn = UserModule });
            }
            Assert.Equal(3, (int)progress["ActionResult"]["status"]);
            Assert.Equal((int)AppStep.DOWNLOAD, (int)progress["ActionResult"]["step"]);
        }

        [Theory]
        [InlineData("FOO", "{}", "Command not supported")]
        [InlineData("IS-ENTITLED", "", "Invalid data")]
        [InlineData("GET-ENTITLEDAPPS", "{\"deviceId\":\"A1\"}", "Invalid Device ID")]
        [InlineData("CLEARUSERSOFTWARE", "{}", "The deviceId parameter is empty.")]
        [InlineData("INSTALL-ENTITLEDAPPS", "{\"deviceId\":\"" + "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa" + "\",\"l1FruPn\":\"" + SampleL1 + "\"}", "The moduleFruPn parameter is empty.")]
        [InlineData("DOWNLOADPROGRESS", "{\"deviceId\":\"" + "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa" + "\",\"l1FruPn\":\"" + SampleL1 + "\",\"moduleFruPn\":\"" + SampleModule + "\",\"fileName\":\"a.cab\",\"progress\":101,\"custDeviceDate\":\"2024-01-02T03:04:05-05:00\"}", "The progress parameter is invalid.")]
        [InlineData("GET-DOWNLOADANDINSTALLPROGRESS", "{\"l1FruPn\":\"" + SampleL1 + "\",\"moduleFruPn\":\"x\"}", "The moduleFruPn parameter is invalid.")]
        [InlineData("CANCELDOWNLOAD", "{}", "Download could not be aborted")]
        public void Refusals_AnswerWithoutTheBackend(string command, string data, string expected)
        {
            Assert.Contains(expected, Plugin.OnNotification(command, data));
        }

        [Theory]
        [InlineData("", "")]
        [InlineData("OnRequest", "OnRequest")]
        [InlineData("a,b", "")]
        public void LicenseKeysThatAreNotThreeParts_AreNotDecrypted(string licenseKey, string expected)
        {
            Assert.Equal(expected, AppProvisioningAgent.GetPlainTextLicense(licenseKey, new EccKeys().PrivateKey));
        }
    }
}
