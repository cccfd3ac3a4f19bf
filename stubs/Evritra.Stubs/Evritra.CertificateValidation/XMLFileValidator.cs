// Stand-in for the maker's certificate validation library: the XML signature check. It really
// verifies an enveloped XML signature (SignedXml) with the RSA key carried in its KeyInfo, so a
// file that is unsigned, or changed after signing, is refused.
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.CertificateValidation
{
    /// <summary>
    /// Checks the XML signature of a file or document.
    /// </summary>
    public class XMLFileValidator
    {
        /// <summary>
        /// Loads the file and checks its signature.
        /// </summary>
        public TrustStatus GetTrustStatus(string path)
        {
            if (!File.Exists(path))
            {
                return TrustStatus.FileNotFound;
            }

            var doc = new XmlDocument { PreserveWhitespace = true };
            try
            {
                doc.Load(path);
            }
            catch (XmlException)
            {
                return TrustStatus.Invalid;
            }
            return GetTrustStatus(doc);
        }

        /// <summary>
        /// TrustedAndNotModified when the document holds one valid signature, NotSigned without
        /// one, Modified when it does not match.
        /// </summary>
        public TrustStatus GetTrustStatus(XmlDocument doc)
        {
            var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1)
            {
                return TrustStatus.NotSigned;
            }

            var signedXml = new SignedXml(doc);
            try
            {
                signedXml.LoadXml((XmlElement)signatures[0]);
                return signedXml.CheckSignature() ? TrustStatus.TrustedAndNotModified : TrustStatus.Modified;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return TrustStatus.Invalid;
            }
        }
    }
}
