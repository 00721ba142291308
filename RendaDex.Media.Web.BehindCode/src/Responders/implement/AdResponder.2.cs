/*
 * Handles ad requests. Process lowercases the action parameter, checks the permission for it, and
 * dispatches to a handler. The handlers read a JSON data parameter and call AdService with the
 * session user's Id. When the service reports success they write an adLog action entry naming the
 * affected ads. Each handler normally ends by writing a ResponseModel whose First holds the
 * outcome, Fourth any exception message and, for queries, Second the ads. Save also fills state
 * and time fields before saving, can approve the saved ads, and asks MediaServerTool to resync the
 * ad lists of the devices involved.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 广告资源responder
    /// </summary>
    public class AdResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "ad"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Lowercasing makes the match case-insensitive, so "FindByAdListId" reaches the first
            // case.
            string action = request.Params.Get("action").ToLower();
            // An unknown action, or a failed permission check, means Process itself writes no
            // response.
            switch (action)
            {
                case "findbyadlistid":
                    if (CheckPermission("selectAll"))
                        FindByAdListId(request, response);
                    break;
                case "save":
                    if (CheckPermission("ad_NewAd"))
                        Save(request, response);
                    break;
                case "delete":
                    // Either delete permission passes here; Delete then checks ad_DeleteOthersAd
                    // again for each ad the user did not send.
                    if (CheckPermission(new string[] { "ad_DeleteOwnAd", "ad_DeleteOthersAd" }, Logical.Or))
                        Delete(request, response);
                    break;
                case "check":
                    if (CheckPermission("ad_Check"))
                        Check(request, response);
                    break;
                case "uncheck":
                    if (CheckPermission("ad_Dismiss"))
                        Uncheck(request, response);
                    break;
                case "resubmit":
                    if (CheckPermission("ad_Resubmit"))
                        Resubmit(request, response);
                    break;

            }
        }

        /// <summary>
        /// Resubmit, Uncheck and Check share one shape: deserialize a JSON array of ids, call the
        /// service with the user's Id, and log only when it returns true.
        /// </summary>
        private void Resubmit(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                AdService tmS = ServiceManager.GetByType(typeof(AdService)) as AdService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // user is taken from the session without a null check, so a missing session user
                // ends up as an exception in the catch below.
                bool flag = tmS.Resubmit(ids, user.Id);
                rm.First = flag;
                if (flag)
                {
                    //log
                    StringBuilder nameSb = new StringBuilder();
                    //插入日志表
                    foreach (var am in tmS.FindByIds(ids))
                    {
                        // Names are read back by id after the change and joined with trailing
                        // commas; ads A and B give "A,B,", which the Remove below trims to "A,B".
                        nameSb.AppendFormat("{0},", am.Name);
                    }
                    nameSb.Remove(nameSb.Length - 1, 1);
                    tmS.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("ReSubmit") + Translate("Ad") + ": " + nameSb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "adLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                // Any failure, whether bad JSON or a service exception, reports false with the
                // exception text in Fourth.
                rm.First = false;
                rm.Fourth = e.Message;
            }
            // Reached after both the try and the catch, so every path through this method writes a
            // response.
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// Dismisses the listed ads through UnCheck and logs them under the Uncheck text.
        /// </summary>
        private void Uncheck(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                AdService tmS = ServiceManager.GetByType(typeof(AdService)) as AdService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                bool flag = tmS.UnCheck(ids, user.Id);
                rm.First = flag;
                if (flag)
                {
                    //log
                    StringBuilder nameSb = new StringBuilder();
                    //插入日志表
                    foreach (var am in tmS.FindByIds(ids))
                    {
                        nameSb.AppendFormat("{0},", am.Name);
                    }
                    nameSb.Remove(nameSb.Length - 1, 1);
                    tmS.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Uncheck") + Translate("Ad") + ": " + nameSb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "adLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// Approves the listed ads; Save calls the same service Check for its auto-approve option.
        /// </summary>
        private void Check(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                AdService tmS = ServiceManager.GetByType(typeof(AdService)) as AdService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                bool flag = tmS.Check(ids, user.Id);
                rm.First = flag;
                if (flag)
                {
                    //log
                    StringBuilder nameSb = new StringBuilder();
                    //插入日志表
                    foreach (var am in tmS.FindByIds(ids))
                    {
                        nameSb.AppendFormat("{0},", am.Name);
                    }
                    nameSb.Remove(nameSb.Length - 1, 1);
                    tmS.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Check") + Translate("Ad") + ": " + nameSb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "adLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch (Exception e)
            {
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// Names are gathered before Dete is called, and the same loop enforces the ownership rule
        /// for every listed ad.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel rm = new ResponseModel();
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(data);
                AdService tmS = ServiceManager.GetByType(typeof(AdService)) as AdService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                //log
                StringBuilder nameSb = new StringBuilder();
                //插入日志表
                foreach (var am in tmS.FindByIds(ids))
                {
                    nameSb.AppendFormat("{0},", am.Name);
                    // Example: a user holding only ad_DeleteOwnAd lists one own ad and one from
                    // another user. The method returns on the second ad, nothing is deleted, and
                    // the return skips ResponseWrite, so no response is written here.
                    if (am.SendUserId != user.Id && !CheckPermission("ad_DeleteOthersAd"))
                        return;
                }
                nameSb.Remove(nameSb.Length - 1, 1);

                // Dete is reached only after every listed ad passed the ownership check.
                bool flag = tmS.Dete(ids);
                rm.First = flag;
                if (flag)
                {
                    tmS.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Delete") + Translate("Ad") + ": " + nameSb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "adLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }

            }
            catch (Exception e)
            {
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);
        }

        private void Save(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            // autoCheck is lowercased here, and the later test compares it with "true".
            string autoCheck = request.Params.Get("autoCheck").ToLower();
            ResponseModel rm = new ResponseModel();
            //用于控制通知播放器端发送资源的标志
            bool flag = false;
            try
            {
                List<AdModel> ams = JsonHelper.DeserializeObject<List<AdModel>>(data);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                DateTime now = DateTime.Now;
                // dt is the fixed time written into the unset time fields of new ads and into
                // BeginTime of ads that are not timed.
                DateTime dt = new DateTime(1990, 1, 1);

                StringBuilder newSb = new StringBuilder();
                StringBuilder modifySb = new StringBuilder(); 
                //处理广告状态
                foreach (var item in ams)
                {
                    // An empty Id marks a new ad. It starts unchecked, is stamped with the send
                    // time and sender, and its check, uncheck, modify and resubmit times get dt.
                    // Ads with an Id only get a modify time and user.
                    if (string.IsNullOrEmpty(item.Id))
                    {
                        item.CheckTime = dt;
                        item.UncheckTime = dt;
                        item.ModifyTime = dt;
                        item.ResubmitTime = dt;

                        item.State = "unchecked";
                        item.SendTime = now;

                        item.SendUserId = user.Id;
                        newSb.AppendFormat("{0},", item.Name);
                    }
                    else
                    {
                        //修改属性
                        item.ModifyTime = now;
                        item.ModifyUserId = user.Id;
                        modifySb.AppendFormat("{0},", item.Name);
                    }
                    if (item.IsTiming)
                    {
                        //修改开始时间
                        item.BeginTime = new DateTime(item.BeginDate.Year, item.BeginDate.Month, item.BeginDate.Day, item.BeginTime.Hour, item.BeginTime.Minute, item.BeginTime.Second);
                    }
                    else
                    {
                        item.BeginTime = dt;
                    }
                }
                AdService tmS = ServiceManager.GetByType(typeof(AdService)) as AdService;
                // Everything after this runs only when Save returns true. rm.First reports this
                // result, not the auto-approve result.
                flag = tmS.Save(ams);
                if (flag)
                {
                    List<string> ids = new List<string>();
                    foreach (var item in ams)
                    {
                        // Ids are read from the models after Save, and both the approval and the
                        // device lookup use this list.
                        ids.Add(item.Id);
                    }
                    //根据请求中的autoCheck字段判断如果为true则自动审核
                    if (!string.IsNullOrEmpty(autoCheck) && autoCheck.ToLower() == "true")
                    {
                        List<string> unapprovedIds = new List<string>();
                        foreach (var item in ams)
                        {
                            // Ads whose State arrived as "checkfailed" are skipped, while new ads
                            // are "unchecked" from the loop above and get approved. Check's return
                            // value is ignored and no Check log entry is written.
                            if (item.State != "checkfailed")
                            {
                                unapprovedIds.Add(item.Id);
                            }
                        }
                        tmS.Check(unapprovedIds, user.Id);
                    }

                    // Device ids are looked up for all saved ads, not only the approved ones.
                    List<string> deviceIds = tmS.FindDeviceIds(ids);
                    //通知src服务器保存广告列表文件
                    MediaServerTool.SynchronizeAdList(deviceIds);

                    //save log
                    //插入日志表
                    if (newSb.Length > 0)
                    {
                        // The length test keeps Remove from running on an empty builder when the
                        // batch held no new ads; the modified list is guarded the same way.
                        newSb.Remove(newSb.Length - 1, 1);
                        tmS.AddActionLog(new ActionLogModel
                        {
                            Actions = Translate("New") + Translate("Ad") + ": " + newSb.ToString(),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "adLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                    if (modifySb.Length > 0)
                    {
                        modifySb.Remove(modifySb.Length - 1, 1);
                        tmS.AddActionLog(new ActionLogModel
                        {
                            Actions = Translate("Modify") + Translate("Ad") + ": " + modifySb.ToString(),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "adLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                }

                rm.First = flag;
            }
            catch (Exception e)
            {
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// 根据广告列表id查询广告
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindByAdListId(HttpRequest request, HttpResponse response)
        {
            string adListId = request.Params.Get("adListId");
            string createUserPermission = request.Params.Get("createUserPermission");
            ResponseModel rm = new ResponseModel();
            try
            {
                AdService tmS = ServiceManager.GetByType(typeof(AdService)) as AdService;
                List<AdModel> ams = tmS.FindByAdListId(adListId);
                UserModel currentUser = HttpContext.Current.Session["USER"] as UserModel;
                //广告要绑制在广告列表的对象中所以单独加一个permission
                bool viewOthers = SystemUserConfiguration.HasAccount(currentUser.Account) || PermissionAdViewOthers(currentUser);
                // "all" with viewOthers returns every ad, while "all" without it falls through to
                // the user's own ads. "other" without viewOthers, or any unknown value, leaves
                // Second unset while First is still true.
                if (createUserPermission == "all" && viewOthers)
                {
                    rm.Second = ams;
                }
                else if (createUserPermission == "own" || createUserPermission == "all")
                {
                    // These LINQ queries are deferred, so the filter runs only when Second is
                    // enumerated later.
                    rm.Second = from m in ams where m.SendUserId == currentUser.Id select m;
                }
                else if (createUserPermission == "other" && viewOthers)
                {
                    rm.Second = from m in ams where m.SendUserId != currentUser.Id select m;
                }
                rm.First = true;
            }
            catch (Exception e)
            {
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);
        }

    }
}
