using System;
using System.Collections.Generic;
using System.Diagnostics;
using OpenMySoftwareProxy.Utilities;

namespace OpenMySoftwareProxy
{
    public enum AppTag
    {
        Consumer,
        Commercial,
        LegionSpace
    }

    /// <summary>
    /// Opens the companion app through its shell link. Only tags present in uriMap can launch;
    /// Commercial has no entry and always yields 2.
    /// </summary>
    public static class LaunchHelper
    {
        private readonly static Dictionary<AppTag, string> uriMap = new Dictionary<AppTag, string>()
        {
            {AppTag.Consumer, "evritra-vantage3:modern-preload" },
            {AppTag.LegionSpace, "legionspace://modern-preload/ " },
        };

        /// <summary>
        /// Launch the companion software mapped to the specified AppTag.
        /// </summary>
        /// <param name="appTag">Application tag</param>
        /// <returns>0 if launch success, 1 if failed or 2 if the AppTag is not supported.</returns>
        public static int LaunchOpenMySoftware(AppTag appTag)
        {
            if (!uriMap.TryGetValue(appTag, out string uri))
            {
                RegistryHelper.SetOpenMySoftwareError($"Not support appTag:{appTag}");
                return 2;
            }

            try
            {
                // UseShellExecute lets Windows resolve the link's protocol handler; without it the
                // string would be started as an executable path.
                var psi = new ProcessStartInfo
                {
                    FileName = uri,
                    UseShellExecute = true
                };
                Process.Start(psi);

                return 0;
            }
            catch (Exception ex)
            {
                // Failures are logged to the registry and not rethrown, so callers only see the
                // return code.
                RegistryHelper.SetOpenMySoftwareError($"Failed to launch Open My Software: {ex.Message}");

                return 1;
            }
        }
    }
}
