/*
 * Answers plain-text HTTP requests for file and cache-server information, choosing a handler by
 * the trimmed "action" request parameter. Each handler reads its own request parameters and writes
 * text, numbers or raw bytes to the response, or sets status 404. Paths taken from "src" or "dir"
 * are mapped to physical paths and checked with File.Exists or Directory.Exists. The length, hash,
 * content and listing handlers also check them with SecurityTool.CheckSecurityPath before reading.
 * GetContent streams a file from a client-chosen offset so an interrupted download can be resumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class DownloadFileResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        /// Fixed key "downloadFile" that this responder exposes through IResponder.
        /// </summary>
        public string ID
        {
            get { return "downloadFile"; }
        }

        /// <summary>
        /// Nothing to set up; all work happens in Process, which reads the current HttpContext
        /// directly.
        /// </summary>
        public override void Prepare()
        {
        }
        #endregion

        /// <summary>
        /// 缓冲区大小:128kB
        /// </summary>
        private const int BLOACKSIZE = 131072;

        /// <summary>
        /// Dispatch matches action names exactly and case-sensitively, so "Content" or an absent
        /// action matches no case and the response stays empty with the default status.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            //从请求获取的action的参数值
            string func = request.Params.Get("action");
            // Only trimmed when present; a null string is legal in a C# switch and simply falls
            // through every case.
            if (func != null)
                func = func.Trim();
            switch (func)
            {
                //getdocresourceids
                case "getdocresourceids":
                    GetdocResourceIDs(request, response);
                    break;
                case "cacheserverinfo":
                    GetCacheserverinfo(request, response);
                    break;
                case "getresourceserver":
                    GetResourceServer(request, response);
                    break;
                //content
                case "hash":
                    GetHash(request, response);
                    break;
                case "content":
                    GetContent(request, response);
                    break;
                case "404":
                    Is404(request, response);
                    break;
                //files
                case "list":
                    List(request, response);
                    break;
                case "length":
                    GetLength(request, response);
                    break;
                case "files":
                    GetFiles(request, response);
                    break;
                case "directorys":
                    GetDirectories(request, response);
                    break;
            }
        }

        /// <summary>
        /// Lowercases src and appends ".convert" if missing, then looks up resources by that folder
        /// name. For example "Docs/A.PPT" becomes "docs/a.ppt.convert". An empty src or no matching
        /// resources is only logged and produces an empty body.
        /// </summary>
        private void GetdocResourceIDs(HttpRequest request, HttpResponse response)
        {
            string src = request.Params.Get("src");
            string s1 = "src=" + src;
            if (string.IsNullOrEmpty(src))
            {
                nlog.Info(s1);
                return;
            }
            src = src.ToLower();
            if(!src.EndsWith(".convert")){
                src += ".convert";
            }
            ResourceService service = (ResourceService)ServiceManager.GetByType(typeof(ResourceService));
            List<ResourceModel> modes = service.FindByFolderName(src);
            if (modes.Count == 0)
            {
                nlog.Info("modes.Count == 0");
                return;
            }
            nlog.Info("modes.Count == " + modes.Count);
            System.Text.StringBuilder sb=new StringBuilder();
            foreach(ResourceModel item in modes)
            {
                // Each record is "id,path" with the path lowercased and every line ending in "\n",
                // so the body has a trailing newline.
                sb.AppendFormat("{0},{1}\n", item.Id, item.Path.ToLower());
            }
            response.Write(sb.ToString());
        }

        /// <summary>
        /// Writes the cache server for csid as "ip:port". The device ID is read only for logging.
        /// csid must be a decimal integer, otherwise long.Parse throws out of this method.
        /// </summary>
        private void GetCacheserverinfo(HttpRequest request, HttpResponse response)
        {
            string csid = request.Params.Get("csid");
            string did = request.Params.Get("deveviceID");
            if(string.IsNullOrEmpty(csid))
            {
                response.Write("csid is empty!");
                return;
            }
            long id = long.Parse(csid);
            nlog.Info("{0} => {1}",csid,did);
            CacheServerService service = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
            CacheServerModel model = service.TryGetByID(id);
            // An unknown ID is only logged, so the caller receives an empty body.
            if (null == model)
            {
                nlog.Info("未找到缓存服务器记录=>{0}",csid);
                return;
            }
            response.Write(string.Format("{0}:{1}",model.Ip,model.Port));
        }

        /// <summary>
        /// 优先使用deviceID指定的缓存服务器,如果未找到,则使用配置文件里面的缓存服务器
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetResourceServer(HttpRequest request, HttpResponse response)
        {
            // cl is a semicolon-separated list of server URLs the client wants excluded. A null cl
            // becomes [""], which excludes only an empty candidate; "a;b" becomes ["a","b"].
            string did = request.Params.Get("deviceID");
            string sIgnoreIP = request.Params.Get("cl");
            string[] ignoreIPs = (sIgnoreIP ?? "").Split(';');
            string ip = "";
            if (string.IsNullOrEmpty(did))
            {
                response.Write("deviceId is empty!");
                return;
            }
            //player
            PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            // The player's "cacheserver" attribute holds a cache server ID, which must parse as a
            // long.
            PlayerAttributeModel playerAttr = playerService.FindAttributeByDidAndName(did, "cacheserver");
            if (null != playerAttr&&!string.IsNullOrEmpty(playerAttr.Value))
            {
                string sid = playerAttr.Value;
                long id = long.Parse(sid);
                CacheServerService css = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
                CacheServerModel server=css.TryGetByID(id);
                if (null != server)
                {
                    string s = string.Format("http://{0}:{1}",server.Ip,server.Port);
                    if(!InStringList(s,ignoreIPs))
                        ip = s;
                }
            }

            // Falls back to the configured cache server when the player has none, the ID is
            // unknown, or its URL was excluded. If the configured server is excluded too, an empty
            // string is written.
            if (string.IsNullOrEmpty(ip))
            {
                string s = WebConfiguration.CacheServer;
                if (!InStringList(s, ignoreIPs))
                    ip = s;
            }
            response.Write(ip);
        }

        /// <summary>
        /// Linear ordinal equality test; an empty list returns false.
        /// </summary>
        private bool InStringList(string str, string[] strList)
        {
            foreach (string item in strList)
            {
                if (item == str)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the text "True" when the file is missing and "False" when it exists. A null src
        /// also writes "True". Only existence is tested here.
        /// </summary>
        private void Is404(HttpRequest request, HttpResponse response)
        {
            string src = request.Params.Get("src");
            if (null == src)
            {
                nlog.Error("DownloadFileResponder=>Is404,src=null");
                response.Write(true);
                return;
            }
            src = request.MapPath(src);
            response.Write(!File.Exists(src));
            return;
        }

        /// <summary>
        /// Writes the file size in bytes as decimal text, or sets 404 with an empty body.
        /// </summary>
        private void GetLength(HttpRequest request, HttpResponse response)
        {
            string src = request.Params.Get("src");
            src = request.MapPath(src);
            if (File.Exists(src) && SecurityTool.CheckSecurityPath(src))
            {
                FileInfo fi = new FileInfo(src);
                response.Write(fi.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// Writes whatever string ServerTool.GetOrBuildFileHash returns for the file, or sets 404.
        /// </summary>
        private void GetHash(HttpRequest request, HttpResponse response)
        {
            string src = request.Params.Get("src");
            src = request.MapPath(src);
            if (File.Exists(src) && SecurityTool.CheckSecurityPath(src))
            {
                string hash = ServerTool.GetOrBuildFileHash(src);
                response.Write(hash);
            }
            else
            {
                response.StatusCode = 404;
            }
        }
        #region 下载文件

        /// <summary>
        /// 获取某段二进制数据到客户端,支持断点续传,支持文件共享读取.在此方法中每次向客户端输出的数据大小为128KB.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetContent(HttpRequest request, HttpResponse response)
        {
            // The client passes offset as the number of bytes it already holds and receives the
            // rest of the file. For example, a 300000-byte file with offset 100000 gets
            // Content-Length 200000, sent as reads of 131072 and then 68928 bytes. The loop ends
            // when span reaches 300000.
            string src = request.Params.Get("src");
            src = request.MapPath(src);
            if (!File.Exists(src) || !SecurityTool.CheckSecurityPath(src))
            {
                response.StatusCode = 404;
                return;
            }
            long offset = 0;
            long totalLength = 0;

            //从请求获取的offset的参数值
            string s = request.Params.Get("offset");
            // When parsing fails, TryParse sets offset to 0, so a malformed value sends the whole
            // file.
            if (!string.IsNullOrEmpty(s)) long.TryParse(s, out offset);

            //文件大小
            FileInfo fi = new FileInfo(src);
            totalLength = fi.Length;
            //check
            if (offset > fi.Length)
            {
                response.StatusCode = 404;
                return;
            }
            response.CacheControl = "private";
            response.ContentType = "application/octet-stream";
            response.AddHeader("Accept-Ranges", "bytes");
            response.AddHeader("Content-Length", (fi.Length - offset).ToString());
            response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}", src));

            // Each chunk is written and flushed to the client before Clear runs. Clear therefore
            // discards only an already-sent buffer, and memory use stays at one 128 KB block.
            response.BufferOutput = true;
            byte[] buffer = new byte[BLOACKSIZE];
            // span is the absolute file position. It is compared against the length read before
            // the stream opened, and it advances only after a chunk is written successfully.
            long span = offset;
            try
            {
                using (FileStream fileStream = new FileStream(src, FileMode.Open, FileAccess.Read))
                {
                    fileStream.Seek(span, SeekOrigin.Begin);
                    //client disconnect will cause except
                    int length = 0;
                    while (span < totalLength)
                    {
                        // Read may return fewer bytes than requested; only the returned count is
                        // written and added to span.
                        length = fileStream.Read(buffer, 0, BLOACKSIZE);
                        if (length > 0)
                        {
                            try
                            {
                                response.OutputStream.Write(buffer, 0, length);
                                response.OutputStream.Flush();
                                response.Flush();
                                response.Clear();
                                span += length;
                            }
                            catch (IOException ioe)
                            {
                                nlog.Error(ioe);
                                return;
                            }
                            catch (HttpException he)
                            {
                                nlog.Error(he);
                                return;
                            }
                            catch (Exception ex)
                            {
                                nlog.Error(ex);
                                // A failed write ends the download; the client resumes from its
                                // offset.
                                return;
                            }
                        }
                        else
                        {
                            // Read returned 0 before span reached the recorded length, so the file
                            // ended early; streaming stops quietly.
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures opening or seeking the file are logged and not rethrown. The headers
                // set above have already been added to the response.
                nlog.Error(ex);
            }
        }
        /// <summary>
        /// Lists every file under dir, recursively, as a site-relative path. Names ending in
        /// ".hash", ".preview.flv" or ".preview.jpg" are skipped, regardless of case.
        /// </summary>
        private void List(HttpRequest request, HttpResponse response)
        {
            string root = request.MapPath("/");
            string sDir = request.Params.Get("dir");
            string dir = request.MapPath(sDir);
            if(!Directory.Exists(dir)||!SecurityTool.CheckSecurityPath(dir))
            {
                response.StatusCode = 404;
                return;
            }
            string[] ss = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);

            List<string> strs=new List<string>();
            foreach(string item in ss)
            {
                //特殊文件过滤
                if(item.ToLower().EndsWith(".hash") || item.ToLower().EndsWith(".preview.flv") || item.ToLower().EndsWith(".preview.jpg"))
                {
                    continue;
                }
                // The mapped site root is removed, backslashes become slashes and a leading slash
                // is added. For example, with root "C:\site\", the file "C:\site\media\a.mp4"
                // becomes "/media/a.mp4".
                string str = "/"+item.Replace(root, "").Replace("\\", "/");
                strs.Add(str);
            }
            // Lines are joined by "\n" without a trailing newline. An empty directory gives an
            // empty body with the default status.
            string s = string.Join("\n", strs.ToArray());
            response.Write(s);
        }
        /// <summary>
        /// Same output and filtering as List, but only for files directly inside dir.
        /// </summary>
        private void GetFiles(HttpRequest request, HttpResponse response)
        {
            string root = request.MapPath("/");
            string sDir = request.Params.Get("dir");
            string dir = request.MapPath(sDir);
            if (!Directory.Exists(dir) || !SecurityTool.CheckSecurityPath(dir))
            {
                response.StatusCode = 404;
                return;
            }
            string[] ss = Directory.GetFiles(dir, "*", SearchOption.TopDirectoryOnly);
            List<string> strs = new List<string>();
            foreach (string item in ss)
            {
                //特殊文件过滤
                if (item.ToLower().EndsWith(".hash") || item.ToLower().EndsWith(".preview.flv") || item.ToLower().EndsWith(".preview.jpg"))
                {
                    continue;
                }
                string str = "/" + item.Replace(root, "").Replace("\\", "/");
                strs.Add(str);
            }
            string s = string.Join("\n", strs.ToArray());
            response.Write(s);
        }
        /// <summary>
        /// Lists the immediate subdirectories of dir in the same site-relative form as List.
        /// </summary>
        private void GetDirectories(HttpRequest request, HttpResponse response)
        {
            string root = request.MapPath("/");
            string sDir = request.Params.Get("dir");

            
            string dir = request.MapPath(sDir);
            if (!Directory.Exists(dir) || !SecurityTool.CheckSecurityPath(dir))
            {
                response.StatusCode = 404;
                return;
            }
            string[] ss = Directory.GetDirectories(dir, "*", SearchOption.TopDirectoryOnly);
            List<string> strs = new List<string>();
            foreach (string item in ss)
            {
                //特殊文件过滤
                if (item.ToLower().EndsWith(".hash") || item.ToLower().EndsWith(".preview.flv") || item.ToLower().EndsWith(".preview.jpg"))
                {
                    continue;
                }
                string str = "/" + item.Replace(root, "").Replace("\\", "/");
                strs.Add(str);
            }
            string s = string.Join("\n", strs.ToArray());
            response.Write(s);
        }

        #endregion
    }
}
