// Stand-in for the host service's utility library: which companion apps are installed. An app
// counts as installed when its package folder exists under the user's local app data
// (Packages\<package family name>; on Mono, XDG_DATA_HOME sets the local app data folder).
using System;
using System.IO;

namespace Evritra.VantageService.Utilities
{
    /// <summary>
    /// Checks for the companion apps that can show the user's software.
    /// </summary>
    public static class VantageInstallationChecker
    {
        public const string CompanionPackage = "Evritra.Companion";
        public const string LegionSpacePackage = "Evritra.LegionSpace";

        /// <summary>
        /// True when the companion app is installed.
        /// </summary>
        public static bool IsConsumerVantageInstalled() => IsPackageInstalled(CompanionPackage);

        /// <summary>
        /// True when the gaming app is installed.
        /// </summary>
        public static bool IsLegionSpaceSupported() => IsPackageInstalled(LegionSpacePackage);

        /// <summary>
        /// The software page is offered by either app.
        /// </summary>
        public static bool IsMySoftwareSupported() => IsConsumerVantageInstalled() || IsLegionSpaceSupported();

        private static bool IsPackageInstalled(string package)
        {
            return Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", package));
        }
    }
}
