using System;
using System.IO;

namespace CalnoNia.Shared
{
    /// <summary>
    /// The folders the plug-in shares with Windows and the two companion apps: the Windows folder
    /// (the windir variable) and each app's LocalState folder under the user's local app data
    /// (on Mono, XDG_DATA_HOME sets that folder).
    /// </summary>
    public class CurrentUserDirectory
    {
        /// <summary>
        /// Package family names of the companion app and of the account (LID) app.
        /// </summary>
        public const string CompanionPackage = "Evritra.Companion";
        public const string LIDUapPackage = "Evritra.EvritraID";

        public static CurrentUserDirectory Instance { get; } = new CurrentUserDirectory();

        /// <summary>
        /// The Windows folder.
        /// </summary>
        public static string GetWindowsDir => Environment.GetEnvironmentVariable("windir") ?? Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        /// <summary>
        /// The companion app's LocalState folder.
        /// </summary>
        public string GetCompanionLocalStateDir() => GetLocalStateDir(CompanionPackage);

        /// <summary>
        /// The account app's LocalState folder.
        /// </summary>
        public string GetLIDUapLocalStateDir() => GetLocalStateDir(LIDUapPackage);

        private static string GetLocalStateDir(string package)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", package, "LocalState");
        }
    }
}
