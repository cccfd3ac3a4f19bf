using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Management;

namespace CalnoNia.Metrics.Services.SystemInfo
{
    static class SafeNativeMethods
    {
        internal const int WM_CLOSE = 0x0010;

        // 'RSMB' byte order: 0x52534D42
        internal const uint RSMB = 1381190978;

        [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        internal static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        /// <summary>
        /// return DWORD 
        /// If the buffer specified by the pFirmwareTableBuffer parameter is not large 
        /// enough to hold the data, the return value is the size of the buffer required 
        /// to hold the table. 
        /// 
        /// If the function fails, the return value is zero. 
        /// </summary>
        /// <param name="signature">Identifier for firmware table provider, used to filter tables</param>
        /// <param name="tableID">Identifier for the table to be retrieved</param>
        /// <param name="buffer">Buffer containing the firmware table</param>
        /// <param name="bufferSize">Size of buffer in bytes: If the return value is less than or equal to the value specified in BufferSize, then the entire table has been retrieved. </param>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        internal static extern uint GetSystemFirmwareTable([In] uint signature, [In] uint tableID, [Out] IntPtr buffer, [In] uint bufferSize);

        /// <summary>
        /// Returns the raw SMBIOS structure table without its header, or null when the size query
        /// returns zero, the two calls disagree on length, or anything throws.
        /// </summary>
        internal static byte[] ReadSMBiosTable()
        {
            byte[] tbl = null;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                // Calling with a null buffer and zero size returns the number of bytes the table
                // needs.
                uint length = GetSystemFirmwareTable(RSMB, 0, IntPtr.Zero, 0);
                if (0 < length)
                {
                    buffer = Marshal.AllocHGlobal((int)length);
                    uint retval = GetSystemFirmwareTable(RSMB, 0, buffer, length);
                    // Copying only when both calls report the same length keeps the copy within
                    // the allocated buffer.
                    if (0 < retval && length == retval)
                    {
                        // The first 8 bytes are a header. We will skip it.
                        tbl = new byte[length - 8];
                        // The copy length is the table size minus the 8-byte header, matching the
                        // array just allocated.
                        Marshal.Copy(new IntPtr(buffer.ToInt64() + 8), tbl, 0, (int)length - 8);
                    }

                    Marshal.FreeHGlobal(buffer);
                    // Zeroing the pointer stops the finally block from freeing the same memory a
                    // second time.
                    buffer = IntPtr.Zero;
                }
            }
            catch
            {
                tbl = null;
            }
            finally
            {
                try
                {
                    if (IntPtr.Zero != buffer)
                    {
                        Marshal.FreeHGlobal(buffer);
                        buffer = IntPtr.Zero;
                    }
                }
                catch
                { }
            }
            return tbl;
        }
    }
}
