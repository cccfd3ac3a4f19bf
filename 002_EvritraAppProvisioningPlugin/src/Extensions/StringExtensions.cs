/*
 * Offers string helpers: one turns a hex string into bytes, and the other flattens escaped JSON in
 * UDC responses so it can be parsed as nested objects.
 */
using System;

namespace Evritra.AppProvisioningPlugin.Extensions
{
    /// <summary> 
    /// Static class containing custom methods to be applied to string instances.
    /// </summary>  
    public static class StringExtensions
    {
        public static byte[] HexStrToByte(this string hexString)
        {
            hexString = hexString.Replace(" ","");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        public static string GetSanitizedUdcResponse(this string response)
        {
           // Replacements run longest escape first, so quotes preceded by six backslashes, then
           // three, then one become plain quotes before quoted braces are unwrapped into objects.
           return response.Replace("\\\\\\\\\\\\\"", "\"")
                          .Replace("\\\\\\\"", "\"")
                          .Replace("\\\"", "\"")
                          .Replace("\"{", "{")
                          .Replace("}\"", "}");
        }
    }
}
