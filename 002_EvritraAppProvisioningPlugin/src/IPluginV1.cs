using System;

namespace Evritra.AppProvisioningPlugin
{
    /// <summary>
    /// Passed to LogMessage as int. Values run from Off to Debug, the most verbose.
    /// </summary>
    public enum LogSeverity
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4
    }

    /// <summary>
    /// Services the host gives the plugin. Send takes a command and its data and returns the reply
    /// string.
    /// </summary>
    public interface IPluginHostInvoker
    {
        /// <summary>
        /// Logs message with Severity information from the Severity Enum.
        /// </summary>
        /// <param name="logSeverity">Log severity one of debug, error, information or warning</param>
        /// <param name="msg">A message describing the log item</param>
        void LogMessage(int logSeverity, string msg);
        string Send(string command, string data);
    }
    public interface IPluginV1
    {
        /// <summary>
        /// Initialize the plugin.
        /// </summary>
        void Init();

        /// <summary>
        /// Handles the plugin commands
        /// </summary>
        /// <param name="command">The plugin command handled, it is the second output of the Help API command </param>
        /// <param name="data">A JSON string that follows the schmea defined in each command endpoint </param>
        /// <returns>The Universal Device Connector Response</returns>
        string OnNotification(string command, string data);

        /// <summary>
        /// Call to stop the plugin when the host is stopping
        /// </summary>
        void Stop();
    }
}
