/*
 * Reversibly scrambles text made of POOL characters. Encrypt emits one random start character,
 * then for each source character one shifted character followed by one to KEY.Length random filler
 * characters; Decrypt undoes this. The number of filler characters is carried by the first
 * filler's own index in POOL, so no separator is needed.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// 文本加密工具,加密之后的字符串可以用特殊字符进行分割
    /// </summary>
    public class EncryptHelper
    {
        private const string KEY = "changekey";
        private const string KEY_1 = "0000";
        private const string POOL = "QWERTYUIOPasdfghjklZXCVBNMqwertyuiopASDFGHJKLzxcvbnm1234567890";

        public static string Encrypt(string source)
        {
            Random rnd = new Random();
            StringBuilder sb = new StringBuilder();
            //起始偏移量
            int offset = rnd.Next(POOL.Length);
            sb.Append(POOL[offset]);
            // sum is fixed for the whole call by the start character; Decrypt recovers it from
            // source[0].
            int sum = offset % KEY.Length;
            for (int i = 0; i < source.Length; i++)
            {
                //偏移量
                int idx = POOL.IndexOf(KEY[i % KEY.Length]);
                int temp = POOL.IndexOf(source[i]);
                // For example, temp 30, sum 2 and idx 40 give 72 % 62 = 10, since POOL holds 62
                // characters.
                sb.Append(POOL[(temp + sum + idx) % POOL.Length]);//当前字符

                int rand = rnd.Next(POOL.Length);//干扰字符
                sb.Append(POOL[rand]);
                // Extra fillers after the first one: from 0 to KEY.Length - 1 more characters.
                int count = rand % KEY.Length;
                for (int j = 0; j < count; j++)
                {
                    rand = rnd.Next(POOL.Length);//干扰字符
                    sb.Append(POOL[rand]);
                }
            }
            return sb.ToString();
        }
        public static string Decrypt(string source)
        {
            if (source.Length < 2)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            //起始偏移量
            int offset = POOL.IndexOf(source[0]);
            int sum = offset % KEY.Length;
            for (int i = 1; i < source.Length - 1;)
            {
                //偏移量
                int idx = POOL.IndexOf(KEY[sb.Length % KEY.Length]);
                int temp = (POOL.IndexOf(source[i])) - sum - idx;
                // Adding POOL.Length before the modulo keeps the index non-negative: 10 - 2 - 40 =
                // -32 becomes 30, the original index.
                sb.Append(POOL[((temp + POOL.Length) % POOL.Length)]);//当前字符
                //干扰字符
                offset = POOL.IndexOf(source[i + 1]);
                int rand = offset % KEY.Length;
                // Steps over the cipher character, the first filler and its rand extra fillers to
                // reach the next cipher character.
                i += rand + 2;
            }
            return sb.ToString();
        }

    }
}
