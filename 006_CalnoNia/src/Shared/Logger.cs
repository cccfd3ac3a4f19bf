using Evritra.AppProvisioningPlugin;

namespace CalnoNia.Shared
{
    /// <summary>
    /// Writes the plug-in's log lines through the host, with the host's severities.
    /// </summary>
    public static class Logger
    {
        private static IPluginHostInvoker _pluginHostInvoker;

        /// <summary>
        /// Wraps the host object for logging and returns the wrapper, through which the plug-in
        /// also calls the host.
        /// </summary>
        public static IPluginHostInvoker SetPluginHostInvoker(object pluginHost)
        {
            _pluginHostInvoker = new PluginHostInvokerV1(pluginHost);
            return _pluginHostInvoker;
        }

        /// <summary>
        /// Logs at Info severity.
        /// </summary>
        public static void Info(string message) => Log(LogSeverity.Info, message);

        /// <summary>
        /// Logs at Warning severity.
        /// </summary>
        public static void Warn(string message) => Log(LogSeverity.Warning, message);

        /// <summary>
        /// Logs at Error severity.
        /// </summary>
        public static void Error(string message) => Log(LogSeverity.Error, message);

        /// <summary>
        /// Logs at Error severity, the host's highest.
        /// </summary>
        public static void Fatal(string message) => Log(LogSeverity.Error, message);

        /// <summary>
        /// Nothing is logged before the host is set.
        /// </summary>
        private static void Log(LogSeverity severity, string message) => _pluginHostInvoker?.LogMessage((int)severity, message);
    }

    /// <summary>
    /// Keeps the host for the log lines of the usage metrics.
    /// </summary>
    public static class MetricsLogger
    {
        /// <summary>
        /// The host wrapper, or null before the host is set.
        /// </summary>
        public static IPluginHostInvoker PluginHostInvoker { get; private set; }

        /// <summary>
        /// Wraps and keeps the host object.
        /// </summary>
        public static void SetPluginHostInvoker(object pluginHost)
        {
            PluginHostInvoker = new PluginHostInvokerV1(pluginHost);
        }
    }

    /// <summary>
    /// Host severities, as passed to PluginState.LogMessage.
    /// </summary>
    public static class LogLevel
    {
        public const int INFO = (int)LogSeverity.Info;
    }

    /// <summary>
    /// Host severities, as passed to PluginState.LogMessage.
    /// </summary>
    public static class MessageType
    {
        public const int Info = (int)LogSeverity.Info;
    }
}
