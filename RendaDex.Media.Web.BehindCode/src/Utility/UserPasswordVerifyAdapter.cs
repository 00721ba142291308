/*
 * Extension method on BaseResponder that returns UserPasswordVerification's strength check for a
 * password, with its message passed through the responder's tr method. A null result or null
 * message is returned unchanged.
 */
using RendaDex.Media.Validate;
using RendaDex.Media.Web.BehindCode.Responders;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    ///  UserPasswordVerification 化认证提示语言的过渡类
    /// </summary>
    public static class UserPasswordVerifyAdapter
    {
        public static UserPasswordVerification.CheckPassword PasswordStrength(this BaseResponder br, string password)
        {
            UserPasswordVerification.CheckPassword m = UserPasswordVerification.PasswordStrength(password);
            if (m != null && m.MSG != null)
            {
                m.MSG = br.tr(m.MSG);
            }
            return m;
        }
    }
}
