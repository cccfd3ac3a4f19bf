/*
 * Runs the status commands through their handlers with Machine.Run and reads single reply values
 * with Machine.Reply. The plug-in's registry state is set first for each test. OobeInfo is tested
 * both reading checkbox choices from the setup files and reading choices saved in the registry.
 * Other tests cover moving values from the old user key and saving the country once. The
 * constructor resets all plug-in state, so each test starts from the sample files alone.
 */
using System.IO;
using System.Text.RegularExpressions;
using CalnoNia.CommandHandlers;
using CalnoNia.EvritraOOBE;
using Microsoft.Win32;
using Xunit;
using Registry = CalnoNia.Shared.Registry.Registry;

namespace CalnoNia.Tests
{
    /// <summary>
    /// The status commands through their handlers, as the plug-in class passes them on, with the
    /// setup state prepared in the registry and the sample setup files.
    /// </summary>
    public class CommandTests
    {
        public CommandTests()
        {
            Machine.Reset();
        }

        [Fact]
        public void GetCapability_RegisteredState()
        {
            Machine.Set("EvritraIDResult", "success");

            // Run also waits up to five seconds for the choices that the command saves in the
            // background.
            string reply = Machine.Run(new GetCapability(null));

            // GetCapability replies with booleans, and a "success" result counts as registered,
            // applicable and done.
            Assert.True((bool)Machine.Reply(reply, "RegistrationStatus"));
            Assert.True((bool)Machine.Reply(reply, "IsRegistrationApplicable"));
            Assert.True((bool)Machine.Reply(reply, "DoRegistration"));
        }

        [Fact]
        public void GetRegistrationStatus_NotRegisteredState()
        {
            Machine.Set("EvritraIDResult", "queue");

            string reply = Machine.Run(new GetRegistrationStatus(null));

            // GetRegistrationStatus replies with strings. "queue" is not a registered result, yet
            // IsCurrentSystemRegistered still reads "true".
            Assert.Equal("false", (string)Machine.Reply(reply, "IsRegisteredbyOOBE"));
            Assert.Equal("true", (string)Machine.Reply(reply, "IsCurrentSystemRegistered"));
        }

        [Fact]
        public void GetOobeStatus_ReadsTheUsersChoiceFromTheSetupFiles()
        {
            string reply = Machine.Run(new GetOOBEStatus(null));

            // The sample files leave setup unprocessed with the LID box checked, and reading them
            // also stores that choice as UserChoice_CheckboxLID.
            Assert.Equal("false", (string)Machine.Reply(reply, "IsOOBEProcessed"));
            Assert.Equal("true", (string)Machine.Reply(reply, "IsUserConsentForRegistrationAndLIDChecked"));
            Assert.Equal("true", Machine.Get("UserChoice_CheckboxLID"));
        }

        [Fact]
        public void CheckboxStates_FollowTheSavedChoicesOrStayUnknown()
        {
            string choices = Path.Combine(Machine.InfoDir, "userchoices.xml");
            // OobeInfo(true) reads from the setup files, so with userchoices.xml moved away the
            // LID choice is Unknown. The finally block moves the file back.
            File.Move(choices, choices + ".away");
            try
            {
                Assert.Equal(OobeInfo.OOBEXmlResult.Unknown, new OobeInfo(true).UserChoice_Checkbox_LID);
            }
            finally
            {
                File.Move(choices + ".away", choices);
            }
            // OobeInfo() with no argument reads these saved values: "true" gives Checked, "false"
            // gives Unchecked and "not offered" gives NotFound.
            Registry.HKLM.Set(Machine.PluginKey, new[] { "UserChoice_CheckboxLID", "UserChoice_CheckboxMarkOpt", "UserChoice_CheckboxProtectStuff", "UserChoice_CheckboxDataCollection" },
                new[] { "true", "false", "not offered", "true" }, RegistryValueKind.String);

            var saved = new OobeInfo();

            Assert.Equal(OobeInfo.OOBEXmlResult.Checked, saved.UserChoice_Checkbox_LID);
            Assert.Equal(OobeInfo.OOBEXmlResult.Unchecked, saved.UserChoice_Checkbox_MarketOpt);
            Assert.Equal(OobeInfo.OOBEXmlResult.NotFound, saved.UserChoice_Checkbox_Protect);
        }

