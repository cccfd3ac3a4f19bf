/*
 * Returns the user signed in to the active console session, as domain\name or as the name alone
 * when no domain is reported, using the Windows Terminal Services API. Null means there is no
 * console session or no user name.
 */
using System;
using System.Runtime.InteropServices;

namespace CalnoNia.Utilities
{
    public static class ActiveUserHelper
    {
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        /// <summary>
        /// These values are passed straight to WTSQuerySessionInformation, so they must match the
        /// native WTS_INFO_CLASS numbering.
        /// </summary>
        private enum WTS_INFO_CLASS
        {
            WTSUserName = 5,
            WTSDomainName = 7
        }

        public static string GetActiveUserDomainSlashName()
        {
            uint sessionId = WTSGetActiveConsoleSessionId();
            // uint.MaxValue (0xFFFFFFFF) is what WTSGetActiveConsoleSessionId returns when no
            // session is attached to the console.
            if (sessionId == uint.MaxValue)
            {
                return null;
            }

            string username = null;
            string domain = null;

            IntPtr pUsername;
            IntPtr pDomain;
            if (WTSQuerySessionInformation(WTS_CURRENT_SERVER_HANDLE, (int)sessionId, WTS_INFO_CLASS.WTSUserName, out pUsername, out int length))
            {
                // The length is in bytes of UTF-16 text including its terminator, so 2 means an
                // empty string; for example, "bob" returns 8 bytes and is read.
                if (length > 2)
                    username = Marshal.PtrToStringUni(pUsername);
            }
            if (WTSQuerySessionInformation(WTS_CURRENT_SERVER_HANDLE, (int)sessionId, WTS_INFO_CLASS.WTSDomainName, out pDomain, out length))
            {
                if (length > 2)
                    domain = Marshal.PtrToStringUni(pDomain);
            }
            // Each buffer is freed whenever its pointer is non-zero, whether or not its value was
            // used.
            if (pUsername != IntPtr.Zero)
                WTSFreeMemory(pUsername);
            if (pDomain != IntPtr.Zero)
                WTSFreeMemory(pDomain);

            if (!string.IsNullOrEmpty(username))
            {
                return string.IsNullOrEmpty(domain) ? username : domain + "\\" + username;
            }

            return null;
        }

        [DllImport("Kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("Wtsapi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);
    }
}
