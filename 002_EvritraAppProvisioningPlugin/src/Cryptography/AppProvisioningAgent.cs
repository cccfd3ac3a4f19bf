/*
 * Recovers a plain-text activation key from a license string by decrypting two secret shares with
 * an ECC private key and combining them with Shamir secret sharing.
 */
using Evritra.Common.CryptographyWrapper;
using ShamirSecretSharing;
using System;
using System.Collections.Generic;

namespace Evritra.AppProvisioningPlugin.Cryptography
{
    public static class AppProvisioningAgent
    {
        public static string GetPlainTextLicense(string licenseKeyStr, string sPrivateKey)
        {
            // Empty input and the literal OnRequest carry no shares and are passed through
            // unchanged; any count of comma parts other than three yields an empty string.
            if (string.IsNullOrEmpty(licenseKeyStr) || string.Equals(licenseKeyStr, "OnRequest", StringComparison.OrdinalIgnoreCase))
            {
                return licenseKeyStr;
            }

            string[] arr = licenseKeyStr.Split(',');
            if (arr.Length != 3)
                return string.Empty;

            string encryptedS1 = arr[0];
            string encryptedS2 = arr[1];
            ECCcryptWrapper ecc = new ECCcryptWrapper();
            string s1 = ECCcryptWrapper.Decrypt(ref sPrivateKey, ref encryptedS1);
            string s2 = ECCcryptWrapper.Decrypt(ref sPrivateKey, ref encryptedS2);
            List<string> sharesList = new List<string> { s1, s2 };
            string activationKeyStr = new ShamirSharing().CombineShares(2, arr[2], sharesList);

            return activationKeyStr;
        }
    }
}
