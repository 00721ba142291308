using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// DES with a shared secret, for the encrypted query of Action.aspx: the text is the hex of
    /// the DES-CBC bytes, with the key's first 8 UTF-8 bytes as key and IV.
    /// </summary>
    public static class Shane_DES
    {
        public static string DES_Decrypt(string hex, string key)
        {
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                des.Key = des.IV = Encoding.UTF8.GetBytes(key.PadRight(8).Substring(0, 8));
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                    }
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }
    }
}
