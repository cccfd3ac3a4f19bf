/*
 * Tests LaunchHelper and RegistryHelper against the current user's registry: each test calls into
 * them and then reads values back from the OpenMySoftware key through Value. xUnit makes a new
 * instance for each test and disposes it afterwards, so Dispose clears the key after every test
 * and no test sees another's values.
 */
using System;
using Microsoft.Win32;
using OpenMySoftwareProxy;
using OpenMySoftwareProxy.Utilities;
using Xunit;

namespace OpenMySoftwareProxy.Tests
{
    public class LaunchTests : IDisposable
    {
        private const string KeyPath = @"SOFTWARE\Evritra\VantageService\AddinData\EvritraAuthenticationAddin\OpenMySoftware";

        /// <summary>
        /// Mono keeps HKCU in ~/.mono/registry (MONO_REGISTRY_PATH moves only HKLM and HKU), so
        /// each test removes the key it wrote.
        /// </summary>
        public void Dispose()
        {
            RegistryHelper.ClearOpenMySoftwareRegistry();
        }

        /// <summary>
        /// Opens the key read-only on every call and returns null when either the key or the value
        /// is missing, which is how the clear test sees that a value is gone.
        /// </summary>
        private static object Value(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(name);
            }
        }

        [Fact]
        public void Commercial_HasNoLink_Returns2AndRecordsError()
        {
            // Cleared first, so the Error value read afterwards can only have been written by this
            // launch.
            RegistryHelper.ClearOpenMySoftwareRegistry();

            Assert.Equal(2, LaunchHelper.LaunchOpenMySoftware(AppTag.Commercial));
            Assert.Equal("Not support appTag:Commercial", Value("Error"));
        }

        [Fact]
        public void Consumer_LaunchFailure_Returns1AndRecordsError()
        {
            // No handler for the companion app's link exists here, so the start fails and is recorded.
            RegistryHelper.ClearOpenMySoftwareRegistry();

            // Exit code 1 is expected here, and the recorded Error begins with the fixed prefix.
            Assert.Equal(1, LaunchHelper.LaunchOpenMySoftware(AppTag.Consumer));
            Assert.StartsWith("Failed to launch Open My Software: ", (string)Value("Error"));
        }

        [Fact]
        public void RegistryHelper_WritesValuesAndClearRemovesThem()
        {
            Assert.True(RegistryHelper.SetOpenMySoftwareParams("false,Consumer"));
            Assert.True(RegistryHelper.SetOpenMySoftwareResult("Sucess_x"));
            Assert.True(RegistryHelper.SetOpenMySoftwareExitCode("0"));
            Assert.Equal("false,Consumer", Value("Params"));
            Assert.Equal("0", Value("ExitCode"));

            Assert.True(RegistryHelper.ClearOpenMySoftwareRegistry());
            Assert.Null(Value("Params"));
            // A second clear, on a key that is already gone, must still report success.
            Assert.True(RegistryHelper.ClearOpenMySoftwareRegistry());
        }
    }
}
