/*
 * Process-wide debug flag shared by all requests; false until assigned.
 */
namespace RendaDex.Media.Web
{
    public static class GlobalParam
    {
        /// <summary>
        /// 是否处于调试模式
        /// </summary>
        public static bool IsDebug { get; set; }
    }
}
