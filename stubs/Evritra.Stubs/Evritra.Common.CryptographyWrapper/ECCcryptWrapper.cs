// Stand-in for the maker's elliptic-curve cryptography wrapper: key pairs and ECIES decryption
// (ECDH, KDF2 with SHA-256, HMAC-SHA-256) through BouncyCastle. Keys travel as hex text of their
// DER encodings (PKCS#8 private key, X.509 SubjectPublicKeyInfo public key); a cipher text is
// the hex of the sender's ephemeral public point followed by the IES cipher text and its MAC.
using System.Text;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;

namespace Evritra.Common.CryptographyWrapper
{
    /// <summary>
    /// Elliptic-curve key generation and decryption on the NIST prime curves.
    /// </summary>
    public class ECCcryptWrapper
    {
        /// <summary>
        /// Creates a key pair on the NIST curve P-&lt;bits&gt; and returns both keys as hex text.
        /// </summary>
        public static void GenerateEccKeys(int bits, ref string privateKey, ref string publicKey)
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(ECNamedCurveTable.GetOid("P-" + bits), new SecureRandom()));
            var pair = generator.GenerateKeyPair();
            privateKey = Hex.ToHexString(PrivateKeyInfoFactory.CreatePrivateKeyInfo(pair.Private).GetEncoded());
            publicKey = Hex.ToHexString(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetEncoded());
        }

        /// <summary>
        /// Decrypts a cipher text made for the public half of the private key; throws when the
        /// text was changed or made for another key.
        /// </summary>
        public static string Decrypt(ref string privateKey, ref string cipherText)
        {
            var key = (ECPrivateKeyParameters)PrivateKeyFactory.CreateKey(Hex.Decode(privateKey));
            var data = Hex.Decode(cipherText);
            var pointLength = 1 + 2 * ((key.Parameters.Curve.FieldSize + 7) / 8);
            var point = new byte[pointLength];
            System.Array.Copy(data, point, pointLength);
            var ephemeralKey = new ECPublicKeyParameters(key.Parameters.Curve.DecodePoint(point), key.Parameters);

            var engine = new IesEngine(new ECDHBasicAgreement(), new Kdf2BytesGenerator(new Sha256Digest()), new HMac(new Sha256Digest()));
            engine.Init(false, key, ephemeralKey, new IesParameters(new byte[0], new byte[0], 256));
            return Encoding.UTF8.GetString(engine.ProcessBlock(data, pointLength, data.Length - pointLength));
        }
    }
}
