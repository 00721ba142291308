/*
 * Streams the raw body of an HTTP request into a fixed file on disk and answers "true".
 * ProcessRequest takes the HttpWorkerRequest from the context and first writes the part of the
 * body that was preloaded. It then reads the rest in chunks of up to 8192 bytes until
 * Content-Length bytes are in, the whole body was preloaded or the client disconnects. The nested
 * RequestStream holds a multipart parser: its ContentType setter derives the boundary markers, and
 * Write appends bytes to the same fixed file. Its Process method walks a buffered copy of the body
 * through a small state machine, takes out one file part and copies it under RemotePath.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using NLog;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Constant;


namespace RendaDex.Media.Web.BehindCode.Handlers
{
    /// <summary>
    /// 上传配置文件
    /// </summary>
    public class UploadHandler : IHttpHandler
    {
        /// <summary>
        /// ASP.NET may reuse one instance for many requests; the handler keeps no per-request
        /// fields, only the static logger.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 处理HTTP请求
        /// </summary>
        /// <param name="context">HttpContext</param>
        public void ProcessRequest(HttpContext context)
        {
            IServiceProvider provider = (IServiceProvider)context;
            // The worker request gives access to the raw entity body in pieces, which the loop
            // below reads.
            HttpWorkerRequest wr = (HttpWorkerRequest)provider.GetService(typeof(HttpWorkerRequest));

            // Create truncates any earlier file, so no tail of an earlier upload remains.
            FileStream myStream = new FileStream(@"D:\abc",
              FileMode.Create, FileAccess.Write);
            //存储Http请求实体体的起始字节
            //由请求体读取已读取的字节数。
            int totalBytes = 0;
            //从请求内容中读取预加载的字节
            byte[] bytes = wr.GetPreloadedEntityBody() ?? new byte[0];
            // Preloaded bytes are what the server received before the handler ran; the
            // null-coalescing fallback lets a missing preload count as zero bytes.
            myStream.Write(bytes, 0, bytes.Length);
            // 请求实体体的总字节数
            long contentLength = long.Parse(
                wr.GetKnownRequestHeader(HttpWorkerRequest.HeaderContentLength));
            // contentLength comes from Content-Length, and long.Parse throws if that header is
            // missing. Counting starts at the preloaded length; the loop below reads only when the
            // body was not fully preloaded and stops early if the client disconnects.
            totalBytes = bytes.Length;
            //声明缓冲的大小
            byte[] buffer = new byte[8192];
            //在请求传输到服务器时，循环以获取请求实体体。此循环读取已接收到的那部分实体的数据，
            //一直读到totalBytes 等于contentLength为止。
            while ((wr.IsClientConnected()) &&
                (!wr.IsEntireEntityBodyIsPreloaded()) && (totalBytes < contentLength))
            {
                //初始化缓冲的长度
                int bytesLength = 8192;
                //如果剩余字节小于 ApplicationBufferSize，则将 bytesLength设置为剩余字节。
                int disBytes = (int)(contentLength - totalBytes);
                // Caps the last read at the bytes still due, e.g. Content-Length 20000 with
                // nothing preloaded reads 8192, then 8192, then 3616.
                if (disBytes < bytesLength)
                {
                    bytesLength = disBytes;
                }
                //读取请求实体体的下一个部分，并加载它。
                int bytesr = wr.ReadEntityBody(buffer, bytesLength);
                //处理buffer数据，用户可对数据进行其他处理
                myStream.Write(buffer, 0, bytesr);
                // Adds the count actually returned, because ReadEntityBody may return fewer bytes
                // than asked.
                totalBytes += bytesr;
            }
            // Closing flushes the written bytes to disk before the reply is sent.
            myStream.Close();
            // The reply is "true" whenever no exception occurred, whichever condition ended the
            // loop.
            HttpContext.Current.Response.Write("true");
        }

        #region 非异步

        /// <summary>
        /// 请求流
        /// </summary>
        private class RequestStream
        {
            /// <summary>
            /// 标记
            /// </summary>
            private enum Flag
            {
                /// <summary>
                /// 初始
                /// </summary>
                None,
                /// <summary>
                /// 发现分隔符
                /// </summary>
                BoundaryFound,
                /// <summary>
                /// 发现文件名
                /// </summary>
                FileNameFound,
                /// <summary>
                /// 数据段
                /// </summary>
                DataSegment,
                /// <summary>
                /// 结束
                /// </summary>
                End
            }


            /// <summary>
            /// Temporary file the data part is copied into; the finally block in Process closes it
            /// if an exception leaves it open.
            /// </summary>
            FileStream fstream = null;
            /// <summary>
            /// Buffer holding the whole multipart body; Process reads header lines from it as text
            /// and then the file data by byte offset.
            /// </summary>
            MemoryStream mstream = new MemoryStream();
            string boundary;
            string endBoundary;
            string remotePath;

            public string ContentType
            {
                set
                {
                    // E.g. "multipart/form-data; boundary=abc" gives boundary "--abc" and
                    // endBoundary "--abc--"; the 9 skips the length of "boundary=".
                    int idx = value.IndexOf("boundary=");

                    boundary = "--" + value.Substring(idx + 9);
                    endBoundary = boundary + "--";
                }
            }

            public string RemotePath
            {
                // Stores the physical path, which Process joins with the client file name.
                set { remotePath = HttpContext.Current.Server.MapPath(value); }
            }

            /// <summary>
            /// 写buffer
            /// </summary>
            /// <param name="buffer"></param>
            /// <param name="offset"></param>
            /// <param name="count"></param>
            public void Write(byte[] buffer, int offset, int count)
            {
                // Each call opens, seeks to the end and closes again, so successive calls append;
                // OpenOrCreate keeps any earlier content.
                FileStream fs = new FileStream(@"D:\abc", FileMode.OpenOrCreate, FileAccess.Write);
                fs.Seek(0, SeekOrigin.End);
                fs.Write(buffer, offset, count);
                fs.Close();
            }
            /// <summary>
            /// 处理
            /// </summary>
            private void Process()
            {
                // State machine: None looks for a boundary line, BoundaryFound reads the part
                // header, FileNameFound waits for the blank line ending the headers, and
                // DataSegment copies the rest. bytesCount tracks how many bytes of mstream the
                // headers used.
                int idx;

                StreamReader reader = new StreamReader(mstream);
                string line = string.Empty;
                Flag flag = Flag.None;
                int idx2;
                string srvName = null;
                string cliName = null;

                bool loop = true;
                int bytesCount = 0; //读取文件流时的起始
                string tempPath = string.Empty;
                try
                {
                    while (loop)
                    {
                        switch (flag)
                        {
                            case Flag.None:

                                line = reader.ReadLine();
                                // Adds 2 for the CRLF that ReadLine strips; the offset stays
                                // correct only when every line ends in CRLF and each character is
                                // one byte.
                                bytesCount += line.Length + 2;
                                // Only an exact match counts, so the end boundary "--abc--" does
                                // not start a part.
                                if (line == boundary)
                                    flag = Flag.BoundaryFound;
                                break;
                            case Flag.BoundaryFound:

                                line = reader.ReadLine();
                                bytesCount += line.Length + 2;
                                if (line.StartsWith("Content-Disposition:"))
                                {
                                    // A part without a filename is an ordinary form field: its
                                    // blank line and value line are skipped, and the parser goes
                                    // back to looking for a boundary.
                                    idx = line.IndexOf("filename=\"");
                                    if (idx < 0)
                                    {
                                        line = reader.ReadLine();
                                        bytesCount += line.Length + 2;
                                        line = reader.ReadLine();
                                        bytesCount += line.Length + 2;
                                        flag = Flag.None;
                                        break;
                                    }
                                    idx2 = line.IndexOf("\"", idx + 10);
                                    // E.g. for `name="f"; filename="a.txt"`, the start is 10
                                    // characters past the match and idx2 is the closing quote,
                                    // giving "a.txt".
                                    cliName = line.Substring(idx + 10, idx2 - idx - 10);
                                    cliName = HttpContext.Current.Server.HtmlDecode(cliName);

                                    // Drops any directory part the client sent, e.g.
                                    // "C:\dir\a.txt" becomes "a.txt" on Windows.
                                    cliName = Path.GetFileName(cliName);


                                    //同一页面可能存在多个上传控件的情况，所以需要记录name的值的不同
                                    idx = line.IndexOf("name=\"");
                                    // IndexOf finds the first name=", which is the field name when
                                    // name comes before filename in the header.
                                    idx2 = line.IndexOf("\"", idx + 6);
                                    srvName = line.Substring(idx + 6, idx2 - idx - 6);

                                    flag = Flag.FileNameFound;
                                }

                                break;
                            case Flag.FileNameFound:

                                line = reader.ReadLine();
                                bytesCount += line.Length + 2;
                                // The empty line ends the part headers, so the file data starts at
                                // the current bytesCount.
                                if (line == string.Empty)
                                {
                                    string guidStr = Guid.NewGuid().ToString("D");
                                    // A new GUID gives each temporary file its own name.
                                    tempPath = HttpContext.Current.Server.MapPath("/opt/temp/" + guidStr);
                                    fstream = File.OpenWrite(tempPath); //该流可写，同时会互相排斥
                                    flag = Flag.DataSegment;
                                }
                                break;
                            case Flag.DataSegment:
                                byte[] fileBytes = new byte[1024 * 10];
                                int writeflag = 0;
                                // Seeks by bytesCount instead of using the stream position,
                                // because StreamReader reads ahead in blocks and leaves mstream's
                                // position past the lines it returned.
                                mstream.Seek(bytesCount, SeekOrigin.Begin);
                                // Copies everything after the headers, trailing boundary included,
                                // 1024 bytes at a time.
                                while ((writeflag = mstream.Read(fileBytes, 0, 1024)) > 0)
                                {
                                    fstream.Write(fileBytes, 0, writeflag);
                                }
                                // Ends after the first file part; later parts are not read.
                                loop = false;
                                break;
                            case Flag.End:

                                loop = false;
                                break;
                        }
                    }

                    fstream.Close();
                    fstream = null;

                    fstream = File.OpenRead(tempPath);
                    // Joins with a backslash, so the target is a Windows-style path under
                    // remotePath.
                    cliName = remotePath + "\\" + cliName;
                    FileStream fstream2 = File.OpenWrite(cliName);
                    // Drops the trailing end boundary and two more bytes, e.g. a 100-byte temp
                    // file with endBoundary "--abc--" yields 91 bytes copied.
                    long offset = fstream.Length - endBoundary.Length - 2; //要减去多余的
                    for (int i = 0; i < offset; ++i)
                    {
                        // Copies one byte at a time up to that offset.
                        fstream2.WriteByte((byte)fstream.ReadByte());
                    }
                    mstream.Close();
                    fstream2.Close();
                    fstream2 = null;
                    fstream.Close();
                    fstream = null;
                    // The temporary file is removed only on success; an exception goes to the
                    // empty catch and the file stays.
                    File.Delete(tempPath);
                }
                catch
                {

                }
                finally
                {
                    if (fstream != null)
                    {
                        fstream.Close();
                    }
                }
            }
        }
        #endregion
    }
}
