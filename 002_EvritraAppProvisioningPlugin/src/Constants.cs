/*
 * Builds the fixed paths and strings the plugin uses. The download paths sit under the
 * machine-wide application data folder.
 */
using System;
using System.IO;

namespace Evritra.AppProvisioningPlugin
{
    public static class Constants
    {
        internal static readonly string PluginGuid = "618bf3cf-e6b6-4f49-a338-d564c832d07f";
        /// <summary>
        /// Points to Windows PowerShell inside the system directory.
        /// </summary>
        internal static readonly string PowerShellPath = Environment.SystemDirectory + "\\WindowsPowerShell\\v1.0\\powershell.exe";
        internal static readonly string PowerShellScriptCmdLineWithSecurityDisabled = "-ExecutionPolicy bypass -NoProfile -File";
        internal static readonly string ProgramDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        internal static readonly string UdcDirectory = Path.Combine(ProgramDataDirectory, @"Evritra\UDC");
        internal static readonly string PluginManifestPath = Path.Combine(UdcDirectory, "plugin-repository", $"{PluginGuid}.json");
        internal static readonly string UdcDownloadDirectory = Path.Combine(UdcDirectory, @"Download\APS");
        /// <summary>
        /// This resolves to the same Download\APS folder as UdcDownloadDirectory. DownloadFileAsync
        /// saves .ps1 files directly in that folder.
        /// </summary>
        internal static readonly string CheckInstallDirectory = Path.Combine(UdcDirectory, @"Download\APS");
    }

}
