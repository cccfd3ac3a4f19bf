using System.Net.NetworkInformation;

namespace CalnoNia.Metrics.Common.InternetAccess
{
    /// <summary>
    /// Network availability checks made before a download.
    /// </summary>
    internal static class ToolsInet
    {
        /// <summary>
        /// True when a network connection is available.
        /// </summary>
        internal static bool IsInternetAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
