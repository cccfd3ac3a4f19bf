// Stand-in for the maker's certificate validation library: the trust results its callers compare.
// Every name the parts use for "trusted" has the value 0, which is how 006 tests a result.
namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Result of a file or XML signature check.
    /// </summary>
    public enum TrustStatus
    {
        TRUST_E_SUCCESS = 0,
        TRUSTED = 0,
        TrustedSigned = 0,
        TrustedAndNotModified = 0,
        FileNotFound = 1,
        NotSigned = 2,
        Modified = 3,
        Invalid = 4
    }
}
