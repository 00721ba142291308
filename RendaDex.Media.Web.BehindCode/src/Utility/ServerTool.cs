using System;
using System.Web;
using System.IO;
using RendaDex.Media.Serialization;
using System.Threading;
using System.Web.Caching;
using NLog;
namespace RendaDex.Media.Web.BehindCode.Utility
{
    public static class ServerTool
    {
        private static object hashLock = new object();

        private static NLog.ILogger nlog = NLog.LogManager.GetCurrentClassLogger();

        public static void ProcessCachedFile(string path, HttpRequest request, HttpResponse response, string contentType, bool emptyWhen404)
        {
            CachePool.Instance.ProcessCachedFile(path, request, response, contentType, emptyWhen404);
        }
        public static void ProcessCachedFile(string path, HttpRequest request, HttpResponse response, string contentType)
        {
            CachePool.Instance.ProcessCachedFile(path, request, response, contentType, false);
        }
        public static string GetOrBuildFileHash(string file)
        {
            //因为多线程的问题，哈希值要单独一个文件保存
            string hash = string.Empty;
            string hashFile = file + ".hash";
            if (File.Exists(hashFile))
            {
                hash = File.ReadAllText(hashFile);
            }
            // A blank or missing hash file leads into the loop below. The loop retries every 50
            // ms, waiting before the first attempt too, until the hash helper gives a non-empty
            // string.
            hash = hash.Trim();
            while (true)
            {
                if (!string.IsNullOrEmpty(hash))
                {
                    break;
                }
                Thread.Sleep(50);
                hash = FileHashHelper.GetHash(file);
            }
            // The existence check and the write both sit under hashLock, so threads of this
            // process write the hash file at most once between them.
            lock (hashLock) if (!File.Exists(hashFile))
            {
                //Ntfs目录，并发可能会报错！
                //有多个线程可能执行到这里，这里只会有一次创建成功，其它的会抛出异常，要注意捕获
                File.AppendAllText(hashFile, hash);
            }
            return hash;
        }

    }
}
