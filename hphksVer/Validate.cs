using System;
using System.IO;
using System.Security.Cryptography;

namespace hphksVer
{
    /// <summary>
    /// Checks a file's signature: the sign file holds, as Base64 text, an RSA PKCS#1 v1.5 SHA-256
    /// signature of the file's bytes, made with the private half of the resources' PublicKey.
    /// </summary>
    public static class Validate
    {
        public static bool IsValidSignature(string sFile)
        {
            return IsValidSignature(sFile, sFile + ".hpsign");
        }

        // Any failure (a missing or unreadable file, bad Base64, a bad signature) gives false.
        public static bool IsValidSignature(string sFile, string sSignFile)
        {
            try
            {
                byte[] byData = File.ReadAllBytes(sFile);
                byte[] bySignature = Convert.FromBase64String(File.ReadAllText(sSignFile).Trim());
                using (RSA rsa = RSA.Create())
                {
                    rsa.FromXmlString(Properties.Resources.PublicKey);
                    return rsa.VerifyData(byData, bySignature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
