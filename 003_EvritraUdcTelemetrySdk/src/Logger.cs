/*
 * Static logging front end that writes through one lazily created TextFileLogger. Nothing is
 * written until Setup supplies a threshold, rollover size and path, and sets IsLoggingEnabled. The
 * severity overloads drop messages below the threshold, while the exception overloads log at any
 * severity. Every overload swallows its own exceptions, so logging never throws to the caller.
 */
using Evritra.Udc.Common;
using System;
using System.IO;

namespace Evritra.Udc.TelemetrySdk
{
    public static class Logger
    {
        public class Configuration
        {
            public int FileSizeRollOverKb { get; set; }
            public LogSeverity LogSeverity { get; set; }
            public string LogPath { get; set; }
        }

        public enum LogSeverity
        {
            Information,
            Warning,
            Error,
            Critical,
        }


        /// <summary>
        /// Before Setup the threshold is Error. Comparisons use enum order, so Information is
        /// lowest and Critical is highest.
        /// </summary>
        private static LogSeverity _minimumThreshold = LogSeverity.Error;
        private static int _rolloverKb;
        private static readonly string _baseFileName = "telemetrysdk.log";
        private static DirectoryInfo _logDirectory;
        private static string _logPath = ".\\log";
        public static bool IsLoggingEnabled = false;

        public static void Setup(Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            _minimumThreshold = configuration.LogSeverity;
            _rolloverKb = configuration.FileSizeRollOverKb;
            _logPath = configuration.LogPath;

            IsLoggingEnabled = true;
        }
        /// <summary>
        /// Once read, the directory is cached, so a later Setup with a different LogPath does not
        /// change it; only the setter replaces it.
        /// </summary>
        public static DirectoryInfo LogDirectory
        {
            get
            {
                if (_logDirectory == null)
                {
                    _logDirectory = new DirectoryInfo(_logPath);
                }
                return _logDirectory;
            }
            set
            {
                _logDirectory = value;
            }
        }

        /// <summary>
        /// The message delegate runs only when the severity passes, so a costly message is not
        /// built when it would be dropped.
        /// </summary>
        public static void Log(LogSeverity severity, Func<string> message)
        {
            try
            {
                if (IsLoggingEnabledForSeverity(severity))
                    Instance.Log(severity, message != null ? message() : null);
            }
            catch (Exception)
            {
                //ignore any exception
            }
        }

        public static void Log(LogSeverity severity, string message)
        {
            try
            {
                if (IsLoggingEnabledForSeverity(severity))
                    Instance.Log(severity, message);
            }
            catch (Exception)
            {
                //ignore any exception
            }
        }

        public static void Log(Exception ex, string message)
        {
            try
            {
                if (IsLoggingEnabled && LogDirectory != null)
                    Instance.Log(ex, message);
            }
            catch (Exception)
            {
                //ignore any exception
            }
        }

        /// <summary>
        /// A format string that does not match args throws inside the try, and the message is then
        /// lost without notice.
        /// </summary>
        public static void Log(Exception ex, string format, params object[] args)
        {
            try
            {
                if (IsLoggingEnabled && LogDirectory != null)
                    Instance.Log(ex, string.Format(format, args));
            }
            catch (Exception)
            {//Ignore any issues in logger error
             //Not throwing any exceptions
            }
        }
        public static void Log(LogSeverity severity, string format, params object[] args)
        {
            try
            {
                if (IsLoggingEnabled && severity >= _minimumThreshold && LogDirectory != null)
                    Instance.Log(severity, string.Format(format, args));
            }
            catch (Exception)
            {//Ignore any issues in logger error
             //Not throwing any exceptions
            }
        }

        public static bool IsLoggingEnabledForSeverity(LogSeverity severity)
        {
            return (IsLoggingEnabled && severity >= _minimumThreshold && LogDirectory != null);
        }

        private static ILogger _instance;
        /// <summary>
        /// Created on first use with the directory and rollover size current at that moment; later
        /// Setup calls do not rebuild it.
        /// </summary>
        private static ILogger Instance => _instance ?? (_instance = new TextFileLogger(LogDirectory.FullName, _baseFileName, _rolloverKb));
    }
}
