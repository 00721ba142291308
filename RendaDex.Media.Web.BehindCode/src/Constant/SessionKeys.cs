/*
 * Constant key strings; each value is identical to its name.
 */
namespace RendaDex.Media.Web.BehindCode.Constant
{
    public static class SessionKeys
    {
        public const string USER = "USER";
        public const string SELECTED_LANGUAGE = "SELECTED_LANGUAGE";
    }
}
