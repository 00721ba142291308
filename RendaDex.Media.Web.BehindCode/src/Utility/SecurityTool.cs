/*
 * Decides whether a file path lies inside one of the site's managed folders, and whether a file
 * name carries a server-executed extension. Both path checks map fixed virtual folders with
 * MapPath and pass the result to CheckPath, which compares fully resolved paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using NLog;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public class SecurityTool
    {
        /// <summary>
        /// Both paths are resolved with GetFullPath, so segments like .. collapse before comparing,
        /// and trailing separators are trimmed. A match needs equality, or a prefix followed by a
        /// separator. So with base C:\site\opt\resources, the path C:\site\opt\resources2\a.jpg is
        /// rejected. Comparison ignores case, and a null or invalid path is logged and returns
        /// false.
        /// </summary>
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();        private static bool CheckPath(string path, string basePath)
        {
            string fullPath;
            string fullBase;
            try
            {
                fullPath = Path.GetFullPath(path.Trim());
                fullBase = Path.GetFullPath(basePath.Trim());
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                return false;
            }
            fullPath = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            fullBase = fullBase.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(fullPath, fullBase, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 文件路径是否为系统维护的文件，包括日志、升级文件、资源文件、临时文件等
        /// </summary>
        /// <param name="path">文件的地址，必须包含完整路径</param>
        /// <returns>文件是系统维护的文件则返回true，否则返回false</returns>
        public static bool CheckSecurityPath(string path)
        {
            // Returns true as soon as the path falls under any of these five folders, each folder
            // itself included.
            var basePaths = new string[] { "/opt/resources/", "/opt/temp/", "/opt/update/", "/opt/playerUploadLog/", "/wallpapers/" };
            foreach (var basePath in basePaths)
            {
                var mappedPath = HttpContext.Current.Server.MapPath(basePath);
                if (CheckPath(path, mappedPath))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 文件是否为服务器会执行的页面或配置（不能上传到站点下）
        /// </summary>
        public static bool IsServerScriptFile(string fileName)
        {
            // The extension must end the name, optionally followed only by dots: shell.ASPX.
            // matches, while page.aspx.txt does not.
            return Regex.IsMatch(fileName, @"\.(asp|aspx|asa|asax|ascx|ashx|asmx|axd|cdx|cer|config|cshtml|vbhtml|master|rem|soap|svc|xamlx|shtm|shtml|stm|php|jsp)\.*$", RegexOptions.IgnoreCase);
        }
        /// <summary>
        /// 文件地址是否在资源路径下面，用于检查删除的文件是否合法。不能删除资源路径之外的文件
        /// </summary>
        /// <param name="path">文件的地址，必须包含完整路径</param>
        /// <returns>文件包含在资源路径下时返回true，否则返回false</returns>
        public static bool CheckResourcePath(string path)
        {
            var basePath = HttpContext.Current.Server.MapPath("/opt/resources");
            return CheckPath(path, basePath);
        }
    }
}
