/*
 * Exception type for a database file that has outgrown its size limit, constructed with or without
 * a message.
 */
using System;

namespace Evritra.Udc.TelemetrySdk.Exceptions
{
    class DatabaseFileSizeLimitException : Exception
    {

        public static string Message_template = "database file too large, should not larger than {} MB.";

        public DatabaseFileSizeLimitException() : base()
        {

        }

        public DatabaseFileSizeLimitException(string message) : base(message)
        {

        }
    }
}
