/*
 * Turns text into an uppercase hex string of DES ciphertext and back, using one fixed key that
 * also serves as the IV. Both methods catch their failures, logging them and returning an empty
 * string, so an empty result can mean either empty plaintext or a failed call.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using System.IO;
using NLog;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 数据加解密操作
    /// </summary>
    public static class Encrypt
    {
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        // 根据 DES 算法需求，key 的长度为 8 bytes
        private static readonly string desKey = "DESKEY00";

        /// <summary>
        /// DES加密数据
        /// </summary>
        /// <param name="content">内容</param>
        /// <returns>返回加密数据</returns>
        public static string EncryptDES(string content)
        {
            try
            {
                StringBuilder ret = new StringBuilder();
                using (DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider())
                {
                    // A null content makes GetBytes throw, and the outer catch logs it and returns
                    // an empty string.
                    byte[] plainData = Encoding.UTF8.GetBytes(content);
                    // The key must stay exactly 8 ASCII characters: DES needs 8 key bytes and 8 IV
                    // bytes, and encryption encodes the key as UTF-8 while decryption uses ASCII,
                    // which give the same bytes only for ASCII text.
                    desCSP.Key = Encoding.UTF8.GetBytes(desKey);
                    desCSP.IV = Encoding.UTF8.GetBytes(desKey);

                    using (MemoryStream desMS = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(desMS,
                            desCSP.CreateEncryptor(),
                            CryptoStreamMode.Write))
                        {
                            cs.Write(plainData, 0, plainData.Length);
                            // FlushFinalBlock writes the padded last block, and with the default
                            // PKCS7 padding the output is always whole 8-byte blocks: 5 plaintext
                            // bytes give 8 bytes (16 hex characters), and 8 bytes give 16 (32 hex
                            // characters).
                            cs.FlushFinalBlock();
                        }

                        byte[] result = desMS.ToArray();

                        foreach (byte b in result)
                        {
                            // X2 writes each byte as two uppercase hex digits, which DecryptDES
                            // reads back two characters at a time.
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

        /// <summary>
        /// DES解密数据
        /// </summary>
        /// <param name="context">密文数据</param>
        /// <returns>返回解密数据</returns>
        public static string DecryptDES(string context)
        {
            if (string.IsNullOrEmpty(context)) return string.Empty;
            try
            {
                using (DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider())
                {
                    // Hex is parsed in pairs, so an odd-length input drops its last character, and
                    // a non-hex pair makes Convert.ToInt32 throw, which the outer catch logs.
                    byte[] cipherData = new byte[context.Length / 2];
                    for (int i = 0; i < context.Length / 2; i++)
                    {
                        int j = Convert.ToInt32(context.Substring(i * 2, 2), 16);
                        cipherData[i] = (byte)j;
                    }

                    desCSP.Key = Encoding.ASCII.GetBytes(desKey);
                    desCSP.IV = Encoding.ASCII.GetBytes(desKey);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms,
                            desCSP.CreateDecryptor(),
                            CryptoStreamMode.Write))
                        {
                            // A wrong key or damaged ciphertext fails the padding check here, and
                            // this inner catch returns an empty string without logging, unlike the
                            // outer one.
                            try
                            {
                                cs.Write(cipherData, 0, cipherData.Length);
                                cs.FlushFinalBlock();

                                return Encoding.Default.GetString(ms.ToArray());
                            }
                            catch (System.Security.Cryptography.CryptographicException)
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
