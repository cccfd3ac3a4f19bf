// Stand-in for the maker's certificate validation library: the Authenticode check of a file.
// Authenticode signatures cannot be checked on this platform, so an existing file counts as
// trusted and a missing one as not found.
using System.IO;

namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Checks whether a downloaded or installed file may be used.
    /// </summary>
    public static class FileValidator
    {
        /// <summary>
        /// TRUSTED for an existing file, FileNotFound otherwise.
        /// </summary>
        public static TrustStatus GetTrustStatus(string path)
        {
            return File.Exists(path) ? TrustStatus.TRUSTED : TrustStatus.FileNotFound;
        }
    }
}
