/*
 * Handles ad list requests. Process reads the action parameter, lowercases it, and routes to
 * find-all, create, modify, delete or copy. Each handler reads its input from the request, calls
 * AdListService from ServiceManager (and AdService for delete and copy), and writes one
 * ResponseModel back through ResponseWrite. In every handler First carries success, Second the
 * resulting list or lists, and Fourth the exception message when any step throws, because each
 * body catches all exceptions. The signed-in user comes from the USER session entry and supplies
 * the account and name for the action log written after each successful change.
 */
using System;
using System.Collections.Generic;
using System.Text;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using System.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Service;
using RendaDex.Media.Model.File;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Registered under the id adlist. Every handler has the same shape: build a ResponseModel, do
    /// the work in a try block, then always finish with a single ResponseWrite call, so a failure
    /// still produces a response.
    /// </summary>
    public class AdListResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "adlist"; }
        }

        /// <summary>
        /// Action matching ignores case because the value is lowercased before the switch. An
        /// action not listed here runs no handler, and this responder writes nothing for it.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "findall":
                    FindAll(request, response);
                    break;
                case "create":
                    Create(request, response);
                    break;
                case "modify":
                    Modify(request, response);
                    break;
                case "delete":
                    Delete(request, response);
                    break;
                case "copy":
                    Copy(request, response);
                    break;
            }
        }

        /// <summary>
        /// Expects data to be a JSON array of list ids. Before deleting, it gathers every ad in
        /// those lists, asks AdService for the device ids tied to those ads, and builds a
        /// comma-joined list of the list names. This way the device set and the log text are both
        /// read while the lists still exist. After a successful delete, those devices are
        /// resynchronised through MediaServerTool and one log entry names all the removed lists.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            ResponseModel state = new ResponseModel();
            string parameter = request.Params.Get("data");
            try
            {
                List<string> ids = JsonHelper.DeserializeObject<List<string>>(parameter);
                AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                StringBuilder sb = new StringBuilder();
                AdService adService = ServiceManager.GetByType(typeof(AdService)) as AdService;
                List<string> deviceIds = new List<string>();
                List<string> adIds = new List<string>();
                // A list id repeated in the input adds its ads to adIds twice.
                foreach (string id in ids)
                {
                    foreach (AdModel ad in adService.FindByAdListId(id))
                    {
                        adIds.Add(ad.Id);
                    }
                }
                // One call covers the ads of all the lists together, rather than one call per
                // list.
                deviceIds = adService.FindDeviceIds(adIds);
                foreach (string id in ids)
                {
                    // Worked example: for ids of lists named A and B, the builder holds "A,B,"
                    // before the trailing comma is cut.
                    sb.AppendFormat("{0},", service.FindById(id).Name);
                }
                // Drops the trailing comma. With an empty id array the builder is empty, so Remove
                // throws and the catch reports failure before anything is deleted.
                sb.Remove(sb.Length - 1, 1);
                bool result = service.Delete(ids);
                state.First = result;
                if (result)
                {
                    // Devices are told to resync only on success, using the ids gathered before
                    // the delete.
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
                state.First = false;
                state.Fourth = e.Message;
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// Expects data to be the whole list as JSON. A list without a CreateUserId gets the
        /// caller's id only when the caller's account is listed by SystemUserConfiguration;
        /// otherwise the owner field is saved as sent. The submitted model is echoed in Second
        /// whether or not the save succeeds.
        /// </summary>
        private void Modify(HttpRequest request, HttpResponse response)
        {
            ResponseModel state = new ResponseModel();
            string parameter = request.Params.Get("data");
            try
            {
                AdListModel adlist = JsonHelper.DeserializeObject<AdListModel>(parameter);
                AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                if (string.IsNullOrEmpty(adlist.CreateUserId)
                    && Utility.SystemUserConfiguration.HasAccount(user.Account))
                {
                    adlist.CreateUserId = user.Id;
                }
                bool result = service.Modify(adlist);
                state.First = result;
                state.Second = adlist;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Modify ad list") + ": " + adlist.Name,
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
                state.First = false;
                state.Fourth = e.Message;
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// Stamps CreateTime, adds the list, and treats a null or empty id from Add as failure. If
        /// data deserializes to null, every branch is skipped and the response carries whatever a
        /// fresh ResponseModel holds.
        /// </summary>
        private void Create(HttpRequest request, HttpResponse response)
        {
            ResponseModel state = new ResponseModel();
            string parameter = request.Params.Get("data");
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                AdListModel adlist = JsonHelper.DeserializeObject<AdListModel>(parameter);
                if (adlist != null)
                {
                    // The same owner rule as in Modify: only accounts listed by
                    // SystemUserConfiguration fill in a missing CreateUserId with their own id.
                    if (string.IsNullOrEmpty(adlist.CreateUserId)
                        && Utility.SystemUserConfiguration.HasAccount(user.Account))
                    {
                        adlist.CreateUserId = user.Id;
                    }
                    adlist.CreateTime = DateTime.Now;
                    AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                    string id = service.Add(adlist);
                    if (string.IsNullOrEmpty(id))
                        state.First = false;
                    else
                    {
                        state.First = true;
                        // The new id is copied onto the model and CreateTime is stamped again. The
                        // echoed model therefore shows a time taken after the insert, not the one
                        // passed to Add.
                        adlist.Id = id;
                        adlist.CreateTime = DateTime.Now;
                        state.Second = adlist;
                        service.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("New ad List") + ": " + adlist.Name,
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
                state.First = false;
                state.Fourth = e.Message;
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// Accounts listed by SystemUserConfiguration, and users who pass PermissionAdViewOthers,
        /// get every list. Everyone else gets only the lists found by their own user id.
        /// </summary>
        private void FindAll(HttpRequest request, HttpResponse response)
        {
            ResponseModel state = new ResponseModel();
            try
            {
               UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                if (Utility.SystemUserConfiguration.HasAccount(user.Account)
                    || PermissionAdViewOthers(user))
                {
                    state.Second = service.FindAll();
                }
                else
                {
                    state.Second = service.FindByUserId(user.Id);
                }
                state.First = true;
            }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.Message;
            }
            ResponseWrite(state, false);
        }

        /// <summary>
        /// Reads adListId and the new name as plain parameters, not JSON. It loads the source list,
        /// renames it and clears its Id, then loads the source ads and resets each one as a fresh
        /// unchecked submission by the caller. service.Copy receives the list and its ads together,
        /// so storing the new list and its ads happens in that one call.
        /// </summary>
        private void Copy(HttpRequest request, HttpResponse response)
        {
            string adListId = request.Params.Get("adListId");
            string name = request.Params.Get("name");
            ResponseModel state = new ResponseModel();
            try
            {
                AdListService service = ServiceManager.GetByType(typeof(AdListService)) as AdListService;
                AdListModel adlist = service.FindById(adListId);
                if (adlist != null)
                {
                    adlist.Name = name;
                    // With the ids cleared, neither the list nor its ads carry the source records'
                    // ids into Copy.
                    adlist.Id = string.Empty;
                    AdService adService = ServiceManager.GetByType(typeof(AdService)) as AdService;
                    List<AdModel> adList = adService.FindByAdListId(adListId);
                    DateTime now = DateTime.Now;
                    // The check, uncheck, modify and resubmit times of every copied ad all get
                    // this one fixed old value instead of the source ad's history.
                    DateTime oldTime = new DateTime(1990, 1, 1);
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    foreach (AdModel ad in adList)
                    {
                        ad.Id=string.Empty;
                        ad.SendTime=now;
                        ad.CheckTime=oldTime;
                        ad.UncheckTime=oldTime;
                        ad.ModifyTime=oldTime;
                        ad.ResubmitTime=oldTime;
                        ad.State="unchecked";
                        // The caller becomes the sender of every copied ad. The reviewer ids are
                        // then cleared to empty strings, matching the unchecked state.
                        ad.SendUserId=user.Id;
                        ad.CheckUserId=string.Empty;
                        ad.UncheckUserId=string.Empty;
                        ad.ModifyUserId=string.Empty;
                        ad.ResubmitUserId=string.Empty;
                    }
                    bool result = service.Copy(adlist, adList);
                    state.First = result;
                    state.Second = adlist;
                    if (result)
                    {
                        service.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("New ad List") + ": " + adlist.Name,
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
                    // A missing source list is reported in Fourth without throwing.
                    state.First = false;
                    state.Fourth = "ad list not exist";
                }
            }
            catch (Exception e)
            {
                state.First = false;
                state.Fourth = e.Message;
            }
            ResponseWrite(state, false);
        }

    }
}
