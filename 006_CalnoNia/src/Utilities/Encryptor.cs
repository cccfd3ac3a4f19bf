using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;

namespace CalnoNia.Utilities
{
    /// <summary>
    /// Encrypts data for a partner that holds the private key.
    /// </summary>
    public static class Encryptor
    {
        /// <summary>
        /// RSA-OAEP with SHA-256 of the UTF-8 text, as Base64. The public key is Base64 DER
        /// (SubjectPublicKeyInfo), with or without PEM armour. mgf1Sha256 selects SHA-256 for the
        /// mask generation too; otherwise MGF1 uses SHA-1, as some partners' libraries do.
        /// </summary>
        public static string EncryptWithRsaOaepSha256(string text, string pubKey, bool mgf1Sha256)
        {
            string base64Key = pubKey.Replace("-----BEGIN PUBLIC KEY-----", "").Replace("-----END PUBLIC KEY-----", "");
            AsymmetricKeyParameter key = PublicKeyFactory.CreateKey(Convert.FromBase64String(base64Key));
            var oaep = new OaepEncoding(new RsaEngine(), new Sha256Digest(), mgf1Sha256 ? (IDigest)new Sha256Digest() : new Sha1Digest(), null);
            oaep.Init(true, key);
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(oaep.ProcessBlock(data, 0, data.Length));
        }
    }
}
