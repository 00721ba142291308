/*
 * Runs a polling loop that loads uploaded log files into the database. Start launches a thread
 * running Handle, which every 30 seconds walks WebConfiguration.PlayerLogPath depth-first through
 * handleSubFiles and passes each file to handleFile. A .sw file goes through InsertDB and is
 * renamed to .bak when the insert succeeds. A .bak file is deleted once it is older than
 * WebConfiguration.ExpireInterval hours. InsertDB picks the upload service from the name of the
 * file's grandparent directory and passes the parent directory name as the category.
 */
using System;
using System.IO;
using System.Text;
using RendaDex.Media.Service;
using System.Threading;
using NLog;
using System.Web;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Handlers
{
    public class UploadHandler : IHttpHandler
    {
        private Logger nlog = LogManager.GetCurrentClassLogger();
        private LogsService service = new LogsService();
        private FaceLogService faceLogsService = new FaceLogService();
        public void Start()
        {
            Thread processUploadThread = new Thread(Handle);
            processUploadThread.Start();
        }

        private void Handle()
        {
            while (true)
            {
                try
                {
                    // Any exception, such as an unreadable folder or a failed rename, ends the
                    // current pass. It is logged, and the whole tree is scanned again after the
                    // pause.
                    handleSubFiles( WebConfiguration.PlayerLogPath);
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                }
                Thread.Sleep(30 * 1000);
            }
        }

        /// <summary>
        /// Files of a directory are handled before any of its subdirectories, and each subdirectory
        /// is walked by recursion to any depth.
        /// </summary>
        private void handleSubFiles(string path)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            FileInfo[] fileInfos = dirInfo.GetFiles();
            DirectoryInfo[] dirInfos = dirInfo.GetDirectories();
            foreach (FileInfo fileInfo in fileInfos)
            {
                handleFile(fileInfo);
            }
            foreach (DirectoryInfo subDirInfo in dirInfos)
            {
                handleSubFiles(subDirInfo.FullName);
            }
        }

        private void handleFile(FileInfo file)
        {
            if (file.Extension == ".sw")
            {
                nlog.Info(string.Format("文件入库开始:{0}", file.FullName));
                // The .bak path is the same path with only the extension replaced, so a\b\x.sw
                // becomes a\b\x.bak.
                string newFile = Path.ChangeExtension(file.FullName, ".bak");
                if (File.Exists(newFile))
                {
                    File.Delete(newFile);
                }
                // On failure the file keeps its .sw extension and is retried on the next pass.
                bool succ = InsertDB(file);
                if (succ)
                {
                    nlog.Info(string.Format("文件入库结束:{0}", file.FullName));
                    // MoveTo fails when the target exists, so a .bak that appeared during the
                    // insert is removed again just before the rename.
                    if (File.Exists(newFile))
                    {
                        File.Delete(newFile);
                    }
                    file.MoveTo(newFile);
                }
                // The pause follows every .sw file, loaded or not, so a pass over n such files
                // takes at least 5n seconds.
                Thread.Sleep(5 * 1000);
            }
            else if (file.Extension == ".bak")
            {
                // Example: with ExpireInterval 48, a .bak last written 49 hours ago is deleted and
                // one written 47 hours ago is kept. A rename keeps the last write time, so the age
                // counts from the last write of the log.
                if (file.LastWriteTime.AddHours(WebConfiguration.ExpireInterval) < DateTime.Now)
                {
                    file.Delete();
                    nlog.Info(string.Format("文件过期清理:{0}", file.FullName));
                }
            }
        }

        private bool InsertDB(FileInfo file)
        {
            bool flag = false;
            try
            {
                // Files are expected at table/category/name.sw. Underscores in the category folder
                // become colons, so a folder AB_CD gives the category AB:CD.
                string category = file.Directory.Name.Replace("_", ":");
                string tableName = file.Directory.Parent.Name;
                FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();
                fs.Dispose();

                string text = Encoding.UTF8.GetString(buffer);
                // The table name is matched in lower case, so folders that differ only in case go
                // to the same service. Names matching no case go to UploadModel, also in lower
                // case.
                switch (tableName.ToLower())
                {
                    case "statistic":
                        flag = service.UploadStatistic(category, text.ToLines());
                        break;
                    case "interactioninfo":
                    case "runapk":
                        flag = service.UploadAction(category, tableName, text.ToLines());
                        break;
                    case "debug":
                        flag = service.UploadDebug(category, file.Name, text.ToLines());
                        break;
                    case "error":
                        flag = service.UploadError(category, file.Name, text.ToLines());
                        break;
                    case "face":
                        flag =faceLogsService.UploadFace(category, text.ToLines());
                        break;
                    default:
                        flag = service.UploadModel(category, tableName.ToLower(), text.ToLines());
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and yield false, which leaves the file for a later pass.
                nlog.Error(e);
            }
            return flag;
        }

        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Writes nothing for a request; the class does its work through Start.
        /// </summary>
        public void ProcessRequest(System.Web.HttpContext context)
        {
        }
    }
}
