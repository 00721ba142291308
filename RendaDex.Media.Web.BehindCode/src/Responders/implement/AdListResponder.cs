/*
 * Handles ad-list requests routed by the "action" request parameter: Process lower-cases it,
 * checks the permission for that action, and hands the current request and response to one private
 * handler. Every handler builds a ResponseModel, using First as the success flag, Second for the
 * payload and Fourth for an error message, and always ends by passing it to ResponseWrite, so
 * exceptions become a failed response instead of propagating. Services are fetched from
 * ServiceManager by type on each call, the logged-in user comes from the "USER" session entry, and
 * each successful change writes an "adListLog" action log with the client IP and the user's
 * account and name.
 */
using System;
using RendaDex.Media.Service;
using System.Collections.Generic;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.Web;
using System.Web;
using System.Text;
using RendaDex.Media.Model.File;
using System.IO;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 广告列表响应器。
    /// </summary>
    public class AdListResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        /// 响应器 ID。
        /// </summary>
        public string ID
        {
            // This value is the identifier the responder is known by; Process only acts on the
            // actions listed in its switch.
            get { return "adlist"; }
        }

        /// <summary>
        /// 响应器处理过程。
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // The action is lower-cased so "FindAll" and "findall" reach the same case; a missing
            // action stays null, matches no case, and the method returns without writing a
            // response.
            string action = request.Params["action"];
            if (null != action)
            {
                action = action.ToLower();
            }

            switch (action)
            {
                case "findall":
                    // Listing needs only the common permission, while each changing action needs
                    // its own named permission; when CheckPermission returns false the handler is
                    // never called.
                    if (!CheckPermission(CommonPermission, true))
                    {
                        return;
                    }
                    this.FindAll(request, response);
                    return;

                case "create":
                    if (!CheckPermission("ad_NewAdList", true))
                    {
                        return;
                    }
                    this.Create(request, response);
                    return;

                case "modify":
                    if (!CheckPermission("ad_ModifyAdList", true))
                    {
                        return;
                    }
                    this.Modify(request, response);
                    return;

                case "delete":
                    if (!CheckPermission("ad_DeleteAdList", true))
                    {
                        return;
                    }
                    this.Delete(request, response);
                    return;

                case "copy":
                    if (!CheckPermission("ad_CopyAdList", true))
                    {
                        return;
                    }
                    this.Copy(request, response);
                    return;
            }
        }

        #endregion

        /// <summary>
        /// 删除。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            string data = request.Params["data"];

            try
            {
                // "data" is a JSON array of ad-list ids, for example ["a","b"], and the same list
                // drives the ad lookup, the name list and the delete.
                List<string> adListIds = JsonHelper.DeserializeObject<List<string>>(data);
                AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                StringBuilder sb = new StringBuilder();

                AdService adservice = ServiceManager.GetByType(typeof(AdService)) as AdService;
                List<string> deviceIds = new List<string>();
                List<string> adIds = new List<string>();

                // The ads of every list, and from them the device ids, are collected before Delete
                // runs, so the devices to synchronize are found while the lists and their ads can
                // still be looked up.
                foreach (string adListId in adListIds)
                {
                    foreach (AdModel ad in adservice.FindByAdListId(adListId))
                    {
                        adIds.Add(ad.Id);
                    }
                }

                deviceIds = adservice.FindDeviceIds(adIds);

                // Builds the comma-separated names for the log: for lists named "A" and "B" the
                // builder holds "A,B," and the Remove below drops the trailing comma, giving
                // "A,B".
                foreach (string id in adListIds)
                {
                    sb.AppendFormat("{0},", service.FindById(id).Name);
                }
                sb.Remove(sb.Length - 1, 1);

                bool result = service.Delete(adListIds);
                resp.First = result;

                if (result)
                {
                    // Devices are synchronized only when the delete succeeded, using the device
                    // ids gathered before deletion.
                    MediaServerTool.SynchronizeAdList(deviceIds);
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    service.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("Delete ad list") + ": " + sb.ToString(),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "adListLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                }
            }
            catch (Exception e)
            {
                resp.First = false;
                resp.Fourth = e.Message;
            }

            this.ResponseWrite(resp);
        }

        /// <summary>
        /// 修改。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            string data = request.Params["data"];

            try
            {
                // "data" is a JSON AdListModel carrying its Id; the whole model is passed to
                // Modify and echoed back in Second whatever the result.
                AdListModel adList = JsonHelper.DeserializeObject<AdListModel>(data);
                AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                // An owner is filled in only when the list has none and the current account is one
                // SystemUserConfiguration recognizes; otherwise CreateUserId stays as the client
                // sent it.
                if (string.IsNullOrEmpty(adList.CreateUserId) && SystemUserConfiguration.HasAccount(user.Account))
                {
                    adList.CreateUserId = user.Id;
                }

                bool result = service.Modify(adList);
                resp.First = result;
                resp.Second = adList;

                if (result)
                {
                    service.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("Modify ad list") + ": " + adList.Name,
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "adListLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                }
            }
            catch (Exception e)
            {
                resp.First = false;
                resp.Fourth = e.Message;
            }

            this.ResponseWrite(resp);
        }

        /// <summary>
        /// 新建。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Create(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();
            string data = request.Params["data"];

            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                AdListModel adList = JsonHelper.DeserializeObject<AdListModel>(data);

                // When the JSON yields null, nothing is added and the response is written with
                // First left unset and no message.
                if (adList != null)
                {
                    if (string.IsNullOrEmpty(adList.CreateUserId) && SystemUserConfiguration.HasAccount(user.Account))
                    {
                        adList.CreateUserId = user.Id;
                    }
                    adList.CreateTime = DateTime.Now;

                    AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                    string id = service.Add(adList);

                    // Add returns the new record's id, and a null or empty id is treated as
                    // failure.
                    if (string.IsNullOrEmpty(id))
                    {
                        resp.First = false;
                    }
                    else
                    {
                        resp.First = true;
                        // The id is copied onto the model so the client gets the stored record's
                        // key in Second; CreateTime is stamped again, so the returned time can be
                        // slightly later than the one passed to Add.
                        adList.Id = id;
                        adList.CreateTime = DateTime.Now;
                        resp.Second = adList;

                        service.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("New ad List") + ": " + adList.Name,
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "adListLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                }
            }
            catch (Exception e)
            {
                resp.First = false;
                resp.Fourth = e.Message;
            }

            this.ResponseWrite(resp);
        }

        /// <summary>
        /// 查找所有。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void FindAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel resp = new ResponseModel();

            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;

                // System accounts and users allowed to view others' ads get every list; everyone
                // else gets only the lists FindByUserId returns for their own id.
                if (SystemUserConfiguration.HasAccount(user.Account) || this.PermissionAdViewOthers(user))
                {
                    resp.Second = service.FindAll();
                }
                else
                {
                    resp.Second = service.FindByUserId(user.Id);
                }

                resp.First = true;
            }
            catch (Exception e)
            {
                resp.First = false;
                resp.Fourth = e.Message;
            }

            this.ResponseWrite(resp);
        }

        /// <summary>
        /// 复制广告列表。
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Copy(HttpRequest request, HttpResponse response)
        {
            // adListId picks the source list and name becomes the copy's name; both are taken from
            // the request as sent.
            string adListId = request.Params["adListId"];
            string name = request.Params["name"];
            ResponseModel resp = new ResponseModel();

            try
            {
                AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                AdListModel model = service.FindById(adListId);

                if (model != null)
                {
                    model.Name = name;
                    // The loaded model is reused as the new list: its name is replaced and its Id
                    // cleared before it is handed to Copy together with the ads below.
                    model.Id = string.Empty;

                    AdService adservice = ServiceManager.GetByType(typeof(AdService)) as AdService;
                    List<AdModel> adList = adservice.FindByAdListId(adListId);

                    // One timestamp is shared, so every copied ad gets the same SendTime, and one
                    // fixed defTime fills all review and modification times.
                    DateTime now = DateTime.Now;
                    DateTime defTime = new DateTime(1990, 1, 1);
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                    // Each ad of the source list is reset to a freshly submitted state: the
                    // current user becomes the sender, the state becomes "unchecked", and the
                    // check, uncheck, modify and resubmit user ids are emptied.
                    foreach (AdModel ad in adList)
                    {
                        ad.Id = string.Empty;
                        ad.SendTime = now;
                        ad.CheckTime = defTime;
                        ad.UncheckTime = defTime;
                        ad.ModifyTime = defTime;
                        ad.ResubmitTime = defTime;
                        ad.State = "unchecked";

                        ad.SendUserId = user.Id;
                        ad.CheckUserId = string.Empty;
                        ad.UncheckUserId = string.Empty;
                        ad.ModifyUserId = string.Empty;
                        ad.ResubmitUserId = string.Empty;
                    }

                    bool result = service.Copy(model, adList);
                    resp.First = result;
                    resp.Second = model;

                    if (result)
                    {
                        // The copy is logged with the same "New ad List" text that Create uses,
                        // followed by the new name.
                        service.AddActionLog(new ActionLogModel()
                            {
                                Actions = Translate("New ad List") + ": " + model.Name,
                                Ip = ClientTool.GetIpAddress(),
                                Time = DateTime.Now,
                                Type = "adListLog",
                                Account = user.Account,
                                UserName = user.Name
                            });
                    }
                }
                else
                {
                    // A source id that matches no list gets the "ad list not exist" message rather
                    // than an exception.
                    resp.First = false;
                    resp.Fourth = "ad list not exist";
                }
            }
            catch (Exception e)
            {
                resp.First = false;
                resp.Fourth = e.Message;
            }
            this.ResponseWrite(resp);
        }
    }
}
