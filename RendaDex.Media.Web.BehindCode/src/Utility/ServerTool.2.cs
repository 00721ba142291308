/*
 * Static entry points. The two ProcessCachedFile overloads pass straight to the CachePool
 * singleton, and the shorter one answers 404 for missing files. GetOrBuildFileHash returns a
 * file's hash, kept in a ".hash" file beside it so later calls skip hashing.
 */
using System;
using System.IO;
using System.Web;
using NLog;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public static class ServerTool
    {
        #region 文件缓存服务器静态方法
        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="path">文件相对路径</param>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <param name="contentType"></param>
        /// <param name="emptyWhen404">文件不存在时返回空内容(14-9-24新增，因为节目不存在或文件无法获取时延迟严重。系统可强制播放默认节目来解决之前的问题)</param>
        public static void ProcessCachedFile(string path, HttpRequest request, HttpResponse response, string contentType,bool emptyWhen404)
        {
            CachePool.Instance.ProcessCachedFile(path, request, response, contentType,emptyWhen404);
        }

        public static void ProcessCachedFile(string path, HttpRequest request, HttpResponse response, string contentType)
        {
            CachePool.Instance.ProcessCachedFile(path, request, response, contentType,false);
        }
        #endregion 

        private static object hashLock = new object();

        /// <summary>
        /// 获取文件HASH值，使用文件缓存服务器Web API判断文件是否已缓存而无需提供文件路径
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetOrBuildFileHash(String file)
        {
            string hash = string.Empty;
            string path = file + ".hash";
            if (File.Exists(path))
            {
                hash = File.ReadAllText(path);
            }
            // Whitespace-only content is treated the same as having no hash file.
            hash = hash.Trim();
            // Each pass waits 50 ms before hashing, so a file without a stored hash costs at least
            // that. The loop ends only once FileHashHelper.GetHash gives a non-empty value.
            while (true)
            {
                if (!string.IsNullOrEmpty(hash))
                {
                    //已经生成过则退出
                    break;
                }
                //否则等待并重新计算
                System.Threading.Thread.Sleep(50);
                //重新计算
                hash = FileHashHelper.GetHash(file);
            }
            // The lock covers this process only. The hash file is written when it is absent, and
            // an existing one is left as it is.
            lock (hashLock) if (!File.Exists(path))
            {
                //如果没有保存这个文件就保存起来，并返回
                File.AppendAllText(path, hash);
            }
            return hash;

        }

        private static ILogger nlog = LogManager.GetCurrentClassLogger();

    }
}
