/*
 * Lists the two phases an app's recorded progress can report.
 */
using Evritra.Common.Utilities;

namespace Evritra.AppProvisioningPlugin
{
    public enum AppStep
    {
        DOWNLOAD,
        INSTALL,
    }
}
