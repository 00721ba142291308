/*
 * Holds the string keys under which the logged-in user and the selected language are stored.
 */
namespace RendaDex.Media.Web.BehindCode.Constant
{
    public static class SessionKeys
    {
        /// <summary>

        /// 用户会话标识

        /// </summary>

        public const string USER = "USER";

        /// <summary>

        /// 当前选择中的语言

        /// </summary>

        public const string SELECTED_LANGUAGE = "SELECTED_LANGUAGE";
    }
}
