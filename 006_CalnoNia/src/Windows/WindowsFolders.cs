/*
 * Detects a legacy installation by looking for either of two authentication add-in or plugin
 * folders under the common application data folder. The || operator stops at the first folder
 * found, so only that one is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalnoNia.Shared;
using Environment = System.Environment;

namespace CalnoNia.Windows
{
    public static class WindowsFolders
    {
        public static bool HasLegacyInstallation() => VerifyEvritraAuthenticationAddinInstalled() || VerifyEvritraImcPluginInstalled();

        private static bool VerifyEvritraAuthenticationAddinInstalled()
        {
            // verify if new/legacy EvritraAuthenticationAddin folders are installed
            var legacyEvritraAuthenticationFolderPath = GetApplicationDataPath("Evritra", "Vantage", "Addins", "EvritraAuthenticationAddin");

            return CheckIfPathExists(legacyEvritraAuthenticationFolderPath, "Addin");
        }

        private static bool VerifyEvritraImcPluginInstalled()
        {
            // verify if new/legacy EvritraAuthenticationPlugin folders are installed
            var legacyEvritraAuthenticationFolderPath = GetApplicationDataPath("Evritra", "ImController", "Plugins", "EvritraAuthenticationPlugin");

            return CheckIfPathExists(legacyEvritraAuthenticationFolderPath, "Plugin IMC");
        }

        /// <summary>
        /// Builds a path under the common application data folder, e.g.
        /// ProgramData\Evritra\Vantage\Addins\EvritraAuthenticationAddin.
        /// </summary>
        private static string GetApplicationDataPath(params string[] paths)
        {
            // The common application data folder goes first, then each given segment is appended
            // in order, and Path.Combine joins them all.
            var pathList = new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) };
            pathList.AddRange(paths);
            return Path.Combine(pathList.ToArray());
        }

        /// <summary>
        /// Returns whether the directory exists, and logs directoryName only when it does.
        /// </summary>
        private static bool CheckIfPathExists(string path, string directoryName)
        {
            if (Directory.Exists(path))
            {
                Logger.Info(directoryName + " directory detected.");
                return true;
            }
            return false;
        }
    }
}
