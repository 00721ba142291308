namespace RendaDex.Media.Web.BehindCode.Constant
{
    /// <summary>

    /// 用户常量定义

    /// </summary>

    public static class UserConst
    {
        /// <summary>

        /// 开始菜单快捷方式图表参数标识

        /// </summary>

        public const string SHORTCUT_ICON = "shortcutIcon";

        /// <summary>

        /// 用户桌面背景墙

        /// </summary>

        public const string WALLPAPER = "wallpaper";

        /// <summary>

        /// 拉伸桌面背景墙

        /// </summary>

        public const string STRETCH_WALLPAPER = "stretchWallpaper";
    }
}
