// Stand-in for the maker's process utilities: a PowerShell process whose output the caller reads.
// The Windows PowerShell path the callers build does not exist here, so PowerShell (pwsh, found
// on the PATH) runs the scripts instead.
using System.Diagnostics;
using System.IO;

namespace Evritra.Common.Utilities.Process
{
    /// <summary>
    /// Creates configured processes.
    /// </summary>
    public static class ProcessFactory
    {
        /// <summary>
        /// A process, not yet started, that runs PowerShell with the arguments in the working
        /// folder, with its standard output and error redirected.
        /// </summary>
        public static System.Diagnostics.Process CreatePowershellProcess(string exePath, string args, string workingDir)
        {
            return new System.Diagnostics.Process
            {
                StartInfo = new ProcessStartInfo(File.Exists(exePath) ? exePath : "pwsh", args)
                {
                    WorkingDirectory = workingDir,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };
        }
    }
}
