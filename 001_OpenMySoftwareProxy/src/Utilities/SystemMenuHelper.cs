using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace OpenMySoftwareProxy.Utilities
{
    /// <summary>
    /// Reads captions from the window's system menu so the custom buttons' tooltips follow the OS
    /// language.
    /// </summary>
    public static class SystemMenuHelper
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetMenuString(IntPtr hMenu, uint uIDItem, StringBuilder lpString, int nMaxCount, uint uFlag);

        public const int SC_CLOSE = 0xF060;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;   

        private const int MF_BYCOMMAND = 0x0000;



        /// <summary>
        /// Returns empty before the window has a handle or when the menu has no item for the
        /// command.
        /// </summary>
        public static string GetMenuItemTooltip(this Window window, int command)
        {
            var hWnd = new WindowInteropHelper(window).Handle;
            if (hWnd == IntPtr.Zero)
                return string.Empty;

            // With bRevert false this returns the window's menu without resetting it.
            IntPtr hMenu = GetSystemMenu(hWnd, false);

            var sb = new StringBuilder(256);
            GetMenuString(hMenu, (uint)command, sb, sb.Capacity, MF_BYCOMMAND);

            if (sb.Length == 0)
                return string.Empty;

            // Keeps the text before the first '(' or tab, so a caption like "Close\tAlt+F4" gives
            // "Close".
            return sb.ToString().Split(new[] { '(', '\t' },
                                       StringSplitOptions.RemoveEmptyEntries)[0];
        }
    }
}
