/*
 * Runs the app-provisioning plug-in end to end. The static constructor points the registry at a
 * temporary folder, writes cabinet and script files and a backend.json that lists four devices and
 * their software, starts BackendServer on a free loopback port, and creates and initialises one
 * plug-in whose PluginHost sends to that server. Most tests send commands through OnNotification
 * and read the backend's answer from inside the host's reply envelope; the install tests poll the
 * progress command until a condition holds. Every test shares that one plug-in and server, and the
 * Cleanup fixture stops the server and deletes what the run made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Backend;
using Evritra.AppProvisioningPlugin;
using Evritra.AppProvisioningPlugin.Cryptography;
using Evritra.AppProvisioningPlugin.Models;
using Evritra.AppProvisioningPlugin.ResponseTypes.ResponseBody;
using Evritra.Managers.AppProvisioningPlugin;
using Newtonsoft.Json.Linq;
using UdcHost;
using Xunit;

namespace Evritra.AppProvisioningPlugin.Tests
{
    /// <summary>
    /// The plug-in as UdcHost runs it: created with UdcHost's host object, whose requests go to
    /// the backend started here on a free loopback port with data made in a temporary folder.
    /// </summary>
    public class PluginTests : IClassFixture<PluginTests.Cleanup>
    {
        /// <summary>
        /// Stops the backend and removes what the tests made once they are done.
        /// </summary>
        public sealed class Cleanup : IDisposable
        {
            public void Dispose()
            {
                Server.Dispose();
                Directory.Delete(Root, true);
                // Only scripts named with this run's suffix are removed from the shared download
                // folder, so files from other runs stay.
                foreach (var script in Directory.GetFiles(DownloadDirectory, "*" + Run + ".PS1"))
                {
                    File.Delete(script);
                }
            }
        }

        /// <summary>
        /// Device IDs are 64 characters long; the refusal theory shows that a short ID such as A1
        /// gets Invalid Device ID.
        /// </summary>
        internal static readonly string Device = new string('a', 64);
        internal static readonly string OtherDevice = new string('b', 64);
        internal static readonly string ReportDevice = new string('c', 64);
        internal static readonly string PhotoDevice = new string('d', 64);
        /// <summary>
        /// Part numbers are 32 hex digits; each app pairs an L1 number with a module number, and
        /// Empty uses its L1 number for both.
        /// </summary>
        internal const string SampleL1 = "0a1b2c3d4e5f60718293a4b5c6d7e8f9";
        internal const string SampleModule = "11112222333344445555666677778888";
        internal const string UserL1 = "5f4dcc3b5aa765d61d8327deb882cf99";
        internal const string UserModule = "aaaabbbbccccddddeeeeffff00001111";
        internal const string EmptyL1 = "e0e0e0e0e0e0e0e0e0e0e0e0e0e0e0e0";
        internal const string BigL1 = "b1b1b1b1b1b1b1b1b1b1b1b1b1b1b1b1";
        internal const string BigModule = "b2b2b2b2b2b2b2b2b2b2b2b2b2b2b2b2";
        /// <summary>
        /// Eight hex characters of a new GUID make the temporary folder and the module names unique
        /// to this run, e.g. aps-tests-1a2b3c4d and Sample1a2b3c4d.
        /// </summary>
        internal static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "aps-tests-" + Run);
        internal static readonly string Marker = Path.Combine(Root, "installed");
        /// <summary>
        /// Built from backslash-separated segments; the tests expect an app's folder, named after
        /// its module, to be gone from here once its install or cancel ends.
        /// </summary>
        internal static readonly string DownloadDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evritra\UDC", @"Download\APS");
        internal static readonly BackendServer Server;
        internal static readonly AppProvisioningPlugin Plugin;

        /// <summary>
        /// Sample (system level): a cabinet with install.ps1, which leaves the marker file, and a
        /// check script that looks for it, both writing more than a pipe holds; Photo (user
        /// level): only a check script, which fails; Big: a large file served slowly; Empty: no
        /// files.
        /// </summary>
        static PluginTests()
        {
            // The registry is moved before the plug-in is created, so the HKLM values it writes,
            // which InitAndStop reads back, land in the temporary folder.
            Directory.CreateDirectory(Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            var files = Path.Combine(Root, "aps");
            Directory.CreateDirectory(Path.Combine(files, SampleModule));
            Directory.CreateDirectory(Path.Combine(files, UserModule));
            Directory.CreateDirectory(Path.Combine(files, BigModule));
            // install.ps1 writes the marker only when called with the install argument, then
            // prints 70000 characters, so whoever runs it has to drain its output or block on a
            // full pipe.
            File.WriteAllText(Path.Combine(Root, "install.ps1"), "param([string]$command)\nif ($command -eq 'install') { Set-Content -Path '" + Marker + "' -Value $command }\n'x' * 70000\n");
            // gcab packs install.ps1 into the Sample cabinet; the wait makes sure the cabinet
            // exists before the server can serve it.
            Process.Start("gcab", $"-c -n \"{Path.Combine(files, SampleModule, "Sample" + Run + ".CAB")}\" \"{Path.Combine(Root, "install.ps1")}\"").WaitForExit();
            // The check script floods its output as well, then exits 0 only when the marker
            // exists, and that decides whether Sample is reported as installed.
            File.WriteAllText(Path.Combine(files, SampleModule, "Sample" + Run + ".PS1"), "'x' * 70000\nif (Test-Path '" + Marker + "') { exit 0 }\nexit 1\n");
            // Photo gets a check script that always fails and no cabinet, so its install is
            // expected to end with status -1.
            File.WriteAllText(Path.Combine(files, UserModule, "Photo" + Run + ".PS1"), "exit 1\n");
            // 3 << 20 gives 3,145,728 zero bytes, large enough that the slowed download can be
            // cancelled part way.
            File.WriteAllBytes(Path.Combine(files, BigModule, "Big" + Run + ".CAB"), new byte[3 << 20]);

            // Device is entitled to Sample and Photo, OtherDevice to nothing, ReportDevice to
            // Empty and Big, and PhotoDevice to Photo alone. Empty's module has no folder under
            // aps, so it has no files to download.
            var data = new JObject
            {
                ["provisioning"] = new JObject
                {
                    ["downloadDelayMs"] = 20,
                    ["devices"] = new JObject { [Device] = new JArray(SampleL1, UserL1), [OtherDevice] = new JArray(), [ReportDevice] = new JArray(EmptyL1, BigL1), [PhotoDevice] = new JArray(UserL1) },
                    ["software"] = new JArray(
                        Software(SampleL1, SampleModule, "system", "Sample" + Run, "evritra", "SAMPLE-1111"),
                        Software(UserL1, UserModule, "user", "Photo" + Run, "evritra", "PHOTO-2222"),
                        Software(EmptyL1, EmptyL1, "system", "Empty", "store", ""),
                        Software(BigL1, BigModule, "system", "Big", "store", ""))
                }
            };
            File.WriteAllText(Path.Combine(Root, "backend.json"), data.ToString());

            // Port 0 lets the system pick a free loopback port, which is read and then released at
            // once so that BackendServer can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new BackendServer(port, Path.Combine(Root, "backend.json"));
            Server.Start();
            // This one plug-in is initialised here for every test; InitAndStop calls Init and Stop
            // again on the same instance.
            Plugin = new AppProvisioningPlugin(new PluginHost(Server.BaseUrl));
            Plugin.Init();
        }

        private static JObject Software(string l1FruPn, string moduleFruPn, string accessLevel, string moduleName, string downloadFrom, string licenseKey)
        {
            // Every module gets the same redemption URL with a placeholder, which the tests expect
            // to be replaced by the decrypted key, e.g. key=PHOTO-2222.
            var module = new JObject { ["moduleFruPn"] = moduleFruPn, ["accessLevel"] = accessLevel, ["moduleName"] = moduleName, ["downloadFrom"] = downloadFrom, ["licenseKey"] = licenseKey, ["redemptionUrl"] = "http://127.0.0.1/redeem?key=MyPlaceHolder4ActivationKey" };
            return new JObject { ["l1FruPn"] = l1FruPn, ["name"] = moduleName, ["moduleList"] = new JArray(module) };
        }

        /// <summary>
        /// The anonymous object is turned into JSON text, as UdcHost would pass it, and the
        /// plug-in's JSON reply is parsed.
        /// </summary>
        internal static JToken Send(string command, object data)
        {
            return JToken.Parse(Plugin.OnNotification(command, JObject.FromObject(data).ToString()));
        }

        /// <summary>
        /// Digs the backend's result out of the host's reply envelope; SelectToken returns null
        /// when any level of the path is missing.
        /// </summary>
        internal static JToken Result(JToken reply)
        {
            return reply.SelectToken("cppCliMessage.response.data.responseBody.result");
        }

        /// <summary>
        /// Reads HKLM, which MONO_REGISTRY_PATH has moved into the temporary folder; returns null
        /// when the key or the value is absent.
        /// </summary>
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
            // Init is expected to record the version that PluginHost reports for Get-UdcStatus and
            // to set Status to 1; Stop sets it back to 0.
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
            // Device has two entitlements and OtherDevice an empty list, so only the first answers
            // true.
            Assert.True((bool)Result(Send("IS-ENTITLED", new { deviceId = Device }))["hasEntitlement"]);
            Assert.False((bool)Result(Send("IS-ENTITLED", new { deviceId = OtherDevice }))["hasEntitlement"]);
        }

        [Fact]
        public void GetEntitledApps_DecryptsKeysAndRemembersUserLevelApps()
        {
            // Sample comes back before Photo, in backend.json order, with its key decrypted;
            // Photo's placeholder in the redemption URL is replaced. Of the two, only Photo, the
            // user-level app, is remembered in PluginState.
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

            // OtherDevice is not entitled to Photo, and the backend's refusal, code 1, is expected
            // to be passed on as the result.
            var refused = Result(Send("GET-APPSREDEMPTIONCODES", new { deviceId = OtherDevice, l1FruPn = UserL1, moduleFruPn = UserModule }));
            Assert.Equal(1, (int)refused["code"]);
        }

        [Fact]
        public void ProgressReports_ReachTheBackendUntilCleared()
        {
            const string date = "2024-01-02T03:04:05+08:00";
            // Both reports go to ReportDevice; they are expected back in the order they were sent,
            // with no deviceId among their parameters, and clearing the device counts both of
            // them.
            Send("DOWNLOADPROGRESS", new { deviceId = ReportDevice, l1FruPn = SampleL1, moduleFruPn = SampleModule, action = 0, fileName = "SampleApp.CAB", progress = 40, custDeviceDate = date });
            var reports = Result(Send("INSTALLPROGRESS", new { deviceId = ReportDevice, l1FruPn = SampleL1, moduleFruPn = SampleModule, action = 2, custDeviceDate = date }))["reports"];

            Assert.Equal(new[] { "downloadProgress", "installProgress" }, reports.Select(r => (string)r["type"]));
            Assert.Equal(40, (int)reports[0]["parameters"]["progress"]);
            Assert.Null(reports[0]["parameters"]["deviceId"]);
            Assert.Equal(2, (int)Result(Send("CLEARUSERSOFTWARE", new { deviceId = ReportDevice }))["cleared"]);
        }

        /// <summary>
        /// Polls GET-DOWNLOADANDINSTALLPROGRESS until the app's progress meets the condition.
        /// </summary>
        private static JToken WaitForProgress(string l1FruPn, string moduleFruPn, Func<JToken, bool> condition)
        {
            // Sleeps before every poll, for at most 300 polls of 100 ms, about 30 seconds; the
            // last progress is returned even if the condition never held, so the caller's asserts
            // then fail on its values.
            JToken progress = null;
            for (var i = 0; i < 300 && !(progress != null && condition(progress)); i++)
            {
                Thread.Sleep(100);
                progress = Send("GET-DOWNLOADANDINSTALLPROGRESS", new { l1FruPn, moduleFruPn })["ActionResult"];
            }
            return progress;
        }

        [Fact]
        public void InstallWithoutFilesOrCabinet_IsReportedAsCancelledDownloadOrFailedInstall()
        {
            // Empty has no files, so the first progress seen should already show status 3 at the
            // download step.
            Assert.Equal("Process Started", (string)Send("INSTALL-ENTITLEDAPPS", new { deviceId = ReportDevice, l1FruPn = EmptyL1, moduleFruPn = EmptyL1 })["Message"]);

            var progress = WaitForProgress(EmptyL1, EmptyL1, p => true);
            Assert.Equal(3, (int)progress["status"]);
            Assert.Equal((int)AppStep.DOWNLOAD, (int)progress["step"]);

            Assert.Equal("Process Started", (string)Send("INSTALL-ENTITLEDAPPS", new { deviceId = PhotoDevice, l1FruPn = UserL1, moduleFruPn = UserModule })["Message"]);
            // Photo has no cabinet and a failing check script, so its install step is expected to
            // end with status -1.
            Assert.Equal(-1, (int)WaitForProgress(UserL1, UserModule, p => (int)p["step"] == (int)AppStep.INSTALL)["status"]);
        }

        [Fact]
        public async Task DownloadOfFilesWithoutDeclaredSizes_Completes()
        {
            // The file declares no size, and the download must still report success.
            var file = new UdcFile { Name = "Photo" + Run + ".PS1", DownloadUrl = Server.BaseUrl + "aps/" + UserModule + "/Photo" + Run + ".PS1" };
            Assert.True(await DownloadManager.GetInstance().DownloadSoftwareAsync(new DownloadRequest(PhotoDevice, UserL1, UserL1, new List<UdcFile> { file })));
        }

        [Fact]
        public void InstallEntitledApps_DownloadsInstallsChecksAndRemovesTheFiles()
        {
            // The marker is deleted first, so that only install.ps1, run with the install
            // argument, can create it again.
            File.Delete(Marker);
            Assert.Equal("Process Started", (string)Send("INSTALL-ENTITLEDAPPS", new { deviceId = Device, l1FruPn = SampleL1, moduleFruPn = SampleModule })["Message"]);

            // Waits for a non-zero status at the install step; 2 with progress 100 is expected,
            // along with the marker and the removal of the module's folder.
            var progress = WaitForProgress(SampleL1, SampleModule, p => (int)p["step"] == (int)AppStep.INSTALL && (int)p["status"] != 0);
            Assert.Equal(2, (int)progress["status"]);
            Assert.Equal(100, (int)progress["progress"]);
            Assert.True(File.Exists(Marker));
            Assert.False(Directory.Exists(Path.Combine(DownloadDirectory, "Sample" + Run)));
            var reports = Result(Send("INSTALLPROGRESS", new { deviceId = Device, l1FruPn = SampleL1, moduleFruPn = SampleModule, action = 1, custDeviceDate = "2024-01-02T03:04:05-05:00" }))["reports"];
            // Expects the reports in order: download (0), install (2), then this one (1). The two
            // the plug-in sent itself carry a device date from the last minute.
            Assert.Equal(new[] { 0, 2, 1 }, reports.Select(r => (int)r["parameters"]["action"]));
            Assert.All(reports.Take(2), r => Assert.InRange(DateTimeOffset.Parse((string)r["parameters"]["custDeviceDate"]), DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now));
        }

        [Fact]
        public void GetEntitledApps_ReportsWhatEachCheckScriptFinds()
        {
            // The status follows the Sample check script and the marker; Photo's script always
            // exits 1, so Photo stays not installed.
            File.Delete(Marker);
            Assert.Equal(new[] { "not installed", "not installed" }, Result(Send("GET-ENTITLEDAPPS", new { deviceId = Device }))["swList"].Select(app => (string)app["status"]));

            File.WriteAllText(Marker, "");
            Assert.Equal(new[] { "installed", "not installed" }, Result(Send("GET-ENTITLEDAPPS", new { deviceId = Device }))["swList"].Select(app => (string)app["status"]));
        }

        [Fact]
        public async Task RemovingAFolderThatCannotBeDeleted_Ends()
        {
            var file = Path.Combine(Root, "kept", "file");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "");
            // chattr +i makes the file immutable so the folder cannot be deleted.
            // RemoveInstallFiles runs on a task and has to finish within 10 seconds, and the
            // finally clears the flag again so that Cleanup can delete Root.
            Process.Start("chattr", "+i " + file).WaitForExit();
            try
            {
                var removal = Task.Run(() => DownloadManager.GetInstance().RemoveInstallFiles(Path.GetDirectoryName(file)));
                Assert.Same(removal, await Task.WhenAny(removal, Task.Delay(10000)));
            }
            finally
            {
                Process.Start("chattr", "-i " + file).WaitForExit();
            }
        }

        [Fact]
        public void CancelDownload_StopsASlowDownload()
        {
            Assert.Equal("Process Started", (string)Send("INSTALL-ENTITLEDAPPS", new { deviceId = ReportDevice, l1FruPn = BigL1, moduleFruPn = BigModule })["Message"]);
            // Waits until some bytes have arrived, then cancels; ActionStatus 0 accepts the
            // cancel, after which status 3 and no Big folder are expected.
            WaitForProgress(BigL1, BigModule, p => (int)p["progress"] > 0);

            Assert.Equal(0, (int)Send("CANCELDOWNLOAD", new { })["ActionStatus"]);
            var progress = WaitForProgress(BigL1, BigModule, p => (int)p["status"] != 0);
            Assert.Equal(3, (int)progress["status"]);
            Assert.False(Directory.Exists(Path.Combine(DownloadDirectory, "Big" + Run)));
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
            // Each input is refused with the expected text, e.g. progress 101 is out of range and
            // a missing moduleFruPn is reported as empty.
            Assert.Contains(expected, Plugin.OnNotification(command, data));
        }

        [Theory]
        [InlineData("OnRequest", "OnRequest")]
        [InlineData("a,b", "")]
        public void LicenseKeysThatAreNotThreeParts_AreNotDecrypted(string licenseKey, string expected)
        {
            // A key with no commas comes back as it is, and one with two parts comes back empty; a
            // new EccKeys pair is enough for these cases.
            Assert.Equal(expected, AppProvisioningAgent.GetPlainTextLicense(licenseKey, new EccKeys().PrivateKey));
        }
    }
}
