/*
 * Handles queue-user requests by reading the action parameter and handing the request to one
 * handler per operation. Each handler fetches its service from ServiceManager, calls it, and
 * writes the outcome back through ResponseWrite. Most handlers fill a ResponseModel the same way:
 * First is the success flag, Second the payload, Third a total count, and Fourth the exception
 * message when anything inside the try block throws. Passwords are cleared on user records before
 * they are sent. Photos travel as strings that Save stores as UTF-8 bytes and GetByUserID turns
 * back into text. Password changes come in two forms: one checks staff credentials through
 * StaffService, the other checks a queue user's stored password directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using System.IO;

using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using Queue.Helper;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Answers under the ID "queueuser"; Process picks the handler from the request's action value.
    /// </summary>
    public class QueueUserResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "queueuser";
            }
        }

        public void Process()
        {
            HttpRequest Request = HttpContext.Current.Request;
            HttpResponse Response = HttpContext.Current.Response;

            // The action is lower-cased, so matching ignores case: "FindPage" and "findpage" both
            // reach FindPage. A value that matches no case falls through the switch, and nothing
            // is written to the response.
            string method = Request.Params.Get("action").ToLower();
            switch (method)
            {
                case "findpage":
                    FindPage(Request, Response);
                    break;
                case "findcombo":
                    FindCombo(Request, Response);
                    break;
                case "getbywinid":
                    GetByWinID(Request, Response);
                    break;
                case "getbyuserid":
                    GetByUserID(Request, Response);
                    break;
                case "deletebyid":
                    DeleteByID(Request, Response);
                    break;
                case "save":
                    Save(Request, Response);
                    break;
                case "upload":
                    Upload(Request, Response);
                    break;
                case "modifypassword":
                    ModifyPassword(Request, Response);
                    break;
                case "modifypasswordfromcaller":
                    ModifyPasswordFromCaller(Request, Response);
                    break;
            }
        }

        private void FindPage(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                string account = request.Params.Get("account");
                string userName = request.Params.Get("userName");

                string par = string.Empty;
                int page = 0;
                par = request.Params.Get("page");
                // Page defaults to 0 and limit to 1 when the parameter is absent or empty. A
                // non-numeric value makes Convert.ToInt32 throw, and the catch turns that into
                // First = false with the conversion message in Fourth.
                if (!string.IsNullOrEmpty(par)) { page = Convert.ToInt32(par); }
                int limit = 1;
                par = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(par)) { limit = Convert.ToInt32(par); }

                QueueUserService service = ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService;
                // 取分页数据
                var result = service.FindPage(page, limit, account, userName);
                // Each returned user has Password set to null before serialization, so the page
                // goes out without it.
                result.Objs.ForEach(o => o.Password = null);
                resultData.First = true;
                resultData.Second = result.Objs;
                resultData.Third = result.Total;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }

            ResponseWrite(resultData, false);
        }

        private void FindCombo(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                string account = request.Params.Get("account");
                string userName = request.Params.Get("userName");

                QueueUserService service = ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService;
                var result = service.FindCombo(account, userName);
                resultData.First = true;
                // Only one key/value pair per user is returned. For example, a user with UserName
                // "Op1" and Account "a01" becomes { Key = its UserID, Value = "Op1(a01)" }.
                resultData.Second = result.Objs.Select(o => new { Key = o.UserID, Value = o.UserName + "(" + o.Account + ")" });
                resultData.Third = result.Total;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }

            ResponseWrite(resultData, false);
        }

        private void GetByWinID(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                string winID = request.Params.Get("winID");

                QueueUserService service = ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService;
                var result = service.GetByWinID(winID);
                result.ForEach(o => o.Password = null);
                resultData.First = true;
                resultData.Second = result;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }

        private void GetByUserID(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                string userid = request.Params.Get("userid");

                QueueUserService service = ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService;
                var result = service.GetByUserID(userid);
                // The photo is stored as the UTF-8 bytes of the string sent to Save, so decoding
                // it yields that same string again. The string goes out in C1 while Photo is
                // emptied, and a null Photo becomes an empty string.
                result.C1 = Encoding.UTF8.GetString(result.Photo ?? new byte[0]);
                result.Photo = new byte[0];
                result.Password = null;
                resultData.First = true;
                resultData.Second = result;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }

        private void DeleteByID(HttpRequest request, HttpResponse response)
        {
            // ids is expected to be a JSON array of user IDs, such as ["id1","id2"]. Anything that
            // throws during deserialization or deletion is reported through Fourth.
            var ids = request.Params.Get("ids");
            ResponseModel resultData = new ResponseModel();
            try
            {
                List<string> objs = JsonHelper.DeserializeObject<List<string>>(ids);
                QueueUserService service = ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService;
                service.Delete(objs);
                resultData.First = true;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }

        private void Save(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                var data = request.Params.Get("data");
                var photostr = request.Params.Get("photostr");
                // data holds the user as JSON, and photostr holds the photo as a string that is
                // kept exactly as sent.
                queueuser obj = JsonHelper.DeserializeObject<queueuser>(data);
                QueueUserService service = ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService;
                // 原始图片，压缩图片
                byte[] bImg = new byte[photostr.Length];

                // Photo holds the UTF-8 bytes of photostr as received, not a decoded image, which
                // is why GetByUserID can decode it back to the same string.
                bImg = Encoding.UTF8.GetBytes(photostr);
                obj.Photo = bImg;
                //// 原始图片的时间标记
                if (string.IsNullOrEmpty(obj.UserID))
                {
                    // An empty UserID marks a new user, which gets a fresh ID from IDHelper and a
                    // PhotoHash stamped from the current time.
                    obj.UserID = IDHelper.NewID().ToString();
                    obj.PhotoHash = DateTime.Now.ToString("yyyyMMddhhmmssff");
                }
                else
                {
                    // For an existing user, the stored record supplies what the request may leave
                    // out. A blank Password keeps the old one, so a save that omits the password
                    // does not erase it.
                    var oldObj = service.GetByUserID(obj.UserID);
                    if (string.IsNullOrEmpty(obj.Password))
                    {
                        obj.Password = oldObj.Password;
                    }
                    // PhotoHash changes only when the photo string differs from the stored one.
                    // Resubmitting the same photostr keeps oldObj.PhotoHash, while a different
                    // string gets a new time stamp. A stored null photo compares as an empty
                    // string.
                    if (Encoding.UTF8.GetString(oldObj.Photo ?? new byte[0]) != photostr)
                    {
                        obj.PhotoHash = DateTime.Now.ToString("yyyyMMddhhmmssff");
                    }
                    else
                    {
                        obj.PhotoHash = oldObj.PhotoHash;
                    }
                }

                service.Save(obj);
                resultData.First = true;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }

        private void Upload(HttpRequest request, HttpResponse response)
        {
            // The upload is written under the path MapPath resolves for this folder. Its file name
            // is a new IDHelper ID plus the original extension, so uploads with the same original
            // name land in separate files.
            string tempFolder = "/opt/temp";
            ResourceService resourceService = ServiceManager.GetByType(typeof(ResourceService)) as ResourceService;
            bool isSuccess = false;
            // 预览图片的base64编码
            string fileToviewBase64 = string.Empty;

            if (!isSuccess)
            {
                List<string> savePaths = new List<string>();
                try
                {
                    if (request.Files.Count > 0)
                    {
                        // Only the first posted file is used. With no files, nothing is saved and
                        // the reply still has ResultState true, with an empty base64 part after
                        // the data URI prefix.
                        HttpPostedFile file = request.Files[0];
                        string fileName = Path.GetFileName(file.FileName);
                        string guid = IDHelper.NewID().ToString();
                        string fex = Path.GetExtension(fileName);
                        fileName = guid + fex;
                        string fileToSave = tempFolder + "/" + fileName;
                        string path = HttpContext.Current.Request.MapPath(tempFolder);
                        string savePath = Path.Combine(path, fileName);
                        file.SaveAs(savePath);
                        string thumbSavePath = Path.Combine(path, guid + ".thumb." + fex);
                        // A thumbnail named from the same ID is written next to the saved file
                        // using the arguments 300, 300 and 100. Its bytes are then returned as
                        // base64 inside a data URI, so the reply carries the preview image itself.
                        RendaDex.Media.Constant.tools.ImageHelper.GetPicThumbnail(savePath, thumbSavePath, 300, 300, 100, false);
                        // 制作预览的base64码
                        fileToviewBase64 = Convert.ToBase64String(File.ReadAllBytes(thumbSavePath));
                        isSuccess = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while saving or thumbnailing is logged and answered with
                    // ResultState false and the text UploadFailed. The return keeps the success
                    // reply from also being written. This handler replies with
                    // ResultState/ResultContent rather than a ResponseModel.
                    nlog.Error(ex);
                    ResponseWrite(new { ResultState = false, ResultContent = "UploadFailed" });
                    return;
                }
            }
            // 返回信息
            ResponseWrite(new { ResultState = true, ResultContent = "data:image/png;base64," + fileToviewBase64 });
        }

        /// <summary>
        /// App调用的方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void ModifyPassword(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            var account = request.Params.Get("account");
            var pwd = request.Params.Get("pwd");
            var newPwd = request.Params.Get("newPwd");
            var newPwdConfirm = request.Params.Get("newPwdConfirm");
            var deviceId = request.Params.Get("deviceId");
            try
            {
                // newPwd must equal newPwdConfirm and be at least three characters long: "ab" is
                // rejected and "abc" accepted. Each failed check throws, and its message ends up
                // in Fourth.
                if (newPwd != newPwdConfirm)
                    throw new Exception("两次密码输入不一致");
                if (newPwd.Length < 3)
                    throw new Exception("密码的长度必须大于3位");

                StaffService staffServ = ServiceManager.GetByType(typeof(StaffService)) as StaffService;
                // FindByStaff checks the account, the old password and deviceId together; a null
                // result means no match. The result of Modify then becomes the success flag rather
                // than a fixed true.
                var staff = staffServ.FindByStaff(account, pwd, deviceId);
                if (staff == null)
                    throw new Exception("工号或密码错误");
                staff.Password = newPwd;
                resultData.First = staffServ.Modify(staff);
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
                nlog.Error(e);
            }

            ResponseWrite(resultData, false);
        }

        /// <summary>
        /// 取号机调用的方法
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void ModifyPasswordFromCaller(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            var account = request.Params.Get("account");
            var pwd = request.Params.Get("pwd");
            var newPwd = request.Params.Get("newPwd");
            var newPwdConfirm = request.Params.Get("newPwdConfirm");
            try
            {
                if (newPwd != newPwdConfirm)
                    throw new Exception("两次密码输入不一致");
                if (newPwd.Length < 3)
                    throw new Exception("密码的长度必须大于3位");
                QueueUserService queueUserSvr = ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService;
                var queueUser = queueUserSvr.GetByAccount(account);
                // This variant checks the queue user directly. The account must exist, and its
                // stored Password must equal pwd by exact, case-sensitive comparison before the
                // new password is saved through QueueUserService.
                if (queueUser == null || !queueUser.Password.Equals(pwd))
                    throw new Exception("账号或密码错误");
                queueUser.Password = newPwd;
                queueUserSvr.Save(queueUser);
                resultData.First = true;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
                nlog.Error(e);
            }

            ResponseWrite(resultData, false);
        }

        private string FilterBadNameCharacter(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            // Removes every run of the listed punctuation and space characters, so "a b<c>"
            // becomes "abc". Null or empty input returns an empty string.
            string pattern = @"[`!@#$%^&*\(\)+=:;""'|\\<,>?/\[\]\{\} ]+";
            value = Regex.Replace(value, pattern, string.Empty);
            return value;
        }
    }
}
