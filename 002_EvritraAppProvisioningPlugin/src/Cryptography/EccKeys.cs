/*
 * Generates a new ECC key pair on each construction, passing 192 to the wrapper's generator, and
 * exposes both halves as strings.
 */
using Evritra.Common.CryptographyWrapper;

namespace Evritra.AppProvisioningPlugin.Cryptography
{
    public class EccKeys
    {
        public string PublicKey { get; set; } 
        
        public string PrivateKey { get; set; }

        public EccKeys()
        {
            string sPrivateKey = "";
            string sPublicKey = "";

            ECCcryptWrapper.GenerateEccKeys(192, ref sPrivateKey, ref sPublicKey);

            PublicKey = sPublicKey.ToString();
            PrivateKey = sPrivateKey.ToString();
        }
    }
}
