// Stand-in for the maker's UDC common library: the folders of the telemetry databases, under the
// UDC data folder (CommonApplicationData/Evritra/UDC). The environment variable
// EVRITRA_UDC_DIRECTORY moves that folder, e.g. to a temporary one.
using System;
using System.IO;

namespace Evritra.Udc.Common
{
    /// <summary>
    /// Paths of the telemetry database folders.
    /// </summary>
    public static class Utility
    {
        private static string UdcDirectory => Environment.GetEnvironmentVariable("EVRITRA_UDC_DIRECTORY")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "UDC");

        private static string TelemetryDirectory => Path.Combine(UdcDirectory, "Telemetry");

        /// <summary>
        /// The folder that every process may write and the elevated one reads from too.
        /// </summary>
        public static string SharedDBPath => Path.Combine(TelemetryDirectory, "Shared");

        /// <summary>
        /// The folder of the copies (ML_*.dat) that the elevated process keeps.
        /// </summary>
        public static string ClonedDBPath => Path.Combine(TelemetryDirectory, "Cloned");

        /// <summary>
        /// The elevated process writes to the telemetry folder itself, any other to the shared one.
        /// </summary>
        public static string GetDBPathByProcessRole()
        {
            return ProcessIdentity.IsProcessRunUnderElevatedRole.Value ? TelemetryDirectory : SharedDBPath;
        }
    }
}
