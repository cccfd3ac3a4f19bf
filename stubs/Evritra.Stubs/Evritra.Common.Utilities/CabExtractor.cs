// Stand-in for the maker's cabinet extractor (the Windows cabinet API): Debian's cabextract
// unpacks the cabinet file. The paths go to it as full paths, which under MONO_IOMAP=all have
// their Windows backslashes turned into the folders Mono made.
using System;
using System.Diagnostics;
using System.IO;

namespace Evritra.Common.Utilities
{
    /// <summary>
    /// Extracts a cabinet (.cab) file into a folder.
    /// </summary>
    public class CabExtractor
    {
        private readonly string _cabPath;
        private readonly string _destinationDirectory;

        /// <summary>
        /// Extracts cabPath into destinationDirectory.
        /// </summary>
        public CabExtractor(string cabPath, string destinationDirectory)
        {
            _cabPath = cabPath;
            _destinationDirectory = destinationDirectory;
        }

        /// <summary>
        /// Extracts every file of the cabinet; throws when the cabinet cannot be read.
        /// </summary>
        public void ExtractCabFile()
        {
            var startInfo = new ProcessStartInfo("cabextract", $"-q -d \"{Path.GetFullPath(_destinationDirectory)}\" \"{Path.GetFullPath(_cabPath)}\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("cabextract failed: " + error);
                }
            }
        }
    }
}
