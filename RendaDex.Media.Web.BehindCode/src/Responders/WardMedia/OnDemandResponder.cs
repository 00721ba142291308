/*
 * Handles the on-demand administration requests for ward media. Process reads the action parameter
 * and sends it to one handler per action, covering video categories, on-demand groups,
 * group-to-video links, and video and picture upload, import, retry and review. Each handler
 * parses request parameters or a JSON payload, takes the current user from the USER session entry,
 * calls OnDemandService, and writes a ResponseModel through ResponseWrite. By convention, First is
 * the success flag, Second the payload, Third a total count for paged lists, Fourth an error text
 * and Fifth an extra value such as a resource ID. The upload handlers also set Success to match
 * First. Every handler catches its own exceptions, logs them with nlog and still writes a
 * response.
 */
using NLog;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB.WM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using System.Text.RegularExpressions;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    /// <summary>
    /// Declares no instance fields, so no state is shared between requests; every handler creates
    /// or fetches its own OnDemandService for each call.
    /// </summary>
    public class OnDemandResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Returns true unconditionally, whatever action the request carries.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }

        #region IResponder 成员

        /// <summary>
        /// Fixed identifier exposed through IResponder; it never depends on the request.
        /// </summary>
        public string ID
        {
            get { return "OnDemandResponder"; }
        }

        /// <summary>
        /// request.Params merges the query string, form, cookies and server variables, so the
        /// action may arrive by GET or POST. Action names are matched case-sensitively and exactly,
        /// so "GetAllCategoryInfo" with a capital G matches nothing. A missing or unknown action
        /// falls through the switch and writes no response at all.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            String action = request.Params.Get("action");
            switch (action)
            {
                #region 视频类别
                case "getAllCategoryInfo":
                    GetAllCategoryInfo(request, response);
                    break;
                case "getMaxOrderNoFromCategoryInfoByWardCode":
                    GetMaxOrderNoFromCategoryInfoByWardCode(request, response);
                    break;
                case "deleteCategoryInfo":
                    DeleteCategoryInfo(request, response);
                    break;
                case "addCategoryInfo":
                    AddCategoryInfo(request, response);
                    break;
                case "modifyCategoryInfo":
                    ModifyCategoryInfo(request, response);
                    break;
                case "getdemandbytype":
                    GetDemandbyType(request, response);
                    break;
                #endregion
                #region 点播端频道分组
                case "getAllGroupInfo":
                    GetAllGroupInfo(request, response);
                    break;
                case "deleteGroupInfo":
                    DeleteGroupInfo(request, response);
                    break;
                case "addGroupInfo":
                    AddGroupInfo(request, response);
                    break;
                #endregion
                #region 频道分组与频道关系
                case "getCanSelectedOnDemand":
                    GetCanSelectedOnDemand(request, response);
                    break;
                case "getAlreadySelectedOnDemand":
                    GetAlreadySelectedOnDemand(request, response);
                    break;
                case "saveGroupOnDemandRel":
                    SaveGroupOnDemandRel(request, response);
                    break;
                #endregion
                #region 视频管理
                case "getImagePath":
                    GetImagePath(request, response);
                    break;
                case "getAllVideoInfo":
                    GetAllVideoInfo(request, response);
                    break;
                case "getVideoState":
                    GetVideoState(request, response);
                    break;
                case "addWmFilmInfo":
                    AddWmFilmInfo(request, response);
                    break;
                case "modifyVideoInfo":
                    ModifyVideoInfo(request, response);
                    break;
                case "upFTPVideoInfos":
                    UpFTPVideoInfos(request, response);
                    break;
                case "downloadvideoimporttemplate":
                    DownloadVideoimporTtemplate(request, response);
                    break;
                case "categorytree":
                    CategoryTree(request, response);
                    break;
                case "addWmFilmInfos":
                    AddWmFilmInfos(request, response);
                    break;
                case "upFTPVideoInfo":
                    UpFTPVideoInfo(request, response);
                    break;
                case "upImageInfo":
                    UpImageInfo(request, response);
                    break;
                case "deleteVideoInfo":
                    DeleteVideoInfo(request, response);
                    break;
                case "retryUpload":
                    RetryUpload(request, response);
                    break;
                case "selectWardByVod":
                    SelectWardByVod(request, response);
                    break;
                case "checkVideoInfo":
                    CheckVideoInfo(request, response);
                    break;
                    #endregion
            }
        }
        /// <summary>
        /// 批量审核
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void CheckVideoInfo(HttpRequest request, HttpResponse response)
        { 
            ResponseModel responseModel = new ResponseModel();
            try
            {
                // ids must be a JSON array of string IDs; invalid JSON throws, and the request
                // ends in the catch with First false and the exception text in Fourth.
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                string checkState = request.Params["checkState"];
                string checkWord = request.Params["checkWord"];
                var onDemandService = new OnDemandService();
                // First is set true both before and after the service call. If the call throws,
                // the catch resets it to false, so only a call that returns reports success.
                responseModel.First = true;
                var user = HttpContext.Current.Session["USER"] as UserModel;
                // The session user, the ID list, the new check state and the checkWord text all go
                // to the service, and its return value is sent back unchanged in Second.
                responseModel.Second = onDemandService.CheckVideoInfo(user,ids, checkState, checkWord);
                responseModel.First = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel);
        }
        private void SelectWardByVod(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {

                var onDemandService = new OnDemandService();
                // Reads no request parameters; the ward list in Second depends only on the session
                // user passed to the service.
                responseModel.First = true;
                var user = HttpContext.Current.Session["USER"] as UserModel;
                responseModel.Second = onDemandService.SelectWardByVod(user);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseModel.First = false;
                responseModel.Fourth = e.Message;
            }
            ResponseWrite(responseModel);
        }

        #endregion
        private void GetAllCategoryInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string categoryName = request.Params["categoryName"];
                // start and limit are required paging values. A missing or non-numeric one makes
                // int.Parse throw, and this catch only logs, so the response carries whatever the
                // new ResponseModel holds by default.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                int totalCount;
                string categorytype = request.Params["categorytype"];
                var user = HttpContext.Current.Session["USER"] as UserModel;
                // Null, empty and whitespace-only names all become an empty string before
                // filtering; IsNullOrWhiteSpace alone already covers all three cases.
                categoryName = string.IsNullOrEmpty(categoryName) || string.IsNullOrWhiteSpace(categoryName) ? "" : categoryName;
                var onDemandService = new OnDemandService();

                List<OnDemandCategoryModel> onDemandCategoryList = onDemandService.GetAllCategoryInfo(start, limit, out totalCount, categoryName, user);
                // Names are decorated with their ward only when categorytype is exactly "1". A
                // category with Belong "0" first gets WardName "全院", and then every name gets its
                // ward appended in parentheses. For example, Name "Cartoons" with WardName "Ward
                // 3" becomes "Cartoons(Ward 3)".
                if (string.Equals(categorytype, "1"))
                {
                    for (int i = 0; i < onDemandCategoryList.Count; i++)
                    {
                        if (onDemandCategoryList[i].Belong=="0")
                        {
                            onDemandCategoryList[i].WardName = "全院";
                        }
                        onDemandCategoryList[i].Name += "(" + onDemandCategoryList[i].WardName + ")";
                    }
                } 
                responseResult.First = true;
                responseResult.Second = onDemandCategoryList;
                // Third is the total number of matches from the service's out parameter. It does
                // not depend on start and limit, so the client can page with it.
                responseResult.Third = totalCount;
            }
            catch (Exception e)
            {
                nlog.Error(e);
            }
            ResponseWrite(responseResult);
        }

        private void GetMaxOrderNoFromCategoryInfoByWardCode(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string categoryName = request.Params["categoryName"];
                string wardCode = request.Params["wardCode"];
                var onDemandService = new OnDemandService();
                var onDemandCategoryList = new List<OnDemandCategoryModel>();
                var user = HttpContext.Current.Session["USER"] as UserModel;
                onDemandCategoryList.Add(new OnDemandCategoryModel());
                // The next order number is the ward's current maximum plus one; a maximum of 7
                // gives "8". It is returned inside a one-element list holding an otherwise empty
                // OnDemandCategoryModel. categoryName and the session user are read above but not
                // passed to the service.
                onDemandCategoryList[0].OrderNo = (onDemandService.GetMaxOrderNoCategoryInfo(wardCode) + 1).ToString();
                responseResult.First = true;
                responseResult.Second = onDemandCategoryList;
            }
            catch (Exception e)
            {
                nlog.Error(e);
            }
            ResponseWrite(responseResult);
        }

        private void DeleteCategoryInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                var OnDemandService = new OnDemandService();
                // The whole JSON ids array goes to the service in one call, and its boolean result
                // becomes First directly. A false from the service is therefore reported without
                // any text in Fourth.
                bool result=	OnDemandService.DeleteCategoryInfo(ids);
                responseResult.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }
         
        public void GetDemandbyType(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string type = request.Params["type"];
                var OnDemandService = new OnDemandService();
                var user = HttpContext.Current.Session["USER"] as UserModel;
                // The next film order number within the category named by type is the service
                // maximum plus one. A fresh OnDemandCategoryModel carries it in Second, with
                // OrderNo filled and WardCode always "0".
                var RetNo = OnDemandService.GetMaxOrderNoFilmByCate(type) + 1;
                var model = new OnDemandCategoryModel();
                model.OrderNo = RetNo.ToString();
                model.WardCode = "0";
                responseResult.First = true;
                responseResult.Second = model;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void DeleteVideoInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                var onDemandService = new OnDemandService();
                // Deletion also passes the FTP host, user ID and password from WebConfiguration,
                // so the service receives the connection settings together with the IDs.
                bool result = onDemandService.DeleteVideoInfo(ids, WebConfiguration.FtpHostIP, WebConfiguration.FtpUserID, WebConfiguration.FtpPassword);
                responseResult.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void AddCategoryInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                // data holds a single category as JSON. The session user's Account goes to the
                // service with it, so a request without a USER session throws on user.Account and
                // returns First false with the exception text.
                var ids = JsonHelper.DeserializeObject<OnDemandCategoryModel>(request.Params["data"]);
                var user = HttpContext.Current.Session["USER"] as UserModel;
                var OnDemandService = new OnDemandService();
                bool result = OnDemandService.AddCategoryInfo(ids,user.Account);
                responseResult.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void ModifyCategoryInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                var model = JsonHelper.DeserializeObject<OnDemandCategoryModel>(request.Params["data"]);
                var user = HttpContext.Current.Session["USER"] as UserModel;
                var OnDemandService = new OnDemandService();
                // Same flow as AddCategoryInfo, but the JSON model describes an existing category;
                // it is passed with the session account and the boolean result becomes First.
                bool result = OnDemandService.ModifyCategoryInfo(model, user.Account);
                responseResult.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void GetAllGroupInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string groupName = request.Params["groupName"];
                // wardName is passed on exactly as received, whereas groupName is normalised to an
                // empty string when blank.
                string wardName = request.Params["wardName"];
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                int totalCount;
                var user = HttpContext.Current.Session["USER"] as UserModel;
                groupName = string.IsNullOrEmpty(groupName) || string.IsNullOrWhiteSpace(groupName) ? "" : groupName;
                var onDemandService = new OnDemandService();
                responseResult.First = true;
                // First is set before the query runs. A failing query or paging parse only logs in
                // the catch and does not change First, so the response keeps the flag set before
                // the failure.
                responseResult.Second = onDemandService.GetAllGroupInfo(start, limit, out totalCount, groupName, wardName, user);
                responseResult.Third = totalCount;
            }
            catch (Exception e)
            {
                nlog.Error(e);
            }
            ResponseWrite(responseResult);
        }

        private void DeleteGroupInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                var onDemandService = new OnDemandService();
                // The ID list from the JSON ids array is passed whole, and the service's boolean
                // becomes First without a message in Fourth.
                bool result = onDemandService.DeleteGroupInfo(ids);
                responseResult.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void AddGroupInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                var onDemandGroupModel = JsonHelper.DeserializeObject<OnDemandGroupModel>(request.Params["data"]);
                // A group is marked default ("1") only when Belong is "0" and WardCode is "all" in
                // any letter case, such as "ALL". Every other combination, including Belong "0"
                // with a real ward code, gets "0". Any IsDefault value the client sent is always
                // overwritten.
                if ("0".Equals(onDemandGroupModel.Belong) && string.Equals(onDemandGroupModel.WardCode,"all",StringComparison.OrdinalIgnoreCase))
                {
                    onDemandGroupModel.IsDefault = "1";
                }
                else
                {
                    onDemandGroupModel.IsDefault = "0";
                }
                var user = HttpContext.Current.Session["USER"] as UserModel;
                var onDemandService = new OnDemandService();
                bool result = onDemandService.AddGroupInfo(onDemandGroupModel, user.Account);
                responseResult.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void GetCanSelectedOnDemand(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string groupId = request.Params["groupId"];
                var onDemandService = new OnDemandService();
                responseResult.First = true;
                // Returns the items the service offers for linking to groupId.
                // GetAlreadySelectedOnDemand returns the linked ones, and SaveGroupOnDemandRel
                // stores a new list for the same groupId.
                responseResult.Second = onDemandService.GetCanSelectedOnDemand(groupId);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void GetAlreadySelectedOnDemand(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string groupId = request.Params["groupId"];
                var onDemandService = new OnDemandService();
                responseResult.First = true;
                // Linked items for groupId come back in Second; a null or unknown groupId is
                // passed to the service as received.
                responseResult.Second = onDemandService.GetAlreadySelectedOnDemand(groupId);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void SaveGroupOnDemandRel(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string groupId = request.Params["groupId"];
                // channelIds is a JSON array of the item IDs to link with groupId. The whole list
                // goes to the service in one call, together with the session account.
                List<string> channelIds = JsonHelper.DeserializeObject<List<string>>(request.Params["channelIds"]);
                var user = HttpContext.Current.Session["USER"] as UserModel;


                var onDemandService = new OnDemandService();
                bool result = onDemandService.SaveGroupOnDemandRel(groupId, channelIds, user.Account);
                responseResult.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void GetAllVideoInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string videoName = request.Params["videoName"];
                string videoCategory = request.Params["videoCategory"];
                string videoState = request.Params["videoState"];
                string videoCheckState = request.Params["videoCheckState"];
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                int totalCount;
                var user = HttpContext.Current.Session["USER"] as UserModel;
                videoName = string.IsNullOrEmpty(videoName) || string.IsNullOrWhiteSpace(videoName) ? "" : videoName;
                videoCategory = string.IsNullOrEmpty(videoCategory) || string.IsNullOrWhiteSpace(videoCategory) ? "" : videoCategory;
                videoState = string.IsNullOrEmpty(videoState) || string.IsNullOrWhiteSpace(videoState) ? "" : videoState;
                // Only IsNullOrWhiteSpace is used here, which treats null, empty and blank values
                // the same way as the longer checks above.
                videoCheckState = string.IsNullOrWhiteSpace(videoCheckState) ? "" : videoCheckState;
                var onDemandService = new OnDemandService();
                responseResult.First = true;
                // The fourth argument is always null in this call. The normalised filters, paging
                // values and session user go to the service, and totalCount comes back through the
                // out parameter.
                List<OnDemandVideoModel> onDemandVideoModels = onDemandService.GetAllVideoInfo(start, limit, out totalCount, null, videoName, videoCategory, videoState, videoCheckState, user);
                foreach (var item in onDemandVideoModels)
                {
                    // Duration is held as text counting whole seconds; a blank value becomes "0"
                    // so the parse below always has input.
                    if (string.IsNullOrWhiteSpace(item.Duration))
                    {
                        item.Duration = "0";
                    }
                    // Seconds are turned into a TimeSpan in its default string form: 3725 becomes
                    // "01:02:05" and 0 becomes "00:00:00". From 24 hours up a day part is added,
                    // so 90000 becomes "1.01:00:00". A non-numeric duration makes int.Parse throw,
                    // and the whole list is then replaced by the error response.
                    int duration = int.Parse(item.Duration);
                    TimeSpan timeSpan = new TimeSpan(0, 0, duration);
                    item.Duration = timeSpan.ToString();
                }
                responseResult.Second = onDemandVideoModels;
                responseResult.Third = totalCount;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }
        /// <summary>
        /// 添加点播视频文件信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddWmFilmInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                OnDemandVideoModel onDemandVideoModel = JsonHelper.DeserializeObject<OnDemandVideoModel>(request.Params["data"]);
                // Whatever the client sent, a new film is saved with CheckState "1" and Enable
                // "1", and both CreateId and ModifyId are set to the session account.
                onDemandVideoModel.CheckState = "1";
                onDemandVideoModel.Enable = "1";
                var seesionUser = HttpContext.Current.Session["USER"] as UserModel;
                onDemandVideoModel.ModifyId = seesionUser.Account;
                onDemandVideoModel.CreateId = seesionUser.Account;
                var onDemandService = new OnDemandService();
                // request.MapPath("") resolves the physical folder of the current request, which
                // is handed to the service together with the film.
                bool result = onDemandService.AddWmFilmInfo(onDemandVideoModel,request.MapPath(""));
                responseResult.First = result;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                // A database error whose text contains "duplicate entry", in any letter case, is
                // replaced by a fixed message saying the category already holds a film with that
                // name. Any other error text is passed through in Fourth.
                if (e.Message.ToLower().Contains("duplicate entry"))
                {
                    responseResult.Fourth = "该类别已经存在相同名字的电影";
                }
                else
                {
                    responseResult.Fourth = e.Message;
                }
            }
            ResponseWrite(responseResult);
        }
        /// <summary>
        /// Each of these three properties rebuilds its path on every read and calls
        /// FileHelper.CreateFolder before returning it. ConvertRootFolder is a Tasks folder placed
        /// relative to the application base directory, and the other two are subfolders of it.
        /// </summary>
        static string ConvertRootFolder { get { string szFolder = System.IO.Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "Tasks"); FileHelper.CreateFolder(szFolder); return szFolder; } }
        static string DocumentConvertFolder { get { string szFolder = System.IO.Path.Combine(ConvertRootFolder, "DocumentConvert"); FileHelper.CreateFolder(szFolder); return szFolder; } }
        /// <summary>
        /// RetryUpload writes its conversion task files into this folder.
        /// </summary>
        static string VideoConvertFolder { get { string szFolder = System.IO.Path.Combine(ConvertRootFolder, "VideoConvert"); FileHelper.CreateFolder(szFolder); return szFolder; } }

        private void GetVideoState(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string id = request.Params["id"];
                var onDemandService = new OnDemandService();
                responseResult.First = true;
                WmResourceModel wmResourceModel = new WmResourceModel();
                // The resource state for the given id is returned in Second as the service
                // supplies it.
                responseResult.Second = onDemandService.GetVideoState(id);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void GetImagePath(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string id = request.Params["id"];
                var onDemandService = new OnDemandService();
                // id is passed through unchanged, and the image path string comes back in Second.
                string imagePath = onDemandService.GetImagePath(id);
                responseResult.First = true;
                responseResult.Second = imagePath;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        private void UpFTPVideoInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            UserModel result = HttpContext.Current.Session["USER"] as UserModel;
            
            var resMsg = "";
            try
            {
                // The video folder under the site root is created on first use.
                if (!Directory.Exists(request.MapPath("/wardmedia/video")))
                {
                    Directory.CreateDirectory(request.MapPath("/wardmedia/video"));
                }
                // A random base name from StringHelper names both the temporary copy and the
                // stored .mp4 path, so neither depends on the original file name.
                string radomName = StringHelper.GetRadomFileName();

                // Expects the upload in the form field named Video. If that field is absent, file
                // is null, the next property access throws, and the request ends in the catch.
                var file = request.Files["Video"];
                // The extension check runs before anything is saved. An unsupported type returns
                // early with the unsupported-format message and writes no file.
                if (!IsVideoFile(file.FileName))
                {
                    responseResult.First = false;
                    responseResult.Success = false;
                    responseResult.Fourth = "不支持该格式视频";
                    ResponseWrite(responseResult);
                    return;
                }
               
                string filename = Path.GetFileName(file.FileName);
                 string nameWithoutExtension = Path.GetFileNameWithoutExtension(file.FileName);
                // The temporary copy keeps the uploaded extension, so clip.avi is saved as the
                // random name plus ".avi". The resource Path set below always ends in ".mp4".
                string fileTempPath = request.MapPath("/opt/temp/" + radomName + Path.GetExtension(filename));
                file.SaveAs(fileTempPath);

                WmResourceModel rm = new WmResourceModel();
                var onDemandService = new OnDemandService();


                rm.Name = filename;
                rm.Path = ("/wardmedia/video/" + radomName + ".mp4").Replace("\\", "/");
                rm.Extension = ".mp4";
                // Every new video resource in this class gets State 1 and Category 1; picture
                // resources use Category 2.
                rm.State = 1;
                rm.Category = 1;
                rm.LocalPath = fileTempPath.Replace("\\", "/");

                // The string returned by AddVideoInfo is sent back in Fifth. UpFTPVideoInfos
                // stores the same return value as the film's FilmResourceId.
                resMsg = onDemandService.AddVideoInfo(rm, result);

                responseResult.First = true;
                responseResult.Second = "ftp://" + WebConfiguration.FtpHostIP + WebConfiguration.TargetDir + radomName + ".mp4";
                responseResult.Third = nameWithoutExtension;
                responseResult.Fourth = fileTempPath;
                responseResult.Fifth = resMsg;
                nlog.Debug("{0}",resMsg);
                responseResult.Success = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
                responseResult.Success = false;
            }
            ResponseWrite(responseResult);
        }

        /// <summary>
        /// Looks only at the extension at the very end of the name, ignoring case: "Movie.MKV"
        /// passes, while "movie.mp4.txt" and a name with no extension fail. The file content is
        /// never inspected.
        /// </summary>
        private bool IsVideoFile(string fileName)
        {    
            Regex reg = new Regex(@"\.(mp4|3gp|rmvb|rm|avi|wmv|mkv|mpg|flv|mov|vob|f4v|mepg)$", RegexOptions.IgnoreCase);
            return reg.IsMatch(fileName);
        }

        private void UpFTPVideoInfos(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            // CategoryId is read before the try; every file in this request is filed under it.
            string categoryId = request.Params["CategoryId"];
            var resMsg = "";
            try
            {
                if (!Directory.Exists(request.MapPath("/wardmedia/video")))
                {
                    Directory.CreateDirectory(request.MapPath("/wardmedia/video"));
                }
                var user = HttpContext.Current.Session["USER"] as UserModel;
                // Each file is handled completely before the next: check, save, register the
                // resource, create the film. An unsupported extension returns at once, leaving any
                // earlier files in the loop already saved and registered.
                for (int i = 0; i < request.Files.Count; i++)
                {
                    string radomName = StringHelper.GetRadomFileName();
                    var file = request.Files[i];
                    if (!IsVideoFile(file.FileName))
                    {
                        responseResult.First = false;
                        responseResult.Success = false;
                        responseResult.Fourth = "不支持该格式视频";
                        ResponseWrite(responseResult); 
                        return;
                    }
                    var onDemandService = new OnDemandService();
                    string name = Path.GetFileName(file.FileName);
                    string nameWithoutExtension = Path.GetFileNameWithoutExtension(file.FileName);
                    string fileTempPath = request.MapPath("/opt/temp/" + radomName + Path.GetExtension(name));

                    // The name is checked against the category before the file is saved. The
                    // thrown text starts with "Duplicate entry" so that the catch maps it to the
                    // same-name message; category 12 and file Intro.mp4 give "Duplicate entry
                    // 12-Intro".
                    if (onDemandService.CheckVideoExist(categoryId, nameWithoutExtension)) { throw new Exception("Duplicate entry " + categoryId + "-" + nameWithoutExtension); }
                    file.SaveAs(fileTempPath);
                    nlog.Info("视频:" + name + "文件上传完成...");
                   
                    WmResourceModel rm = new WmResourceModel();
                    rm.Path = ("/wardmedia/video/" + radomName + ".mp4").Replace("\\", "/");
                    rm.Extension = ".mp4";
                    rm.State = 1;
                    rm.Category = 1;
                    rm.Name = name;
                    rm.LocalPath = fileTempPath.Replace("\\", "/");
                    // The resource ID returned here links the film created next to this video
                    // resource.
                    resMsg = onDemandService.AddVideoInfo(rm, user);


                    OnDemandVideoModel onDemandVideoModel = new OnDemandVideoModel();
                    onDemandVideoModel.CategoryId = categoryId;
                    onDemandVideoModel.CheckState = "1";
                    onDemandVideoModel.ModifyId = user.Account;
                    onDemandVideoModel.CreateId = user.Account;
                    onDemandVideoModel.FilmResourceId = resMsg;
                    // The film is named after the file without its extension, so "Intro.mp4"
                    // becomes "Intro", the same key passed to CheckVideoExist.
                    onDemandVideoModel.Name = nameWithoutExtension;
                    onDemandVideoModel.Enable = "1";
                    bool result2 = onDemandService.AddWmFilmInfo(onDemandVideoModel,request.MapPath(""));
                    // The success flags are set inside the loop. With zero uploaded files they are
                    // never set, and the response keeps ResponseModel's defaults.
                    responseResult.First = true;
                    responseResult.Success = true;
                }
              
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                // For a duplicate, the fixed message is followed by the raw exception text, so the
                // client also sees which category and name clashed.
                if (e.Message.ToLower().Contains("duplicate entry"))
                {
                    responseResult.Fourth = "该类别已存在同名电影";
                    responseResult.Fourth += e.Message; 
                }
                else
                {
                    responseResult.Fourth = e.Message;
                }
                responseResult.Success = false;
            }
            ResponseWrite(responseResult);
        }

        public void DownloadVideoimporTtemplate(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                // Only checks that the template workbook exists on disk and returns its virtual
                // path in Second for the client to fetch. A missing template gives First false
                // with no message.
                string fileTempPath = "/wardmedia/TemplatePath/视频信息模板.xlsx";
                if (!File.Exists(request.MapPath(fileTempPath)))
                {
                    responseResult.First = false;
                }
                else
                {
                    responseResult.First = true;
                    responseResult.Second = fileTempPath;
                }
            }
            catch (Exception e)
            {

                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
            }
            ResponseWrite(responseResult);
        }

        public void AddWmFilmInfos(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            string categoryId = request.Params["CategoryId"];
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            string filePath = null;
            try
            {
                // Nothing is processed unless at least one file is uploaded, and only Files[0] is
                // ever read.
                if (request.Files.Count < 1)
                {
                    responseResult.First = false;
                    responseResult.Fourth = "请上传视频信息文件";
                    responseResult.Success = false;
                    ResponseWrite(responseResult);
                    return;
                }
                // Pictures taken from the workbook are written to this folder, and the same folder
                // is the key prefix used later to look them up.
                string directory = request.MapPath("/wardmedia/picture");
                if (!Directory.Exists(request.MapPath("/wardmedia/picture")))
                {
                    Directory.CreateDirectory(request.MapPath("/wardmedia/picture"));
                }
                var file = request.Files[0];
                // The workbook is copied to the system temp folder under its original name
                // prefixed with a yyyyMMddHHmmss timestamp. Any existing file of that name is
                // deleted first.
                filePath = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetFileName(file.FileName));
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                file.SaveAs(filePath);

                DataTable dt = new DataTable();

                Dictionary<string, Image> images = new Dictionary<string, Image>();
                // Import fills dt with the sheet rows and images with pictures keyed by path under
                // directory. A false return ends the request with the read-error message and
                // deletes the temp file.
                if (!ExcelFileHelper.Import(filePath, 7, out dt, directory, out images))//导入文件到数据表
                {
                    responseResult.First = false;
                    responseResult.Fourth = "文件数据读取错误!请检查文件是否损坏;列头名称是否重复等.";
                    File.Delete(filePath);
                    ResponseWrite(responseResult);
                    return;
                }
                // The required headers (视频名称, 年份, 导演, 主演, 简介, 海报) are checked in turn, and names
                // must match exactly. The first missing header ends the request with its own
                // message and deletes the temp file.
                if (dt.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "视频名称").Count() < 1)
                {
                    responseResult.First = false;
                    responseResult.Success = false;
                    responseResult.Fourth = "视频名称 列不存在";
                    File.Delete(filePath);
                    ResponseWrite(responseResult);
                    return;
                }

                if (dt.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "年份").Count() < 1)
                {
                    responseResult.First = false;
                    responseResult.Success = false;
                    responseResult.Fourth = "年份 列不存在";
                    File.Delete(filePath);
                    ResponseWrite(responseResult);
                    return;
                }
                if (dt.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "导演").Count() < 1)
                {
                    responseResult.First = false;
                    responseResult.Success = false;
                    responseResult.Fourth = "导演 列不存在";
                    File.Delete(filePath);
                    ResponseWrite(responseResult);
                    return;
                }
                if (dt.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "主演").Count() < 1)
                {
                    responseResult.First = false;
                    responseResult.Success = false;
                    responseResult.Fourth = "主演 列不存在";
                    File.Delete(filePath);
                    ResponseWrite(responseResult);
                    return;
                }
                if (dt.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "简介").Count() < 1)
                {
                    responseResult.First = false;
                    responseResult.Success = false;
                    responseResult.Fourth = "简介 列不存在";
                    File.Delete(filePath);
                    ResponseWrite(responseResult);
                    return;
                }
                // The 海报 column must exist, but its cells are not read below; picture names come
                // from the pictureName column instead.
                if (dt.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "海报").Count() < 1)
                {
                    responseResult.First = false;
                    responseResult.Success = false;
                    responseResult.Fourth = "海报 列不存在";
                    File.Delete(filePath);
                    ResponseWrite(responseResult);
                    return;
                }
                List<OnDemandVideoModel> onDemandVideoModelsOrigin = new List<OnDemandVideoModel>();
                foreach (DataRow dr in dt.AsEnumerable())
                {
                    var onDemandVideo = new OnDemandVideoModel();
                    // Every cell is converted with ToString and trimmed of surrounding spaces, so
                    // numeric cells arrive as text.
                    onDemandVideo.Name = dr["视频名称"].ToString().Trim();
                    onDemandVideo.Year = dr["年份"].ToString().Trim();
                    onDemandVideo.Director = dr["导演"].ToString().Trim();
                    onDemandVideo.Star = dr["主演"].ToString().Trim();
                    onDemandVideo.Introduction = dr["简介"].ToString().Trim();
                    // A picture name is kept only when the pictureName, pictureSize and
                    // pictureFormat columns all exist and this row's pictureName is not blank.
                    // Otherwise PictureName stays unset and the row gets no icon.
                    if (dt.Columns.Contains("pictureName") &&
                       !string.IsNullOrWhiteSpace(dr["pictureName"].ToString()) && dt.Columns.Contains("pictureSize") &&
                       dt.Columns.Contains("pictureFormat"))
                    {
                        onDemandVideo.PictureName = dr["pictureName"].ToString();
                    }
                    onDemandVideoModelsOrigin.Add(onDemandVideo);
                }
                // A workbook with the headers but no data rows is rejected here, after which the
                // temp file is removed.
                if (onDemandVideoModelsOrigin.Count == 0)
                {
                    responseResult.First = false;
                    responseResult.Fourth = "上传的文件没有视频信息的数据，请录入数据后上传";
                    responseResult.Success = false;
                    File.Delete(filePath);
                    ResponseWrite(responseResult);
                    return;
                }
                // Here the service instance comes from ServiceManager instead of being constructed
                // directly.
                var onDemandService = ServiceManager.GetByType(typeof(OnDemandService)) as OnDemandService;

                for (int i = 0; i < onDemandVideoModelsOrigin.Count; i++)
                {
                    // Rows are matched by name to films already in the target category. A row
                    // whose name finds no film there is skipped, so the import only updates
                    // existing films and never creates new ones.
                    onDemandVideoModelsOrigin[i].Id = onDemandService.GetWmFilmInfoByVodcateId(categoryId,
                        onDemandVideoModelsOrigin[i].Name);
                    if (string.IsNullOrEmpty(onDemandVideoModelsOrigin[i].Id)) { continue; }
                    string imageId = null;
                    imageId = null;
                    if (images != null)
                    {
                        Image img = null;
                        // The picture is looked up by its full path under directory, for example
                        // directory plus "poster1.png", matching how Import keyed the images. On a
                        // hit it is written to that path, disposed, and registered as a Category 2
                        // resource whose Path is /wardmedia/picture/ plus the name.
                        if (!string.IsNullOrEmpty(onDemandVideoModelsOrigin[i].PictureName) &&
                            images.TryGetValue(Path.Combine(directory, onDemandVideoModelsOrigin[i].PictureName), out img))
                        {
                            img.Save(Path.Combine(directory, onDemandVideoModelsOrigin[i].PictureName));
                            img.Dispose();
                            img = null;

                            var wmResourceModel = new WmResourceModel();
                            wmResourceModel.Name = onDemandVideoModelsOrigin[i].PictureName;
                            wmResourceModel.State = 1;
                            wmResourceModel.Category = 2;
                            wmResourceModel.Path = "/wardmedia/picture/" + wmResourceModel.Name;
                            wmResourceModel.Extension = Path.GetExtension(wmResourceModel.Path);
                            imageId = onDemandService.AddImageInfo(wmResourceModel, user);
                        }
                    }
                    // imageId stays null when the row has no picture name or no matching image,
                    // and that null is what is passed as IconResourceId.
                    onDemandVideoModelsOrigin[i].IconResourceId = imageId;
                    onDemandVideoModelsOrigin[i].CategoryId = categoryId;
                    onDemandVideoModelsOrigin[i].Enable = "1";
                    // Each film is updated on its own with the FTP settings and the session user.
                    // An exception on any row stops the loop, leaves the earlier rows updated, and
                    // goes to the catch.
                    onDemandService.ModifyVideoInfo(onDemandVideoModelsOrigin[i], WebConfiguration.FtpHostIP, WebConfiguration.FtpUserID, WebConfiguration.FtpPassword, user);
                }
                // The temp workbook is removed on every exit: each early return deletes it, and
                // the catch deletes it if it still exists, logging a failed delete instead of
                // throwing again.
                File.Delete(filePath);
                responseResult.First = true;
                responseResult.Success = true;
                ResponseWrite(responseResult);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
                try
                {
                    if (filePath != null && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    nlog.Error(ex);
                }
                ResponseWrite(responseResult);
            }
        }

        public void RetryUpload(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {    
                var onDemandVideoModel = JsonHelper.DeserializeObject<OnDemandVideoModel>(request.Params["data"]);
                var onDemandService = new OnDemandService();
                // The resource is fetched using the Id from the data payload. Its LocalPath is the
                // temporary upload copy that UpFTPVideoInfo and UpFTPVideoInfos record.
                WmResourceModel wmResource = onDemandService.SelectWmResourceByPath(onDemandVideoModel.Id);
                VideoConvertModel vc = new VideoConvertModel();
                vc.SourceFile = wmResource.LocalPath;
                // The thumbnail path sits in the mapped folder of the resource's Path, with the
                // same base name. A Path of /wardmedia/video/abc.mp4 gives abc.jpg in that folder,
                // with backslashes turned into forward slashes.
                vc.Jpg = Path.Combine(Path.GetDirectoryName(request.MapPath(wmResource.Path)), Path.GetFileNameWithoutExtension(wmResource.Path) + ".jpg").Replace("\\", "/");
                vc.DeleteSource = true;
                vc.Wm = wmResource.RescourceId;
                // The conversion task is serialized as XML into a new .tk file inside
                // VideoConvertFolder. This file is written before the resource state is updated,
                // so a failing update still leaves the task on disk.
                string ut = FileHelper.GetTempFile_TempFolder(VideoConvertFolder) + ".tk";
                XmlHelper.ToFile(vc, ut);
                // First and Success are set true whenever no exception occurs, whatever this
                // update returns, and the resource ID is sent back in Fifth.
                bool b = onDemandService.UpdateWmResourceByStateAndStateCode("0", "2", wmResource.RescourceId);
                responseResult.First = true;
                responseResult.Fifth = wmResource.RescourceId;
                nlog.Debug("{0}",wmResource.RescourceId);
                responseResult.Success = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
                responseResult.Success = false;
            }
            ResponseWrite(responseResult);
        }

        private void UpImageInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            UserModel result = HttpContext.Current.Session["USER"] as UserModel;
            try
            {
                // iconResourceId becomes the RescourceId of the new picture resource handed to
                // AddImageInfo.
                string iconResourceId = request.Params["iconResourceId"];
                if (!Directory.Exists(request.MapPath("/wardmedia/picture")))
                {
                    Directory.CreateDirectory(request.MapPath("/wardmedia/picture"));
                }
                // Expects the upload in the form field named Image. Only the jpg, jpeg, png, gif,
                // bmp and ico extensions pass, in any letter case, and the check runs before
                // anything is saved.
                var file = request.Files["Image"];
                string filename = Path.GetFileName(file.FileName);
                if (!Regex.IsMatch(filename, @"\.(jpg|jpeg|png|gif|bmp|ico)$", RegexOptions.IgnoreCase))
                {
                    responseResult.First = false;
                    responseResult.Success = false;
                    responseResult.Fourth = "不支持该格式图片";
                    ResponseWrite(responseResult);
                    return;
                }
                string radomName = StringHelper.GetRadomFileName();
                // The stored name is the random name plus the original extension, so photo.PNG
                // becomes the random name plus ".PNG" under /wardmedia/picture. That virtual path
                // is returned in Second, with the service result in Fifth.
                string fileTempPath = "/wardmedia/picture/" + radomName + Path.GetExtension(filename);
                string filePath = request.MapPath(fileTempPath);
                string _dir = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
                file.SaveAs(filePath);
                WmResourceModel rm = new WmResourceModel();
                var onDemandService = new OnDemandService();
                rm.Name = filename;
                rm.Path = fileTempPath.Replace("\\", "/");
                rm.State = 1;
                rm.Category = 2;
                rm.RescourceId = iconResourceId;
                rm.Extension = Path.GetExtension(rm.Path);
                string resMsg = onDemandService.AddImageInfo(rm, result); 
                responseResult.First = true;
                responseResult.Second = rm.Path;
                nlog.Debug("图片rm.Second={0}",responseResult.Second);
                responseResult.Fifth = resMsg;
                responseResult.Success = true;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
                responseResult.Fourth = e.Message;
                responseResult.Success = false;
            }
            ResponseWrite(responseResult);
        }

        /// <summary>
        /// Builds a ResourceModel with a new ID, the given path, size, category, user and duration,
        /// the current time, an empty Hash and State 0. For "a/b/clip.mp4", Name is "clip" and
        /// Extension is ".mp4".
        /// </summary>
        private ResourceModel NewResourceModel(string file, long size, string category, string uname, decimal duration)
        {
            ResourceModel rm = new ResourceModel();
            rm.Id = IDHelper.NewID();
            rm.Name = Path.GetFileNameWithoutExtension(file);
            rm.Path = file;
            rm.Size = size;
            rm.Extension = Path.GetExtension(file);
            rm.Category = category;
            rm.Hash = "";
            rm.ModifyTime = DateTime.Now;
            rm.ModifyUser = uname;
            rm.Duration = duration;
            rm.State = 0;
            return rm;
        }

        private void ModifyVideoInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            bool addWmFilmImg = false;
            try
            {
                OnDemandVideoModel onDemandVideoModel = JsonHelper.DeserializeObject<OnDemandVideoModel>(request.Params["data"]);
                UserModel result = HttpContext.Current.Session["USER"] as UserModel;
                var onDemandService = ServiceManager.GetByType(typeof(OnDemandService)) as OnDemandService;


                // Second carries the service's boolean, and First is true whenever the call
                // returns, even when that boolean is false. A failure sets First false but does
                // not set Fourth.
                addWmFilmImg = onDemandService.ModifyVideoInfo(onDemandVideoModel, WebConfiguration.FtpHostIP, WebConfiguration.FtpUserID, WebConfiguration.FtpPassword, result);
                responseResult.First = true;
                responseResult.Second = addWmFilmImg;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
            }
            ResponseWrite(responseResult);
        }
       
        private void CategoryTree(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseResult = new ResponseModel();
            try
            {
                string categoryName = request.Params["categoryName"];
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                int totalCount;
                string categorytype = request.Params["categorytype"];
                var user = HttpContext.Current.Session["USER"] as UserModel;
                categoryName = string.IsNullOrEmpty(categoryName) || string.IsNullOrWhiteSpace(categoryName) ? "" : categoryName;
                var onDemandService = new OnDemandService();

                // Same category query as GetAllCategoryInfo, except that the ward name is always
                // appended here, not only when categorytype is "1".
                List<OnDemandCategoryModel> onDemandCategoryList = onDemandService.GetAllCategoryInfo(start, limit, out totalCount, categoryName, user);
                    for (int i = 0; i < onDemandCategoryList.Count; i++)
                    {
                        if (onDemandCategoryList[i].Belong == "0")
                        {
                            onDemandCategoryList[i].WardName = "全院";
                        }
                        onDemandCategoryList[i].Name += "(" + onDemandCategoryList[i].WardName + ")";
                    }
                ExtPlayerTreeNodeModel extPlayerTreeNodeModels = new ExtPlayerTreeNodeModel();
                // BuildTree gives one flat node per category; every node is then marked as a leaf,
                // so the tree shows a single level with nothing to expand.
                extPlayerTreeNodeModels.Children = this.BuildTree("", onDemandCategoryList, true);
                for (int i = 0; i < extPlayerTreeNodeModels.Children.Count; i++)
                {
                    extPlayerTreeNodeModels.Children[i].Leaf = true;
                }
                responseResult.First = true;
                responseResult.Second = extPlayerTreeNodeModels.Children;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                responseResult.First = false;
            }
            ResponseWrite(responseResult);
        }

        /// <summary>
        /// Maps each category to one node in input order, with the category name as Text, zero
        /// counts, an empty Children list and Leaf false. nodeId and needPlayer do not affect the
        /// result, and no nesting is built.
        /// </summary>
        private List<ExtPlayerTreeNodeModel> BuildTree(string nodeId, List<OnDemandCategoryModel> userGroups,
                                                       bool needPlayer)
        {
            List<ExtPlayerTreeNodeModel> nodes = new List<ExtPlayerTreeNodeModel>();
            foreach (var userGroupModel in userGroups)
            {
                ExtPlayerTreeNodeModel node = new ExtPlayerTreeNodeModel();
                ((PlayerModel)node).Id = userGroupModel.Id;
                node.Text = userGroupModel.Name;
                node.Leaf = false;
                int totalCount = 0;
                int onlineCount = 0;
                node.TotalCount = totalCount;
                node.OnlineCount = onlineCount;
                node.Children = new List<ExtPlayerTreeNodeModel>();
                nodes.Add(node);

            }
            return nodes;
        }
    }
}
