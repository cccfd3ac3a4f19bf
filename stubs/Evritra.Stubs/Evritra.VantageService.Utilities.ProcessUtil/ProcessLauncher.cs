// Stand-in for the host service's utility library: starting a program in the signed-in user's
// session. Here the service and the user share one session, so the program is started directly
// (Mono runs a managed .exe itself).
using System.Diagnostics;

namespace Evritra.VantageService.Utilities.ProcessUtil
{
    /// <summary>
    /// Starts programs for the user.
    /// </summary>
    public class ProcessLauncher
    {
        /// <summary>
        /// Starts the program with its arguments, in workingDirectory or else its own folder.
        /// </summary>
        public Process LaunchUserProcess(string executablePath, string arguments, string workingDirectory)
        {
            var startInfo = new ProcessStartInfo(executablePath, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = workingDirectory ?? System.IO.Path.GetDirectoryName(executablePath)
            };
            return Process.Start(startInfo);
        }
    }
}
