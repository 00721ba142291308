/*
 * Const values are compiled into calling assemblies, so changing one means rebuilding those
 * callers too.
 */
namespace RendaDex.Media.Web.BehindCode.Constant
{
    public static class UserConst
    {
        public const string SHORTCUT_ICON = "shortcutIcon";
        public const string WALLPAPER = "wallpaper";
        public const string STRETCH_WALLPAPER = "stretchWallpaper";
        public const string SESSION_TIMEOUT = "session_timeout";
    }
}
