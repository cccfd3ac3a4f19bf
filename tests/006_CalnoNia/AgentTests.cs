/*
 * Runs the setup agent end to end against the local backend and the sample setup files that
 * Machine provides, checking the registry values, app files and metric events it leaves behind.
 * The constructor resets the plug-in state and dates userchoices.xml two hours back, so each test
 * starts unregistered with setup finished over an hour ago. Received and MetricEvents read what
 * the backend recorded. Tests compare counts taken before and after a call, so each call's own
 * requests can be seen. Covered are a first full run, a repeat run, account error replies, opt-in
 * retries and the timing of the software page.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using CalnoNia.Dispatcher;
using CalnoNia.EvritraOOBE;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using Registry = CalnoNia.Shared.Registry.Registry;

namespace CalnoNia.Tests
{
    /// <summary>
    /// The setup agent (Init and DO-REGISTRATION run it) against the backend, with the sample
    /// setup data; it does its work only as administrator (under Mono, root).
    /// </summary>
    public class AgentTests
    {
        private const string Email = "ann.lee@example.com";
        /// <summary>
        /// OpenMySoftwarePage treats this file's last write time as the moment setup finished, as
        /// the last test shows.
        /// </summary>
        private static readonly string UserChoices = Path.Combine(Machine.InfoDir, "userchoices.xml");

        public AgentTests()
        {
            Machine.Reset();
            // Two hours back puts setup past the hour, so the agent opens the software page at
            // once instead of scheduling it.
            File.SetLastWriteTime(UserChoices, DateTime.Now.AddHours(-2));
        }

        /// <summary>
        /// Forms the backend received on its setup endpoint that contain the given field. Counting
        /// them before and after a call gives the number of requests the call sent.
        /// </summary>
        private static JObject[] Received(string field) => Machine.Backend.Data["oobe"]["received"].OfType<JObject>().Where(form => form[field] != null).ToArray();

        /// <summary>
        /// Each event is matched by "&gt;name&lt;", so an event counts only when the name is the
        /// full text of an element.
        /// </summary>
        private static string[] MetricEvents() => JArray.Parse(new WebClient().DownloadString(Machine.Backend.BaseUrl + "metrics/events")).Select(e => (string)e).ToArray();

        private static string LocalState(string package, string file) => Path.Combine(Machine.Root, "Packages", package, "LocalState", file);

        [Fact]
        public void Agent_RegistersTheUserAndRecordsEveryResult()
        {
            // A fresh 1024-bit RSA pair acts as the partner. Its public key is stored in the
            // registry as base64 SubjectPublicKeyInfo DER, so the agent encrypts the email for it.
            // The private half decrypts that email at the end of the test.
            using (var partner = new RSACryptoServiceProvider(1024))
            {
                var publicKey = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(DotNetUtilities.GetRsaPublicKey(partner));
                Registry.HKLM.Set(@"SOFTWARE\McAfee\WPS\subscriptionjob", "pubkey", Convert.ToBase64String(publicKey.GetEncoded()), RegistryValueKind.String);
                // Taken before the run, so the check below proves the run sent exactly one account
                // request.
                int accountRequests = Received("oBlob").Length;

                EventDispatcher.RunOOBEPluginAgent();

                Assert.Contains(Email, (string)Received("oBlob").Last()["oBlob"]);
                Assert.Equal(accountRequests + 1, Received("oBlob").Length);
                Assert.Equal(Email, (string)Received("optins").Last()["email"]);
                Assert.Equal("success", Machine.Get("EvritraIDResult"));
                Assert.Equal(Email, Machine.Get("EvritraID"));
                Assert.Equal("true", Machine.Get("RegistrationDevice"));
                Assert.Equal("true", Machine.Get("MarketOptProcessResult"));
                Assert.Equal("1.0.0.0", Machine.Get("Version"));
                // The "Open-" prefix, not "Scheduling-", follows from the constructor's
                // two-hour-old setup time.
                Assert.StartsWith("Open-CheckedMcAfeeLID_", Machine.Get("OpenMySoftwareResult"));
                string[] events = MetricEvents();
                foreach (string name in new[] { "FirstBootComplete", "EvritraIDComplete", "RegistrationComplete", "DeviceActivated", "OOBEPluginUpdated", "OpenMySoftware" })
                {
                    Assert.Contains(events, e => e.Contains(">" + name + "<"));
                }
                foreach (string package in new[] { "Evritra.Companion", "Evritra.EvritraID" })
                {
                    Assert.Contains(Email, File.ReadAllText(LocalState(package, "UAPOOBEDataResponse.xml")));
                    Assert.Contains("SucceedCreateLID", File.ReadAllText(LocalState(package, "OOBERegistationStatus.xml")));
                }
                // The stored email must be base64 of RSA-OAEP with SHA-256 as both the hash and
                // the mask digest and no label. Decrypting it with the partner's private key must
                // give back the address, so any change to these padding settings fails here.
                byte[] stored = Convert.FromBase64String(Registry.USERS.GetStr(@"SOFTWARE\PartnerShared\Evritra\registration", "Email"));
                var oaep = new OaepEncoding(new RsaEngine(), new Sha256Digest(), new Sha256Digest(), null);
                oaep.Init(false, DotNetUtilities.GetRsaKeyPair(partner).Private);
                Assert.Equal(Email, Encoding.UTF8.GetString(oaep.ProcessBlock(stored, 0, stored.Length)));
            }
        }

        [Fact]
        public void SecondRun_SkipsTheWorkAlreadyDone()
        {
            EventDispatcher.RunOOBEPluginAgent();
            // Counted after the first run. The second run must add no request, no event and no new
            // page result.
            int requests = Machine.Backend.Data["oobe"]["received"].Count();
            int events = MetricEvents().Length;
            string opened = Machine.Get("OpenMySoftwareResult");
            Assert.Equal("success", Machine.Get("EvritraIDResult"));

            EventDispatcher.RunOOBEPluginAgent();

            Assert.Equal(requests, Machine.Backend.Data["oobe"]["received"].Count());
            Assert.Equal(events, MetricEvents().Length);
            Assert.Equal(opened, Machine.Get("OpenMySoftwareResult"));
            Assert.Equal("success", Machine.Get("EvritraIDResult"));
        }

        [Fact]
        public void AccountReplies_RecordTheResultOfAMalformedOrKnownAddress()
        {
            // The finally block restores the sample blob so later tests read the original address.
            string blob = Path.Combine(Machine.InfoDir, "userdata.blob");
            string sample = File.ReadAllText(blob);
            try
            {
                File.WriteAllText(blob, sample.Replace(Email, "ann.lee@"));
                // CreateAccountV2 returns true even when the backend rejects the address; the
                // outcome is kept in EvritraIDResult instead, and no EvritraID is saved.
                Assert.True(new EvritraOobeImpl().CreateAccountV2("OOBEProcessed"));
                Assert.Equal("invalidemail", Machine.Get("EvritraIDResult"));
                Assert.Null(Machine.Get("EvritraID"));

                // Machine.Reset puts this address in the backend's account list, so the backend
                // reports it as existing and the status is left at TryRegister.
                File.WriteAllText(blob, sample.Replace(Email, "known@example.com"));
                Assert.True(new EvritraOobeImpl().CreateAccountV2("OOBEProcessed"));
                Assert.Equal("already exists", Machine.Get("EvritraIDResult"));
                Assert.Equal("TryRegister", Machine.Get("EvritraIDStatus"));
            }
            finally
            {
                File.WriteAllText(blob, sample);
            }
        }

        [Fact]
        public void MarketingOptIn_IsSentAgainUntilTheServiceAnswers()
        {
            // With the backend set to refuse two opt-in requests, the call must send three in all:
            // two refused and one answered.
            Machine.Backend.Data["oobe"]["unavailable"] = 2;
            int requests = Received("optins").Length;

            new EvritraOobeImpl().ProcessMarketingOpt(Email, Email, "Ann Lee");

            Assert.Equal(requests + 3, Received("optins").Length);
            Assert.Equal("true", Machine.Get("MarketOptProcessResult"));
            Assert.Equal("enabled", Machine.Get("MarketOptProcessStatus"));
        }

        [Fact]
        public void SoftwarePage_IsScheduledWithinTheHourAfterSetupAndOpenedLater()
        {
            // Ten minutes ago is within the hour, so the page must be scheduled rather than
            // opened.
            DateTime completed = DateTime.Now.AddMinutes(-10);
            File.SetLastWriteTime(UserChoices, completed);

            new EvritraOobeImpl().OpenMySoftwarePage(true).Wait();

            Assert.StartsWith("Scheduling-CheckedMcAfeeLID_", Machine.Get("OpenMySoftwareResult"));
            string task = File.ReadAllText(Path.Combine(Machine.Root, "Windows", "System32", "Tasks", "Evritra", "UDC", "Schedule", "OpenMySoftwareProxyTask"));
            // The task file must hold the setup time plus 60 minutes in sortable "s" format; a
            // setup ending at 09:50:00 gives a task time of 10:50:00.
            Assert.Contains(completed.AddMinutes(60).ToString("s"), task);

            // The stored result is deleted so the next call is not skipped as already done, which
            // the repeat-run test shows would otherwise happen.
            Registry.HKLM.Delete(Machine.PluginKey, "OpenMySoftwareResult");
            File.SetLastWriteTime(UserChoices, DateTime.Now.AddHours(-2));

            new EvritraOobeImpl().OpenMySoftwarePage(true).Wait();

            Assert.StartsWith("Open-CheckedMcAfeeLID_", Machine.Get("OpenMySoftwareResult"));
        }
    }
}
