/*
 * Prepares the site's folders at startup. It checks the server configuration first, then makes
 * sure every configured system path exists on disk, and finally seeds the resources folder with
 * picture and video subfolders. Every step resolves paths through HttpContext.Current, so
 * Initialize must run while a request context exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using RendaDex.Media.Serialization;
using System.Web.Caching;
using NLog;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 系统初始化程序,用于初始化系统所使用的默认的目录等.
    /// </summary>
    public static class ApplicationInitializer
    {
        /// <summary>
        /// 初始化系统应用程序
        /// </summary>
        public static void Initialize()
        {
            // Configuration is checked before any folder work; the resources step runs last
            // because Directory.GetDirectories throws, and the error is only logged, if the
            // resources folder does not exist yet.
            ServerConfiguration.Check(WebConfiguration.ServerCfg);
            InitializeBasePath();
            InitializeResourcePath();
        }

        /// <summary>
        /// 初始化系统基础目录
        /// </summary>
        public static void InitializeBasePath()
        {
            List<string> paths = SystemPathConfiguration.GetPaths();
            foreach (string path in paths)
            {
                // Each path has its own try, so a path that cannot be mapped or created is logged
                // and the loop carries on with the rest.
                try
                {
                    string physicalPath = HttpContext.Current.Server.MapPath(path);
                    if (!Directory.Exists(physicalPath))
                    {
                        Directory.CreateDirectory(physicalPath);
                    }
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                }
            }
        }
        /// <summary>
        /// 初始化系统资源目录层次
        /// </summary>
        public static void InitializeResourcePath()
        {
            string resourcePath = HttpContext.Current.Server.MapPath(SystemPathConfiguration.GetByName("resources"));
            List<string> resourcesLevelFolder = new List<string>() { "picture", "video" };
            try
            {
                // Subfolders are seeded only when the folder has none at all; if it already holds
                // just picture, video is not added.
                if (Directory.GetDirectories(resourcePath).Length == 0)
                {
                    foreach (string folder in resourcesLevelFolder)
                    {
                        string subPath = Path.Combine(resourcePath, folder);
                        Directory.CreateDirectory(subPath);
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }

        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
    }
}
