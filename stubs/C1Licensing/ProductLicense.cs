// Stand-in for ProductLicense of ComponentOne's licence library (C1.Util.Licensing), which can't be had.
// It fronts the store of installed licences, which is never reachable here: GetInstalledLicense always
// refuses, so no licence is ever found. Encrypt really encrypts (AES), with this stand-in's own key.
namespace C1.Util.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    internal class ProductLicense
    {
        internal Guid ProductGuid { get; private set; }

        internal string ProductCode { get; private set; }

        internal string Key { get; private set; }

        internal string VendorCode { get; private set; }

        internal bool IsExpired { get; private set; }

        /// <summary>
        /// Finds the installed licence of one of the product codes; the store can't be had, so none is found.
        /// </summary>
        internal static ProductLicense GetInstalledLicense(string version, List<Guid> productCodes)
        {
            return null;
        }

        /// <summary>
        /// Encrypts the text with AES and returns the IV and the cipher text in Base64.
        /// </summary>
        internal static string Encrypt(string text, bool base64)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(typeof(ProductLicense).FullName));
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }
    }
}
