// Stand-in for the maker's UDC common library: a text log that rolls over at a size. It
// implements the telemetry SDK's ILogger, so the SDK's project compiles this file.
using Evritra.Udc.TelemetrySdk;
using System;
using System.IO;

namespace Evritra.Udc.Common
{
    /// <summary>
    /// Appends one line per message to a file in a directory; past the size the file is moved
    /// to "&lt;name&gt;.1" and a new one is begun.
    /// </summary>
    public class TextFileLogger : ILogger
    {
        private readonly object _lock = new object();
        private readonly string _filePath;
        private readonly long _rolloverBytes;

        /// <summary>
        /// Logs to directory/baseFileName, rolling over at rolloverKb KB (0: never).
        /// </summary>
        public TextFileLogger(string directory, string baseFileName, int rolloverKb)
        {
            Directory.CreateDirectory(directory);
            _filePath = Path.Combine(directory, baseFileName);
            _rolloverBytes = rolloverKb * 1024L;
        }

        /// <summary>
        /// Writes the message with its time and severity.
        /// </summary>
        public void Log(Logger.LogSeverity severity, string message)
        {
            Write($"{severity}: {message}");
        }

        /// <summary>
        /// Writes the message with the exception.
        /// </summary>
        public void Log(Exception ex, string message)
        {
            Write($"Exception: {message}{Environment.NewLine}{ex}");
        }

        private void Write(string text)
        {
            lock (_lock)
            {
                if (_rolloverBytes > 0 && File.Exists(_filePath) && new FileInfo(_filePath).Length >= _rolloverBytes)
                {
                    File.Delete(_filePath + ".1");
                    File.Move(_filePath, _filePath + ".1");
                }
                File.AppendAllText(_filePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}{Environment.NewLine}");
            }
        }
    }
}
