/*
 * Encrypts strings with DES and turns them back, using the configured key as both key and IV.
 * EncryptDES encrypts the UTF-8 bytes through a CryptoStream and writes the ciphertext as
 * uppercase hex. DecryptDES parses that hex back into bytes and decrypts them. Failures are logged
 * and returned as an empty string, so callers cannot tell a failure from an empty result.
 */
using NLog;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public static class Encrypt
    {
        /// <summary>
        /// The site's own key (appSetting DESKey, 8 characters), for its cookies and stored tokens.
        /// </summary>
        private static readonly string desKey = System.Configuration.ConfigurationManager.AppSettings["DESKey"];
        /// <summary>
        /// Shared by both methods so that errors are logged here instead of being thrown to
        /// callers.
        /// </summary>
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 根据传入的加密key得到一个key加密字符串
        /// </summary>
        /// <param name="content">要加密的数据</param>
        /// <returns></returns>
        public static string EncryptDES(string content)
        {
            // Any exception, such as a null content or a key that is not 8 bytes, is logged and
            // yields an empty string.
            try
            {
                StringBuilder ret = new StringBuilder();
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(content);
                    des.Key = Encoding.UTF8.GetBytes(desKey);
                    // The IV is the key itself, and DecryptDES must set the same IV.
                    des.IV = Encoding.UTF8.GetBytes(desKey);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(buffer, 0, buffer.Length);

                            // Writes the padded final block before ms is read, so 5 input bytes
                            // become 8 bytes of ciphertext, or 16 hex characters.
                            cs.FlushFinalBlock();
                        }
                        foreach (byte b in ms.ToArray())
                        {
                            // Two hex digits per byte are what DecryptDES parses back in pairs.
                            ret.AppendFormat("{0:X2}", b);
                        }
                    }
                }
                return ret.ToString();
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return string.Empty;
            }
        }


        public static string DecryptDES(string context)
        {
            // An empty input returns at once, without logging.
            if (string.IsNullOrEmpty(context))
                return string.Empty;

            try
            {
                using (var DES = new DESCryptoServiceProvider())
                {
                    // "0A1B" becomes {0x0A, 0x1B}. With an odd length the last character is
                    // dropped, and a non-hex pair throws to the outer catch.
                    byte[] inputByteArray = new byte[context.Length / 2];
                    for (int x = 0; x < context.Length / 2; x++)
                    {
                        int i = (Convert.ToInt32(context.Substring(x * 2, 2), 16));
                        inputByteArray[x] = (byte)i;
                    }
                    // The key is read as ASCII here but as UTF-8 in EncryptDES, and the two give
                    // the same bytes for ASCII keys.
                    DES.Key = ASCIIEncoding.ASCII.GetBytes(desKey);
                    DES.IV = ASCIIEncoding.ASCII.GetBytes(desKey);
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, DES.CreateDecryptor(),
                            CryptoStreamMode.Write))
                        {
                            try
                            {
                                // A CryptographicException, for example from a wrong key, returns
                                // empty without logging.
                                cs.Write(inputByteArray, 0, inputByteArray.Length);
                                cs.FlushFinalBlock();
                                return Encoding.Default.GetString(ms.ToArray());
                            }
                            catch (CryptographicException)
                            {
                                return string.Empty;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return string.Empty;
            }
        }
    }
}
