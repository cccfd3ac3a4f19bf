// Stand-in for the maker's signing of the XML files it publishes: an enveloped XML signature
// with a new RSA key whose public half travels in KeyInfo, which the XMLFileValidator stand-in
// checks.
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Backend
{
    /// <summary>
    /// Signs XML documents.
    /// </summary>
    public static class XmlSigning
    {
        /// <summary>
        /// Adds an enveloped signature to the document, in place of one it already holds.
        /// </summary>
        public static void Sign(XmlDocument doc)
        {
            foreach (XmlNode old in doc.DocumentElement.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlNode>().ToList())
            {
                old.ParentNode.RemoveChild(old);
            }
            using (var key = new RSACryptoServiceProvider(2048))
            {
                var signedXml = new SignedXml(doc) { SigningKey = key };
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new RSAKeyValue(key));
                signedXml.ComputeSignature();
                doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            }
        }

        /// <summary>
        /// Signs an XML file in place.
        /// </summary>
        public static void SignFile(string path)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(path);
            Sign(doc);
            doc.Save(path);
        }
    }
}
