/*
 * Serves "upload" requests. Process lowercases the action parameter and, only when CheckPermission
 * with CommonPermission returns true, runs UploadFile or FileInfo. UploadFile saves the first
 * posted file under the session user's upload folder and replies with its URL and media length.
 * FileInfo reports an existing file's length in seconds and its size. Both measure length through
 * GetVideoOrMusicLength, which runs ffmpeg on the file and scrapes its error output, and
 * GetSeconds, which converts the hh:mm:ss text to seconds. Every outcome, failures included, goes
 * back as a ResponseModel through ResponseWrite, with First as the success flag.
 */
using System;
using System.Web;
using System.IO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Constant;
using System.Diagnostics;
using System.Text.RegularExpressions;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class UploadResponder : BaseResponder, IResponder
    {
        #region IResponder 成员
        public string ID
        {
            get
            {
                return "upload";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request; 
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            if (action != null)
                action = action.Trim().ToLower();
            // The action is matched after trimming and lowercasing; a missing or unrecognised
            // action matches no case, and a false CheckPermission skips the handler.
            switch (action)
            {
                case "upload":
                    if(CheckPermission(CommonPermission, true))
                        UploadFile(request, response);
                    break;
                case "info":
                    if (CheckPermission(CommonPermission, true))
                        FileInfo(request, response);
                    break;
            }
        }
        #endregion
        #region method
        private void UploadFile(HttpRequest request, HttpResponse response)
        {
            //最后返回的结果
            ResponseModel rep = new ResponseModel();
            try
            {
                Guid qgid = Guid.NewGuid();
                // If no user is in the session, um is null, reading um.Name below throws, and the
                // catch replies with a failure.
                UserModel um = HttpContext.Current.Session["USER"] as UserModel;
                // Only the first posted file is used, and Path.GetFileName strips any client-side
                // directory from its name.
                HttpPostedFile file = request.Files[0];
                string fileName = Path.GetFileName(file.FileName);
                
                // An oversized file is refused before any folder or file is created, with the
                // message looked up through tr by key; a length equal to the limit passes.
                if (file.ContentLength > FileConst.MaxUploadLength) {
                    rep.First = false;
                    rep.Fourth = tr("pleaseselectsmallfile");
                    ResponseWrite(rep);
                    return;
                }
                // The virtual folder is the resources root, then the user name, then upload;
                // MapPath turns it into the physical folder, which is created on the user's first
                // upload.
                string path = SystemPathConfiguration.GetByName("resources") + "/" + um.Name + "/" + "upload";
                string savePath = request.MapPath(path);
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
                // File names that SecurityTool.IsServerScriptFile flags are refused before
                // anything is saved; the ArgumentException carries the file name as its message,
                // and the catch returns that message in Fourth.
                if (SecurityTool.IsServerScriptFile(fileName))
                    throw new ArgumentException(fileName);
                // The client's file name is kept unchanged, so a repeated name targets the same
                // path.
                string newFileName = fileName;
                string newPathfileName = Path.Combine(savePath, newFileName);
                string url = path + "/" + newFileName;
                file.SaveAs(newPathfileName); 
                // Success is judged by the file existing after SaveAs. The reply then holds the
                // virtual URL in Second, the user name in Third and the length in seconds in
                // Fifth.
                if (File.Exists(newPathfileName))
                {
                      rep.First = true;
                      rep.Second = url;
                      rep.Third = um.Name;
                      rep.Fifth = GetVideoOrMusicLength(newPathfileName);
                }
                else
                {
                    rep.First = false;
                    rep.Fifth = 0;
                }
            }
            catch(Exception e) 
            {
                // Any exception is logged, and its message goes back in Fourth with a zero length.
                nlog.Error(e);
                rep.First = false;
                rep.Fourth = e.Message; 
                rep.Fifth = 0;
            }
            ResponseWrite(rep);
        }
        /// <summary>
        /// Maps the path parameter to disk. The reply holds the length in whole seconds (the cast
        /// truncates) and the size divided by 1000 with integer division, so 2,500 bytes reports as
        /// 2.
        /// </summary>
        private void FileInfo(HttpRequest request, HttpResponse response)
        {
            string pathFileName = request.Params.Get("path");
            ResponseModel model = new ResponseModel();
            string fileName= request.MapPath(pathFileName);
            if (File.Exists(fileName))
            {
                FileInfo f = new FileInfo(fileName);
                model.First = true;
                model.Second = (int)GetVideoOrMusicLength(fileName);
                model.Third = f.Length/1000;
            }
            else
            {
                model.First = false;
            }
            ResponseWrite(model);
        }
        #endregion
        /// <summary>
        /// 获取视频文件或music文件的长度
        /// </summary>        
        /// <param name="fileName">要打开的视频文件名</param>
        private double GetVideoOrMusicLength(string fileName)
        {
            string output = "";
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;  //是否使用操作系统shell启动 
                p.StartInfo.ErrorDialog = false; //启动错误不显示错误框
                p.StartInfo.RedirectStandardError = true;//由调用程序获取输出信息
                p.StartInfo.CreateNoWindow = false;
                p.StartInfo.FileName = WebConfiguration.FfmpegPath; //获取ffmpeg.exe在服务器上的路径
                if (File.Exists(fileName))
                {
                    p.StartInfo.Arguments = " -i \"" + fileName + "\"";//传入ffmpeg命令参数ffmpeg.exe -i videofile.mp4，视视频文件路径自定
                    p.Start();
                    StreamReader sr = p.StandardError;
                    // Waits at most 1000 ms for exit, then ReadToEnd takes the rest of the error
                    // stream, where ffmpeg -i writes the stream details.
                    p.WaitForExit(1000);
                    output = sr.ReadToEnd();
                    if (!string.IsNullOrEmpty(output))
                    {
	                    // strHeight holds VideoResolution's result for this output, and noAudio is
	                    // true when ffmpeg listed no "Audio: " stream.
	                    string strHeight = VideoResolution(output);
	                    bool noAudio = output.LastIndexOf("Audio: ") == -1;
	                    //video信息
	                    output = output.Substring(output.LastIndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);
	                    // The duration is first cut to the eight characters after "Duration: ",
	                    // e.g. "00:03:25" from "Duration: 00:03:25.12". It is zeroed only when
	                    // both checks come up empty, so audio-only files and videos with a
	                    // resolution keep their length.
	                    if (string.IsNullOrEmpty(strHeight) && noAudio)
	                    {
	                        output = "00:00:00";
	                    }
                    }
                    p.Close();
                }
            }
            return GetSeconds(output);
        }
        /// <summary>
        /// 时间转换
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        private double GetSeconds(string duration)
        {
            DateTime temp = DateTime.Now.Date;
            //获取当天凌晨零点的DateTime类型格式
            if (DateTime.TryParse(duration, out temp))
            {
                // TryParse puts the time on today's date, so subtracting today's midnight leaves
                // the time of day; e.g. "00:03:25" gives 205 seconds, while text that does not
                // parse gives 0.
                TimeSpan ts = TimeSpan.FromTicks(temp.Ticks);
                TimeSpan ts1= TimeSpan.FromTicks(DateTime.Now.Date.Ticks);
                TimeSpan ts2 = ts.Subtract(ts1);
                return ts2.TotalSeconds;
            }
            else return 0;
        }
    }
}
