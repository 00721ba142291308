/*
 * Handles rich-text requests for hospital info, plus image and video uploads used by the rich-text
 * content. Process reads the "action" parameter and calls one private handler. Each handler builds
 * a ResponseModel and writes it with ResponseWrite: First is the success flag, Second, Third and
 * Fifth carry data, and Fourth carries the exception message on failure. The list, add, modify and
 * delete handlers parse JSON request parameters and pass them to HospitalInfoRichTextService. The
 * two upload handlers save the posted file under a random name and record it through a resource
 * service. They return the stored path, the original base name and the new record's GUID.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Service;
using System.Text.RegularExpressions;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class HospitalInfoRichTextResponder : BaseResponder, IResponder
    {

        #region IResponder 成员

        public string ID
        {
            get { return "HospitalInfoRichTextResponder"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Actions are matched exactly and case-sensitively. A missing or unknown action
            // matches no case, so nothing is written to the response.
            string act = request.Params.Get("action");

            switch (act)
            {
                //根据医院信息名称获取数据
                case "getAllHospitalInfoRichText":
                    GetAllHospitalInfoRichText(request, response);
                    break;
                //增加
                case "addHospitalInfoRichText":
                    AddHospitalInfoRichText(request, response);
                    break;
                //修改
                case "modifyHospitalInfoRichText":
                    ModifyHospitalInfoRichText(request, response);
                    break;
                //删除
                case "deleteHospitalInfoRichText":
                    DeleteHospitalInfoRichText(request, response);
                    break;
                //删除
                case "deleteHospitalInfoRichTextlst":
                    DeleteHospitalInfoRichTextlst(request, response);
                    break;

                //上传图片到ftp
                case "uploadRichTextImageInfo":
                    UploadRichTextImageInfo(request, response);
                    break;
                //上传视频再FP
                case "upFTPVideoInfo":
                    UpFTPVideoInfo(request, response);
                    break;
            }
        }

        #endregion

        //获取
        private void GetAllHospitalInfoRichText(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // richName is parsed by JsonHelper as a JSON string rather than read raw, so its
                // value goes through JSON decoding before it reaches the service.
                string name = JsonHelper.DeserializeObject<string>(request.Params["richName"]);
                HospitalInfoRichTextService _service = new HospitalInfoRichTextService();
                res.Second = _service.GetAllHospitalInfoRichText(name);
                res.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            // The write comes after try/catch, so the client receives a ResponseModel whether the
            // query succeeded or threw.
            ResponseWrite(res, false);
        }

        //增加
        private void AddHospitalInfoRichText(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                HospitalInfoRichTextModel richModel = JsonHelper.DeserializeObject<HospitalInfoRichTextModel>(request.Params["data"]);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoRichTextService _service = new HospitalInfoRichTextService();
                // The service's boolean becomes First directly. A false result and an exception
                // both give First false, but only the exception fills Fourth.
                bool a = _service.AddHospitalInfoRichText(richModel);

                res.First = a;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }

        //修改
        private void ModifyHospitalInfoRichText(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                HospitalInfoRichTextModel richModel = JsonHelper.DeserializeObject<HospitalInfoRichTextModel>(request.Params["data"]);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                HospitalInfoRichTextService _service = new HospitalInfoRichTextService();
                bool a = _service.ModifyHospitalInfoRichText(richModel);

                res.First = a;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }
        //删除
        private void DeleteHospitalInfoRichText(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // The id is parsed as a JSON string in the same way as richName.
                string _Id = JsonHelper.DeserializeObject<string>(request.Params["id"]);
                HospitalInfoRichTextService _service = new HospitalInfoRichTextService();
                bool a = _service.DeleteHospitalInfoRichText(_Id);
                res.First = a;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }
        //删除
        private void DeleteHospitalInfoRichTextlst(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // ids is expected as a JSON array of strings, such as ["a","b"]. The whole list
                // goes to the service in one call, and one boolean comes back.
                List<string> ids = (List<string>)JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                HospitalInfoRichTextService _service = new HospitalInfoRichTextService();
                bool a = _service.DeleteHospitalInfoRichTextlst(ids);
                res.First = a;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }
        //上传图片
        private void UploadRichTextImageInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();

            try
            {
                HttpPostedFile uploadFile = request.Files["Image"];
                // The check looks only at the client-supplied file name. It is case-insensitive
                // and anchored at the end, so "photo.PNG" passes and "photo.png.txt" fails. If no
                // file field named Image was posted, uploadFile is null and the catch reports the
                // exception.
                if (!IsImageFile(uploadFile.FileName))
                {
                    res.First = false;
                    res.Success = false;
                    res.Fourth = "不支持该格式图片";
                    // The rejection is written here and the method returns, because the final
                    // ResponseWrite is skipped.
                    ResponseWrite(res, false);
                    return;
                }
                // MapPath turns the app-root virtual folder into a physical path. The folder is
                // created on the first upload if it is absent.
                if (!System.IO.Directory.Exists(request.MapPath("/wardmedia/RichTextImg")))
                {
                    System.IO.Directory.CreateDirectory(request.MapPath("/wardmedia/RichTextImg"));
                }
                // The stored name is this random name plus the original extension, so the client
                // name only decides the extension. For example, "scan.jpg" is saved as
                // "<random>.jpg", while Name keeps "scan.jpg".
                string fileNewName = StringHelper.GetRadomFileName();

                uploadFile.SaveAs(request.MapPath("/wardmedia/RichTextImg/") + fileNewName + System.IO.Path.GetExtension(uploadFile.FileName));

                string ss = System.IO.Path.GetFileNameWithoutExtension(uploadFile.FileName);
                HospitalInfoService _service = new HospitalInfoService();
                // Category 2 is used for these images, whereas the video handler records Category
                // 1.
                WmResourceModel modelWM = new WmResourceModel()
                {
                    Name = uploadFile.FileName,
                    Path = "/wardmedia/RichTextImg/" + fileNewName + System.IO.Path.GetExtension(uploadFile.FileName),
                    Size = uploadFile.ContentLength,
                    Extension = System.IO.Path.GetExtension(uploadFile.FileName),
                    Category = 2,
                };
                // The account comes from the session USER. If the session has no user, the Account
                // access throws and the catch reports it after the file is already saved.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                //更新数据库
                string resourseGuid = _service.AddResourceInfo(modelWM, user.Account);

                // On success Second is the web path of the saved image, Third is the original name
                // without its extension, and Fifth is the GUID returned by AddResourceInfo.
                res.First = true;
                res.Second = "/wardmedia/RichTextImg/" + fileNewName + System.IO.Path.GetExtension(uploadFile.FileName);
                res.Success = true;
                res.Third = ss;
                res.Fifth = resourseGuid;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
                res.Success = false;

            }
            ResponseWrite(res, false);
        }

        //是否是图片格式
        private bool IsImageFile(string fileName)
        {
            // The dot and the listed extension must end the name. The $ anchor means a listed
            // extension in the middle of the name does not count.
            Regex reg = new Regex(@"\.(jpg|jpeg|png|gif|bmp|ico|webp)$", RegexOptions.IgnoreCase);
            return reg.IsMatch(fileName);
        }

        //是否是视频格式
        private bool IsVideoFile(string fileName)
        {
            bool result = false;
            // The same end-anchored, case-insensitive test as IsImageFile, applied to the listed
            // video extensions exactly as written.
            Regex reg = new Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov|vob|f4v|mepg)$", RegexOptions.IgnoreCase);
            if (reg.IsMatch(fileName))
            {
                result = true;
            }
            return result;
        }


        //添加视频，将视频保存到数据库/文件服务器；
        private void UpFTPVideoInfo(HttpRequest request, HttpResponse response)
        {
            // The session user is read before the try block. A missing user therefore only fails
            // later, inside AddVideoInfo.
            ResponseModel res = new ResponseModel();

            //获取上传人
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            string video_guid = "";

            try
            {
                // This creates the RichTextVideo folder that the record's Path points into. The
                // upload itself is written to the temp path further down.
                if (!System.IO.Directory.Exists(request.MapPath("/wardmedia/RichTextVideo")))
                {
                    System.IO.Directory.CreateDirectory(request.MapPath("/wardmedia/RichTextVideo"));
                }

                //保存上传的视频文件名字
                //保存的文件名
                string uploadTime = StringHelper.GetRadomFileName();

                //上传文件
                HttpPostedFile file = request.Files["Video"];
                // A rejected video writes its own response and returns, as in the image handler.
                if (!IsVideoFile(file.FileName))
                {
                    res.First = false;
                    res.Success = false;
                    res.Fourth = "不支持该格式视频";
                    ResponseWrite(res, false);
                    return;
                }
                // GetFileName drops any directory part that the posted FileName may include,
                // keeping only the name and extension.
                string originalFileName = System.IO.Path.GetFileName(file.FileName);
                string ss = System.IO.Path.GetFileNameWithoutExtension(file.FileName);
                //更新本地视频路径---为文件服务器转码视频该准备路径
                string sSavePath = request.MapPath("/opt/temp/" + uploadTime + System.IO.Path.GetExtension(originalFileName));
                // The file keeps its uploaded extension on disk. sSavePath is stored as LocalPath
                // with forward slashes and is also returned in Fourth.
                file.SaveAs(sSavePath);



                WmResourceModel modelWM = new WmResourceModel();
                OnDemandService _onDemandService = new OnDemandService();

                modelWM.Name = originalFileName;
                // Path and Extension are always set to .mp4 whatever was uploaded. For example,
                // "clip.avi" saved as "<random>.avi" is recorded with Path
                // "/wardmedia/RichTextVideo/<random>.mp4".
                modelWM.Path = ("/wardmedia/RichTextVideo/" + uploadTime + ".mp4").Replace("\\", "/");
                modelWM.Extension = ".mp4";
                modelWM.State = 1;
                modelWM.Category = 1;
                modelWM.LocalPath = sSavePath.Replace("\\", "/");
                //插入数据库
                video_guid = _onDemandService.AddVideoInfo(modelWM, user);
                res.First = true;
                // Second is an FTP URL built from the configured host and target directory and the
                // same random name with .mp4. On this success path Fourth holds the local save
                // path, not an error.
                res.Second = ("ftp://" + WebConfiguration.FtpHostIP + WebConfiguration.TargetDir + uploadTime + ".mp4");
                res.Third = ss;
                res.Fourth = sSavePath;
                res.Fifth = video_guid;
                // Logs the new record's GUID at debug level.
                nlog.Debug("{0}", video_guid);
                res.Success = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
                res.Success = false;
            }

            ResponseWrite(res, false);
        }
    }
}
