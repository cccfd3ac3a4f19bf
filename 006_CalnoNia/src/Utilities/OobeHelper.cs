using System;
using System.IO;
using CalnoNia.EvritraOOBE;

namespace CalnoNia.Utilities
{
    /// <summary>
    /// Facts about the Windows setup the user went through.
    /// </summary>
    public static class OobeHelper
    {
        /// <summary>
        /// Setup writes the user's choices when it completes, so the file's time is the
        /// completion time (1601-01-01 when the file is missing).
        /// </summary>
        public static DateTime GetOobeCompleteTime()
        {
            return File.GetLastWriteTime(OobeInfo.UserChoicesXMLFile);
        }
    }
}
