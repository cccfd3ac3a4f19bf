/*
 * Keeps plugin status values in the 64-bit HKLM registry view. InitRegistry creates the plugin key
 * if it is absent, writes the UDC version and Status 1, then sets extension-support under two UDC
 * keys; StopRegistry sets Status back to 0. Every helper opens HKLM fresh and either returns or
 * disposes its own handle. Each write sits in its own try, so a failure is logged and the
 * remaining writes still run. All messages, including errors, are logged at Info severity.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.AppProvisioningPlugin.Registry
{
    public static class RegistryOperations
    {
        const string RegistryKeyName = @"SOFTWARE\\Evritra\\UDC\\UdcPlugins\\AppProvisioningPlugin";

        const string RegistryKeyNameUdc = @"SOFTWARE\\Evritra\\UDC";

        /// <summary>
        /// The explicit WOW6432Node path reaches the 32-bit redirected copy of the UDC key from
        /// within the 64-bit view.
        /// </summary>
        const string RegistryKeyNameUdcOnArm = @"SOFTWARE\WOW6432Node\Evritra\UDC";

        [ExcludeFromCodeCoverage]
        public static void InitRegistry(this IPluginHostInvoker pluginHostInvoker)
        {
            try
            {
                // Creation failures are caught and logged, and execution continues to the value
                // writes, which are skipped if the key is still missing.
                if (!CheckRegistry())
                {
                    pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Resgistry not found..");
                    CreateRegistryKey();
                    pluginHostInvoker.LogMessage((int)LogSeverity.Info, String.Format("Registry Key created at {0}.", RegistryKeyName));
                }
            }
            catch (Exception ex)
            {
                pluginHostInvoker.LogMessage((int)LogSeverity.Info, ex.Message);
            }

            pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Updating registry values.");

            // GetKey is outside any try here, so an exception while opening the key for writing,
            // such as missing access, propagates to the caller.
            using (RegistryKey key = GetKey(RegistryKeyName))
            {
                if (key != null)
                {
                    try
                    {
                        key.SetValue("UdcVersion", PluginState.GetInstance().UdcVersion, RegistryValueKind.String);
                        key.SetValue("Status", 1, RegistryValueKind.DWord);
                        pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Registry values initialized.");
                    }
                    catch (Exception ex)
                    {
                        pluginHostInvoker.LogMessage((int)LogSeverity.Info, "RegistryOperations Error:" + ex.Message);
                    }

                    using (RegistryKey keyUdc = GetKey(RegistryKeyNameUdc))
                    {
                        try
                        {
                            // If the UDC key is missing, keyUdc is null and this call throws
                            // NullReferenceException; that is caught and logged, and the
                            // WOW6432Node step still runs.
                            keyUdc.SetValue("extension-support", 1, RegistryValueKind.DWord);
                            pluginHostInvoker.LogMessage((int)LogSeverity.Info, "UDC extension-support registry values initialized.");
                        }
                        catch (Exception ex)
                        {
                            pluginHostInvoker.LogMessage((int)LogSeverity.Info, "RegistryOperations Error set UDC:" + ex.Message);
                        }

                        using (RegistryKey udcKeyOnArm = GetKey(RegistryKeyNameUdcOnArm))
                        {
                            try
                            {
                                if (udcKeyOnArm == null)
                                {
                                    pluginHostInvoker.LogMessage((int)LogSeverity.Info, String.Format("Set extension-support registry on arm machine failed! Not found {0}.", RegistryKeyNameUdcOnArm));

                                    // Returning here still disposes all three keys through the
                                    // enclosing using blocks.
                                    return;
                                }
                                udcKeyOnArm.SetValue("extension-support", 1, RegistryValueKind.DWord);
                                pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Set extension-support registry on arm machine success! ");
                            }
                            catch (Exception ex)
                            {
                                pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Set extension-support registry on arm machine failed! error: " + ex.Message);
                            }
                        }
                    }
                }
            }
        }

        [ExcludeFromCodeCoverage]
        public static void StopRegistry(this IPluginHostInvoker pluginHostInvoker)
        {
            // Status is only touched when the plugin key exists; nothing is created on stop.
            if (CheckRegistry())
            {
                using (RegistryKey key = GetKey(RegistryKeyName))
                {
                    if (key != null)
                    {
                        try
                        {
                            key.SetValue("Status", 0, RegistryValueKind.DWord);
                            pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Registry values deinitialized.");
                        }
                        catch (Exception ex)
                        {
                            pluginHostInvoker.LogMessage((int)LogSeverity.Info, ex.Message);
                        }
                    }
                }
            }
        }

        [ExcludeFromCodeCoverage]
        static void CreateRegistryKey()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // CreateSubKey also creates any missing intermediate keys; the returned handle is
                // disposed at once because only the key's existence matters.
                baseKey.CreateSubKey(RegistryKeyName)?.Dispose();
            }
        }

        [ExcludeFromCodeCoverage]
        static RegistryKey GetKey(string registryKeyName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Opens the key writable and returns null when it is absent. The returned key
                // stays valid after baseKey is disposed, and the caller must dispose it.
                return baseKey.OpenSubKey(registryKeyName, true);
            }
        }

        [ExcludeFromCodeCoverage]
        static bool CheckRegistry()
        {
            using (RegistryKey key = GetKey(RegistryKeyName))
            {
                // The key is opened writable just to test existence, so missing write permission
                // throws here rather than returning false.
                return (key != null);
            }
        }
    }
}
