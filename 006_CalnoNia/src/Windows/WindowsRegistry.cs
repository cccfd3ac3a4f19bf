/*
 * Detects legacy registry keys for the authentication add-in or IMC plugin under HKLM. The ||
 * operator stops at the first key found, and only that key is logged by name.
 */
using CalnoNia.Shared;

namespace CalnoNia.Windows
{
    public static class WindowsRegistry
    {
        public static bool HasLegacyRegistry()
            => HasEvritraAuthenticationAddinRegistry() || HasEvritraAuthenticationIMCPluginRegistry();

        private static bool HasEvritraAuthenticationAddinRegistry()
            => CheckRegistry(@"SOFTWARE\Evritra\VantageService\AddinData\EvritraAuthenticationAddin", "Addin");

        private static bool HasEvritraAuthenticationIMCPluginRegistry()
            => CheckRegistry(@"SOFTWARE\Evritra\ImController\PluginData\EvritraAuthenticationPlugin", "Plugin IMC");

        /// <summary>
        /// Returns whether HKLM reports the path as existing, and logs registryName only when it
        /// does.
        /// </summary>
        private static bool CheckRegistry(string path, string registryName)
        {
            if (Shared.Registry.Registry.HKLM.IsExist(path))
            {
                Logger.Info(registryName + " registry detected.");
                return true;
            }

            return false;
        }
    }
}
