/*
 * Logging contract with two Log overloads: severity plus message, or exception plus message.
 */
using System;

namespace Evritra.Udc.TelemetrySdk
{
    public interface ILogger
    {
        void Log(Logger.LogSeverity severity, string message);
        void Log(Exception ex, string message);
    }
}
