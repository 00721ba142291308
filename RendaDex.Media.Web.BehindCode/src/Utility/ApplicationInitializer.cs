/*
 * Prepares the application's folders. After ServerConfiguration.Check runs on the configured
 * server settings, each configured system path is mapped to a physical directory and created if
 * missing. The resources folder is then seeded with picture and video subfolders. Both steps map
 * paths through HttpContext.Current and log failures instead of throwing.
 */
using NLog;
using RendaDex.Media.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public static class ApplicationInitializer
    {
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        public static void Initialize()
        {
            ServerConfiguration.Check(WebConfiguration.ServerCfg);
            // 初始化应用程序需要的基本路径
            InitializeBasePath();

            // 确保保存资源文件夹，和 picture、video 两个文件夹存在
            InitializeResourcePath();
        }

        public static void InitializeBasePath()
        {
            var systemPaths = SystemPathConfiguration.GetPaths();
            foreach (var sysPath in systemPaths)
            {
                // Each path is tried on its own, so one that cannot be mapped or created is logged
                // and the rest are still processed.
                try
                {
                    var path = HttpContext.Current.Server.MapPath(sysPath);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                }
            }
        }

        public static void InitializeResourcePath()
        {
            var resourcePath = HttpContext.Current.Server.MapPath(SystemPathConfiguration.GetByName("resources"));
            var subFolder = new List<string> { "picture", "video" };
            try
            {
                // GetDirectories throws when the resources folder itself does not exist, and that
                // error is only logged.
                var folders = Directory.GetDirectories(resourcePath);
                // Subfolders are created only when the folder has no subdirectories at all. If
                // only picture exists, video is not added.
                if (folders.Length == 0)
                {
                    foreach (var folder in subFolder)
                    {
                        var pictureFolder = Path.Combine(resourcePath, folder);
                        Directory.CreateDirectory(pictureFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
    }
}
