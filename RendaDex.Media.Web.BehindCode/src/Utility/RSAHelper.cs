using System;
using System.Security.Cryptography;
using System.Text;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// RSA for the login input: the page gets publicKey, encrypts the password with it, and the
    /// server decrypts it with privateKey. The key pair is made when the application starts; keys
    /// are RSA XML strings, cipher text is Base64 (PKCS#1 v1.5 padding).
    /// </summary>
    public class RSAHelper
    {
        public static readonly string privateKey;
        public static readonly string publicKey;

        static RSAHelper()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                privateKey = rsa.ToXmlString(true);
                publicKey = rsa.ToXmlString(false);
            }
        }

        private readonly string key;

        public RSAHelper(string key)
        {
            this.key = key;
        }

        public string Decrypt(string cipherText)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(key);
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipherText), false));
            }
        }
    }
}
