// Stand-in for the maker's UDC common library: whether the process runs as an administrator
// (under Mono, as root).
using System;
using System.Security.Principal;

namespace Evritra.Udc.Common
{
    /// <summary>
    /// The role of the current process.
    /// </summary>
    public static class ProcessIdentity
    {
        /// <summary>
        /// True when the process runs in the Administrator role.
        /// </summary>
        public static readonly Lazy<bool> IsProcessRunUnderElevatedRole = new Lazy<bool>(() =>
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        });
    }
}