        [Fact]
        public void TwoBoxSetup_KeepsTheNamedSecondBoxsAnswer()
        {
            string oobe = Path.Combine(Machine.InfoDir, "oobe.xml"), choices = Path.Combine(Machine.InfoDir, "userchoices.xml");
            string[] samples = { File.ReadAllText(oobe), File.ReadAllText(choices) };
            try
            {
                // Removing checkbox3 leaves a two-box setup. The second box gets the name
                // "thirdparty", and in the choices it is checked and given a label.
                File.WriteAllText(oobe, Regex.Replace(samples[0], "<checkbox3>.*", "").Replace("<checkbox2>", "<checkbox2 name=\"thirdparty\">"));
                File.WriteAllText(choices, Regex.Replace(samples[1], "<checkbox3>.*", "").Replace("true</value></checkbox2>", "true</value><label>McAfee</label></checkbox2>"));

                var info = new OobeInfo(true);

                // The named second box's answer is mapped to Protect. Telemetry, which has no box
                // left, reads as NotFound.
                Assert.Equal(OobeInfo.OOBEXmlResult.Checked, info.UserChoice_Checkbox_Protect);
                Assert.Equal(OobeInfo.OOBEXmlResult.NotFound, info.UserChoice_Checkbox_Telemetry);
            }
            finally
            {
                File.WriteAllText(oobe, samples[0]);
                File.WriteAllText(choices, samples[1]);
            }
        }

        [Fact]
        public void RegistrationResults_CountAsDoneOrRegistered()
        {
            // Each row gives a stored result and the expected RegistrationStatus and
            // DoRegistration. Three error results count as done but not registered, while
            // "failure" counts as neither.
            foreach (var (result, registered, done) in new[]
            {
                ("already exists", false, true), ("invalidemail", false, true), ("USS Error", false, true), ("failure", false, false),
            })
            {
                Machine.Set("EvritraIDResult", result);

                string reply = Machine.Run(new GetCapability(null));

                Assert.Equal(registered, (bool)Machine.Reply(reply, "RegistrationStatus"));
                Assert.Equal(done, (bool)Machine.Reply(reply, "DoRegistration"));
            }
        }

        [Fact]
        public void OldUserKey_MovesToThePluginKeyOnce()
        {
            const string oldKey = @"SOFTWARE\Evritra\OOBEPluginInfo";
            // Only known names move to the plug-in key, so "Other" is dropped. The SysInfo subkey
            // moves with them, and the old key is then removed.
            Registry.USERS.Set(oldKey, new[] { "UserChoice_CheckboxLID", "Version", "Other" }, new[] { "false", "0.9", "x" }, RegistryValueKind.String);
            Registry.USERS.Set(oldKey + @"\SysInfo", "OobeCountry", "DE", RegistryValueKind.String);

            Machine.Run(new GetRegistrationStatus(null));

            Assert.Equal("false", Machine.Get("UserChoice_CheckboxLID"));
            Assert.Equal("0.9", Machine.Get("Version"));
            Assert.Null(Machine.Get("Other"));
            Assert.Equal("DE", Registry.HKLM.GetStr(Machine.PluginKey + @"\SysInfo", "OobeCountry"));
            Assert.False(Registry.USERS.IsExist(oldKey));

            // With neither the old key nor the plug-in key present, the handler records
            // FromVersion as "neverinstalled".
            Machine.Reset();
            Machine.Run(new GetRegistrationStatus(null));

            Assert.Equal("neverinstalled", Machine.Get("FromVersion"));
        }

        [Fact]
        public void Country_IsSavedFromTheUsersLocationOnce()
        {
            const string geo = @"Control Panel\International\GEO";
            Registry.USERS.Set(geo, "Name", "US", RegistryValueKind.String);

            // The first call reads the country from the user's GEO Name value and saves it.
            Assert.Equal("US", SystemInfo.ReadAndSaveCountryToOobeRegistry());
            Registry.USERS.Set(geo, "Name", "FR", RegistryValueKind.String);

            // The saved country wins over the changed GEO value, so the second call still returns
            // "US".
            Assert.Equal("US", SystemInfo.ReadAndSaveCountryToOobeRegistry());
            Assert.Equal("US", Registry.HKLM.GetStr(Machine.PluginKey + @"\SysInfo", "OobeCountry"));
        }
    }
}
