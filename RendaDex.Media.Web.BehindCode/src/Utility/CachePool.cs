/*
 * Serves files from disk through one shared instance that keeps each file's bytes, ETag and
 * Last-Modified in ASP.NET Application state, keyed by the physical path. A request enters
 * ProcessCachedFile, which asks GetCachedFile for the entry. GetCachedFile reuses the stored entry
 * unless IsStale finds that the file appeared, vanished or got a new ETag; in those cases it
 * rebuilds the entry under Application.Lock. The response is then one of: 404 or an empty body for
 * a missing file, 304 for a matching If-None-Match, 206 for an honoured Range, or the whole
 * content.
 */
using NLog;
using System;
using System.IO;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 缓存文件，提供文件的缓存
    /// </summary>
    internal class CachePool
    {

        /// <summary>
        /// 唯一构造函数
        /// </summary>
        private CachePool()
        {
        }
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        private static CachePool cachePool = null;
        private static object lockObject = new object();

        /// <summary>
        /// 获取对象的唯一实例
        /// </summary>
        public static CachePool Instance
        {
            // The outer null check skips the lock once the instance exists; the inner one stops
            // two threads that both saw null from each creating an instance.
            get
            {
                if (null == cachePool)
                {
                    lock (lockObject)
                    {
                        if (null == cachePool)
                            cachePool = new CachePool();
                    }
                }

                return cachePool;
            }
        }
        /// <summary>
        /// Joins the last-write time and creation time (both as Windows file times) and the length
        /// as lowercase hex, then wraps the result in double quotes; a 255-byte file gives a tag
        /// ending in "-ff".
        /// </summary>
        private string BuildETag(string path)
        {
            var fileInfo = new FileInfo(path);
            var etag = string.Format("{0:x}-{1:x}-{2:x}",
                                    fileInfo.LastWriteTimeUtc.ToFileTime(),
                                    fileInfo.CreationTimeUtc.ToFileTime(),
                                    fileInfo.Length);
            return "\"" + etag + "\"";
        }
        /// <summary>
        /// An empty entry means the file was missing, so it turns stale as soon as the file exists.
        /// A full entry is stale when the file is gone or its ETag has changed. An IOException
        /// counts as stale, which forces a rebuild.
        /// </summary>
        private bool IsStale(CachedFileItem item, string path)
        {
            try
            {
                if (item.IsEmpty)
                    return File.Exists(path);
                return !File.Exists(path) || item.ETag != BuildETag(path);
            }
            catch (IOException)
            {
                return true;
            }
        }
        private CachedFileItem GetCachedFile(string path)
        {
            var item = HttpContext.Current.Application.Get(path) as CachedFileItem;
            if (null == item || IsStale(item, path))
            {
                try
                {
                    HttpContext.Current.Application.Lock();
                    // Read again under the lock, since another request may have rebuilt the entry
                    // between the first check and Lock.
                    item = HttpContext.Current.Application.Get(path) as CachedFileItem;
                    if (null != item && !IsStale(item, path))
                        return item;

                    // A missing file is still stored, as an entry with IsEmpty left true and no
                    // content, so later requests treat it as not found until the file appears.
                    item = new CachedFileItem();
                    if (File.Exists(path))
                    {
                        item.ETag = BuildETag(path);
                        item.LastModified = File.GetLastWriteTimeUtc(path).ToString("r");
                        // The whole file stays in memory for as long as the entry remains in
                        // Application state.
                        item.Content = File.ReadAllBytes(path);
                        item.IsEmpty = false;
                    }

                    HttpContext.Current.Application.Set(path, item);
                }
                catch (Exception ex)
                {
                    // Any failure is logged and gives null, which ProcessCachedFile answers like a
                    // missing file.
                    nlog.Error(ex);
                    return null;
                }
                finally
                {
                    HttpContext.Current.Application.UnLock();
                }
            }
            return item;
        }
        /// <summary>
        /// 处理一个来自浏览器的请求, 此请求可以是一个文件的请求
        /// </summary>
        /// <param name="path">文件在服务器上的实际路径</param>
        /// <param name="request">当前请求的HttpRequest</param>
        /// <param name="response">当前请求的 HttpResponse </param>
        public void ProcessCachedFile(string path, HttpRequest request, HttpResponse response, string contentType, bool emptyWhen404)
        {
            var cachedFile = GetCachedFile(path);
            if (null == cachedFile || cachedFile.IsEmpty)
            {
                if (emptyWhen404)
                    response.Write(string.Empty);
                else
                    response.StatusCode = 404;

                return;
            }

            response.AppendHeader("Accept-Ranges", "bytes"); //必须：支持断点续传
            response.AppendHeader("ETag", cachedFile.ETag); //必须：标示文件的唯一
            response.AppendHeader("Last-Modified", cachedFile.LastModified);

            // 是否为最新文件
            string clientETag = request.Headers.Get("If-None-Match");
            if (cachedFile.ETag == clientETag)
            {
                response.StatusCode = 304;                          //304:NotModified
                return;
            }

            int startIndex = 0;
            int endIndex = cachedFile.Content.Length - 1;

            string range = request.Headers.Get("Range");
            if (!string.IsNullOrEmpty(range))
            {
                string ifRange = request.Headers.Get("If-Range");
                // A Range is honoured only when If-Range carries exactly this ETag; otherwise the
                // full content goes out with the default status.
                if (ifRange == cachedFile.ETag)
                {
                    ParseRange(range, ref startIndex, ref endIndex);

                    response.StatusCode = 206;
                    response.AppendHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", startIndex, endIndex, cachedFile.Content.Length));
                }
            }

            response.ContentType = contentType;
            // 开始输出
            while (startIndex <= endIndex)
            {
                // Writes in 512-byte pieces: 1000 bytes go out as 512, then 488.
                int size = 512;
                var leftByteSize = (endIndex - startIndex + 1);
                if (leftByteSize < size)
                    size = leftByteSize;

                response.OutputStream.Write(cachedFile.Content, startIndex, size);
                startIndex += size;
            }
        }
        /// <summary>
        /// Puts the two numbers of "bytes=a-b" into the indexes. "bytes=100-" sets only the start
        /// and leaves the end at the last byte; text without '-' changes nothing.
        /// </summary>
        private void ParseRange(string range, ref int startIndex, ref int endIndex)
        {
            range = range.ToLower();
            range = range.Replace("bytes=", "");

            string[] arr = range.Split('-');
            if (arr.Length >= 2)
            {
                startIndex = Convert.ToInt32(arr[0]);
                if (!string.IsNullOrEmpty(arr[1]))
                    endIndex = Convert.ToInt32(arr[1]);
            }
        }

        /// <summary>
        /// One cached file; IsEmpty starts true and is cleared only after ETag, LastModified and
        /// Content are filled.
        /// </summary>
        private class CachedFileItem
        {
            private string eTag;
            private string lastModified;
            private byte[] content;
            public string ETag
            {
                get { return eTag; }
                set { eTag = value; }
            }
            public string LastModified
            {
                get { return lastModified; }
                set { lastModified = value; }
            }
            public byte[] Content
            {
                get
                {
                    return content;
                }
                set
                {
                    content = value;
                }
            }
            public bool IsEmpty
            {
                get { return isEmpty; }
                set { isEmpty = value; }
            }
            private bool isEmpty = true;
        }
    }
}
