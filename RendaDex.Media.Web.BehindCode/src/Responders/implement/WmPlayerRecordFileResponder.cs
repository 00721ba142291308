/*
 * Receives uploaded recording files under the ID "WardMediaRecordFile". Upload saves each posted
 * file under WmRecordDir/callvideo/<date directory> with a random name and records the session id,
 * relative path, size, extension and device id through WmRecordFileService.
 */
using System;
using System.Web;
using System.IO;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class WmPlayerRecordFileResponder : BaseResponder, IResponder
    {
        #region IResponder 成员
        public string ID
        {
            get { return "WardMediaRecordFile"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string strAction = request.Params.Get("action");
            if (strAction != null)
            {
                // The action is trimmed but not lowercased, so only the exact text "upload"
                // matches.
                strAction = strAction.Trim();
            }
            switch (strAction)
            {
                case "upload":
                    Upload(request, response);
                    break;
            }
            // This runs for every request, whatever the action, so "True" follows any
            // ResponseModel output that Upload wrote.
            response.Write(true);
        }
        #endregion

        private void Upload(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            WmRecordFileService wmRecordFileService = ServiceManager.GetByType(typeof(WmRecordFileService)) as WmRecordFileService;

            string deviceId = request.Params.Get("deviceId");
            try
            {
                for (int i = 0; i < request.Files.Count; i++)
                {
                    string name = request.Files[i].FileName;
                    string sessionId = Path.GetFileNameWithoutExtension(name);
                    // The session id is the first GUID-shaped part of the file name: 8 word
                    // characters, then three groups of 4, then 12, joined by hyphens.
                    sessionId = StringHelper.GetFirstMatch(sessionId, "\\w{8}(-\\w{4}){3}-\\w{12}");
                    string appendPath = Path.Combine("/callvideo", StringHelper.GetDateAsDir()).Replace("\\", "/");
                    // The leading slash is removed from the relative part, because Path.Combine
                    // would discard the base directory if the second argument were rooted.
                    string dir = Path.Combine(WebConfiguration.WmRecordDir.Replace("\\", "/"), appendPath.StartsWith("/") ? appendPath.Substring(1) : appendPath).Replace("\\", "/");
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    string fileName = null;
                    string filePath = null;

                    // New random names are tried until one does not already exist in the target
                    // directory, so an existing recording is not overwritten.
                    do
                    {
                        fileName = StringHelper.GetRadomFileName();
                        filePath = Path.Combine(dir, fileName + Path.GetExtension(name)).Replace("\\", "/");
                    } while (File.Exists(filePath));

                    nlog.Info(string.Format("录音录像文件接收开始:{0}",filePath));
                    request.Files[i].SaveAs(filePath);
                    nlog.Info(string.Format("录音录像文件接收结束:{0}", filePath));
                    UploadRecordFileModel recordFileModel = new UploadRecordFileModel();
                    FileInfo fileInfo = new FileInfo(filePath);
                    recordFileModel.sessionId = sessionId;
                    // The stored path is relative to WmRecordDir, for example "/callvideo/<date
                    // dir>/<random>.mp4", and not the physical location.
                    recordFileModel.path = Path.Combine(appendPath,fileName + Path.GetExtension(name)).Replace("\\","/");
                    recordFileModel.size = fileInfo.Length;
                    recordFileModel.extension = fileInfo.Extension;
                    recordFileModel.deviceId = deviceId;
                    wmRecordFileService.AddRecordFile(recordFileModel);
                }
                responseModel.First = true;
            }
            catch (Exception err)
            {
                nlog.Error(err);
                responseModel.First = false;
                responseModel.Fourth = err.Message;
            }
            ResponseWrite(responseModel);
        }
    }
}
