// Stand-in for the maker's impersonation service, which starts a process in the session of the
// logged-in user. There are no user sessions here: the command line runs as the current user,
// its program started through ProcessFactory.
using System.Text;
using Evritra.Common.Utilities.Process;

namespace Evritra.Common.Utilities.Impersonation
{
    /// <summary>
    /// Starts processes on behalf of the logged-in user.
    /// </summary>
    public static class ProcessImpersonationService
    {
        /// <summary>
        /// Runs the command line (program, then its arguments, unless appName names the program)
        /// in the working folder; when wait is set, waits and returns its output. True when it
        /// exited with 0.
        /// </summary>
        public static bool StartProcessAsCurrentUser(string appName, string cmdLine, string workDir, bool visible, bool wait, out StringBuilder output)
        {
            var split = appName == null ? cmdLine.IndexOf(' ') : -1;
            var program = appName ?? (split < 0 ? cmdLine : cmdLine.Substring(0, split));
            var args = appName != null ? cmdLine : (split < 0 ? "" : cmdLine.Substring(split + 1));
            output = new StringBuilder();
            using (var process = ProcessFactory.CreatePowershellProcess(program, args, workDir))
            {
                process.StartInfo.CreateNoWindow = !visible;
                process.Start();
                if (!wait)
                {
                    return true;
                }
                output.Append(process.StandardOutput.ReadToEnd());
                output.Append(process.StandardError.ReadToEnd());
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
