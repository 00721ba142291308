/*
 * Checks a password against rules in a fixed order and returns the message of the first rule it
 * breaks. The rules are: at least 8 characters; only printable ASCII; no punctuation outside
 * !@#$%^&*.; and at least three of four classes (digits, lowercase, uppercase, those specials).
 */
using System.Text.RegularExpressions;
using System.Linq;

namespace RendaDex.Media.Validate
{
    /// <summary>
    /// 创建验证密码
    /// </summary>
    public class UserPasswordVerification
    {
        /// <summary>
        /// 验证密码方法
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static CheckPassword PasswordStrength(string password)
        {
            // 1. 长度至少8位或以上
            if (password.Length < 8)
            {
                // Length is checked first; a null password throws here.
                return new CheckPassword
                {
                    RSL = false,
                    MSG = "密码长度至少8位或以上"
                };
            }

            // 2. 密码的模式 数字 + 大小写字母 + 特殊字符，是这三种中的其中3种
            Regex regexp1 = new Regex(@"^[0-9a-zA-Z\x21-\x7e]{8,}$");
            // \x21-\x7e is printable ASCII without the space, so a space or any non-ASCII
            // character fails here.
            if (!regexp1.IsMatch(password))
            {
                return new CheckPassword
                {
                    RSL = false,
                    MSG = "密码只能包含数字，字母和字符"
                };
            }

            // Counts how many character classes appear.
            int n = 0;
            Regex regexp2 = new Regex(@"[0-9]");
            if (regexp2.IsMatch(password))
            { n++; }

            Regex regexp3 = new Regex(@"[a-z]");
            if (regexp3.IsMatch(password))
            { n++; }

            Regex regexp4 = new Regex(@"[A-Z]");
            if (regexp4.IsMatch(password))
            { n++; }

            char[] specialWord = ("!@#$%^&*.").ToArray();
            // After the ASCII check, only punctuation can fail here: "Abcdefg-1" is rejected
            // because "-" is not in the list.
            if (password.Any(x => !char.IsLetterOrDigit(x) && !specialWord.Contains(x)))
            {
                return new CheckPassword
                {
                    RSL = false,
                    MSG = "特殊字符不符合要求"
                };
            }

            Regex regexp5 = new Regex(@"[!@#$%^&*.]");
            if (regexp5.IsMatch(password))
            { n++; }

            // "abcdefg1" has two classes and fails; "Abcdefg1" has three and passes.
            if (n < 3)
            {
                return new CheckPassword
                {
                    RSL = false,
                    MSG = "密码必须至少包含数字、大写字母、小写字母、特殊字符中的3种"
                };
            }

            return new CheckPassword
            {
                RSL = true,
                MSG = "密码符合"
            };
        }

        /// <summary>
        /// 验证密码实体类
        /// </summary>
        public class CheckPassword
        {
            /// <summary>
            /// 返回结果
            /// </summary>
            public bool RSL { get; set; }

            /// <summary>
            /// 返回消息
            /// </summary>
            public string MSG { get; set; }
        }

    }
}
