/*
 * Receives player uploads and writes them to disk during the request. Process answers "available"
 * for action=request and sends every other action to HandleUpload. HandleUpload routes type
 * facepicture to UploadFacePicture and every other type to HandleLog. HandleLog stores each file
 * under PlayerLogPath/type/deviceId, first as .tmp and then renamed to .sw. UploadFacePicture
 * stores pictures in a per-device, per-day folder. Both build target paths from request values and
 * check them with IsUnderFolder before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Constant;
using System.IO;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class PlayerUploadFileResponder : BaseResponder, IResponder
    {
        private static readonly List<string> bakTypes = new List<string>() 
        {
            UploadType.Monitor.ToString().ToLower(),
            UploadType.FileWatch.ToString().ToLower(),
            UploadType.FacePicture.ToString().ToLower(),
            UploadType.ApplicationStatus.ToString().ToLower(),
            UploadType.Log.ToString().ToLower(),            
            UploadType.Face.ToString().ToLower(),
            UploadType.Vote.ToString().ToLower(),
            UploadType.AdvStatistic.ToString().ToLower()
        };
            

        #region IResponder 成员

        public string ID
        {
            get { return "playerUploadFile"; }
        }

        public void Process()
        {
            var request = System.Web.HttpContext.Current.Request;
            var response = System.Web.HttpContext.Current.Response;
            var action = request.Params.Get("action");
            // Any action other than request, including a missing one, is treated as an upload.
            switch(action)
            { 
                case "request"  :
                     response.Write("available");
                      break;
                case "upload":
                      HandleUpload(request ,response);
                      break;
                default :
                      HandleUpload(request, response);
                      break;
            }
        }

        private void HandleUpload(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            // A missing type stays null, matches no case and goes to HandleLog, which answers
            // without saving anything.
            var type = request.Params.Get("type");
            if (!string.IsNullOrEmpty(type))
                type = type.ToLower();
            switch (type)
            {
                case "facepicture":
                    response.Write(UploadFacePicture(request, response));
                    break;
                default:
                    HandleLog(request, response);
                    break;
            }
        }

        private void HandleLog(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            try
            {
                var type = request.Params.Get("type");
                // Colons are replaced, so a value like AA:BB:CC becomes the folder name AA_BB_CC.
                // A missing deviceId makes Replace throw, and the catch answers false.
                var deviceId = request.Params.Get("deviceId").Replace(":", "_");
                var messageId = request.Params.Get("messageId");

                if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(deviceId))
                {
                    response.Write(true);
                    return;
                }

                // Files are handled one by one. A path that fails the folder check stops the loop
                // with false, and files saved before it stay in place.
                for (int i = 0; i < request.Files.Count; i++)
                {
                    // GetFileName keeps only the last segment of the client's file name.
                    // IsUnderFolder still checks the combined path, because type and deviceId also
                    // come from the request.
                    var filename = Path.GetFileName(request.Files[i].FileName);
                    var path = System.IO.Path.Combine(WebConfiguration.PlayerLogPath, type, deviceId);
                    var absPath = System.IO.Path.Combine(path, filename);
                    if (!IsUnderFolder(WebConfiguration.PlayerLogPath, absPath))
                    {
                        response.Write(false);
                        return;
                    }

                    if (!System.IO.Directory.Exists(path))
                        System.IO.Directory.CreateDirectory(path);

                    nlog.Info(string.Format("文件接收开始:{0}", absPath));
                    // The upload is first written as name.tmp and only then renamed to name.sw, so
                    // a .sw file exists only once it is fully written. For log1.txt that gives
                    // log1.tmp, then log1.sw.
                    string tempName = Path.ChangeExtension(absPath, ".tmp");
                    request.Files[i].SaveAs(tempName);
                    FileInfo temp = new FileInfo(tempName);
                    string finishName = Path.ChangeExtension(tempName, ".sw");
                    // MoveTo throws when the .sw file already exists. The exception reaches the
                    // catch and the reply is false.
                    temp.MoveTo(finishName);
                    nlog.Info(string.Format("文件接收结束:{0}", finishName));
                }

                response.Write(true);
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response.Write(false);
            }
        }

        /// <summary>
        /// Returns the value that HandleUpload writes as the reply. With NeedToSaveFacePicture off,
        /// it returns true without storing anything.
        /// </summary>
        public bool UploadFacePicture(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            try
            {
                nlog.Debug("uploadFacePicture.1");
                if (!WebConfiguration.NeedToSaveFacePicture)
                    return true;

                var deviceId = request.Params.Get("deviceId");
                var messageId = request.Params.Get("messageId");
                var logDate = request.Params.Get("logDate");

                var date = DateTime.MinValue;
                nlog.Debug("uploadFacePicture.2");
                // logDate must be exactly yyyyMMddHHmmss, or the whole upload is rejected. Only
                // its date part is used, to name the folders.
                if (string.IsNullOrEmpty(logDate) || !DateTime.TryParseExact(logDate, "yyyyMMddHHmmss", new System.Globalization.CultureInfo("zh-CN"), System.Globalization.DateTimeStyles.None, out date))
                {
                    nlog.Debug("uploadFacePicture.3false");
                    return false;
                }
                nlog.Debug("uploadFacePicture.4Count=" + request.Files.Count);
                for (int i = 0; i < request.Files.Count; i++)
                {
                    // The target folder is opt\FaceLogPicture\deviceId\year\month\day under the
                    // parent of the assembly folder. Month and day are zero-padded, so month 3
                    // becomes 03.
                    string[] segs = new string[]{
                        "\\opt\\FaceLogPicture",
                        deviceId ,
                        date.Year.ToString().PadRight(4,'0'),
                        date.Month.ToString().PadLeft(2,'0'),
                        date.Day.ToString().PadLeft(2,'0')
                    };
                    string dir = Path.Combine(segs);
                    string absolutePath = string.Format("{0}\\{1}\\{2}", Directory.GetParent(FileHelper.AssemblyFolder), dir, Path.GetFileName(request.Files[i].FileName));
                    // pictureRoot is the fixed picture folder. Checking the combined path against
                    // it rejects any deviceId or file name that resolves outside that folder.
                    string pictureRoot = string.Format("{0}\\{1}", Directory.GetParent(FileHelper.AssemblyFolder), segs[0]);
                    if (!IsUnderFolder(pictureRoot, absolutePath))
                        return false;

                    nlog.Debug("path=" + absolutePath);
                    string temp = Path.GetDirectoryName(absolutePath);
                    if (!Directory.Exists(temp))
                    {
                        Directory.CreateDirectory(temp);
                    }
                    request.Files[i].SaveAs(absolutePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                nlog.Debug(ex);
                return false;
            }
        }

        /// <summary>
        /// Resolves both paths to full form and requires the candidate to start with the base plus
        /// a trailing separator. With base C:\logs, C:\logs2\a.txt is rejected and
        /// C:\logs\dev\a.txt passes. An empty base means the current directory, and the comparison
        /// ignores case.
        /// </summary>
        private static bool IsUnderFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
