using System;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using NLog;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// Provides support for fast loading files as c# objects
    /// </summary>
    internal class CachePool
    {
        #region private fields
        private static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        private class CachedFileItem
        {
            private string eTag = null;
            public string ETag
            {
                get { return eTag; }
                set { eTag = value; }
            }

            private string lastModified = null;
            public string LastModified
            {
                get { return lastModified; }
                set { lastModified = value; }
            }

            private byte[] content = null;
            public byte[] Content
            {
                get { return content; }
                set { content = value; }
            }

            private bool isEmpty = true;
            /// <summary>
            /// 获取或设置缓存的文件数据是否表示空数据(即要缓存的文件不存在或访问时发生异常)
            /// </summary>
            public bool IsEmpty
            {
                get { return isEmpty; }
                set { isEmpty = value; }
            }
        }

        #region lightweight singleton
        /// <summary>
        /// Implementation of singleton pattern with double lock check
        /// </summary>
        private static CachePool cachePool = null;
        private static object lockObject = new object();

        private CachePool()
        { }


        public static CachePool Instance
        {
            get
            {
                if (cachePool == null)
                {
                    lock (lockObject)
                    {
                        if (cachePool == null)
                            cachePool = new CachePool();
                    }
                }

                return cachePool;
            }
        }
        #endregion

        /// <summary>
        /// 根据文件物理路径构建一个ETag
        /// </summary>
        /// <param name="path">文件的物理路径</param>
        private string BuildETag(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            string etag = string.Format("{0:x}-{1:x}-{2:x}",
                fileInfo.LastWriteTimeUtc.ToFileTime(),
                fileInfo.CreationTimeUtc.ToFileTime(), fileInfo.Length);
            return "\"" + etag + "\"";
        }

        private bool IsStale(CachedFileItem cachedItem, string path)
        {
            try
            {
                if (cachedItem.IsEmpty)
                    return File.Exists(path);
                return !File.Exists(path) || cachedItem.ETag != BuildETag(path);
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Get the target file from cache (cache it if necessary)
        /// </summary>
        /// <param name="path">Target file physical path</param>
        private CachedFileItem GetCachedFile(string path)
        {
            CachedFileItem cachedItem = HttpContext.Current.Application.Get(path) as CachedFileItem;

            if (cachedItem == null || IsStale(cachedItem, path))
            {
                try
                {
                    HttpContext.Current.Application.Lock();
                    cachedItem = HttpContext.Current.Application.Get(path) as CachedFileItem;
                    if (cachedItem != null && !IsStale(cachedItem, path))
                        return cachedItem;

                    cachedItem = new CachedFileItem();
                    if (File.Exists(path))
                    {
                        cachedItem.ETag = BuildETag(path);
                        cachedItem.LastModified = File.GetLastWriteTimeUtc(path).ToString("r");
                        cachedItem.Content = File.ReadAllBytes(path);
                        cachedItem.IsEmpty = false;
                    }

                    HttpContext.Current.Application.Set(path, cachedItem);
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                    return null;   //返回null将导致返回"404 NOT FOUND"
                }
                finally
                {
                    HttpContext.Current.Application.UnLock();
                }
            }

            return cachedItem;
        }

        /// <summary>
        /// Perform necessary features and write the cached file to response to make the browser show the file as we like
        /// </summary>
        /// <param name="path">Target file physical path</param>
        /// <param name="request">Current HttpRequest</param>
        /// <param name="response">Current HttpResponse</param>
        /// <param name="contentType">The contentType used to set HttpResponse.ContentType</param>
        /// <param name="emptyWhen404">Whether write empty content instead of "404 NOT FOUND" if the content is empty</param>
        public void ProcessCachedFile(string path, HttpRequest request, HttpResponse response, string contentType, bool emptyWhen404)
        {
            CachedFileItem cachedItem = GetCachedFile(path);
            if (cachedItem == null || cachedItem.IsEmpty)   //如果为null或是“空数据对象”则
            {
                if (emptyWhen404)
                    response.Write(string.Empty);
                else
                    response.StatusCode = 404;
                return;
            }

            //response initialization (configure caching and add support for resuming can be done here)
            response.AppendHeader("Accept-Ranges", "bytes");        //声明支持断点续传
            response.AppendHeader("ETag", cachedItem.ETag);
            response.AppendHeader("Last-Modified", cachedItem.LastModified);

            //parse request and modify response for the actual type of request
            //supported requests type:
            //        * normal request with other headers tested
            //        * resumed request with Range (Can be applied for multi-segment request but will ignored Range header)
            //        * normal request with .ts bytestream sending
            //        * normal request with cache enabled (status code 304 will return when suitable so read operation on the client side can be abandoned)
            string ifNoneMatch = request.Headers.Get("If-None-Match");
            if (cachedItem.ETag == ifNoneMatch)
            {
                //在客户本地副本与服务端最新文件相同的情况下不重新从服务器端获取文件
                response.StatusCode = 304;
            }
            else
            {
                //在正常读取服务器文件的情况下支持断点续传
                int startIndex = 0;
                int endIndex = cachedItem.Content.Length - 1;
                string rangeStr = request.Headers.Get("Range");
                if (!string.IsNullOrEmpty(rangeStr))
                {
                    string ifRange = request.Headers.Get("If-Range");
                    if (ifRange == cachedItem.ETag)
                    {
                        ParseRange(rangeStr, ref startIndex, ref endIndex);
                        response.StatusCode = 206;
                        response.AppendHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", startIndex, endIndex, cachedItem.Content.Length));
                    }
                }

                response.ContentType = contentType;
                //开始读数据
                while (!(startIndex > endIndex))
                {
                    int bufferSize = 512;
                    int remainCount = endIndex - startIndex + 1;
                    if (remainCount < bufferSize)
                        bufferSize = remainCount;
                    response.OutputStream.Write(cachedItem.Content, startIndex, bufferSize);
                    startIndex += bufferSize;
                }
            }
        }

        private void ParseRange(string range, ref int startIndex, ref int endIndex)
        {
            range = range.ToLower();
            range = range.Replace("bytes=", "");
            string[] seg = range.Split('-');
            if (seg.Length >= 2)
            {
                startIndex = Convert.ToInt32(seg[0]);
                if (!string.IsNullOrEmpty(seg[1]))
                    endIndex = Convert.ToInt32(seg[1]);
            }
        }
    }
}
