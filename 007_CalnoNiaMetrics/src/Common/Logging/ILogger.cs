/*
 * Logging contract: a message paired with a severity or an exception.
 */
using System;

namespace CalnoNia.Metrics.Common.Logging
{
    public interface ILogger
    {
        void Log(Logger.LogSeverity severity, string message);
        void Log(Exception ex, string message);
    }
}
