/*
 * Handles ad actions posted to the web back end. Process reads the action parameter, checks the
 * matching permission and calls one handler. Each handler reads its JSON input from the request,
 * gets AdService through ServiceManager, takes the signed-in user from the session key USER and
 * writes a ResponseModel through ResponseWrite, with First as the success flag and Fourth as the
 * exception message. Successful state changes also add an adLog action entry that lists the
 * affected ad names joined by commas. Save also stamps new and edited ads, may auto-check them,
 * and asks MediaServerTool to resynchronize the devices that hold them.
 */
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using RendaDex.Media.Constant;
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

    /// <summary>
    /// Every handler follows the same sequence: read the input, call the service, add an optional
    /// log entry, then ResponseWrite. Any exception inside a handler's try block becomes First =
    /// false with the message in Fourth.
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
            // The action value is lower-cased before matching, so "Save" and "save" reach the same
            // handler. A request without an action makes ToLower throw before any handler runs. An
            // action that matches no case, or a failed permission check, ends this method without
            // calling a handler.
            switch (request.Params.Get("action").ToLower())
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
                    // Delete passes here if the user holds either delete permission. The stricter
                    // ad_DeleteOthersAd check is repeated inside Delete once the owners of the ads
                    // are known.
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
        /// Resubmits the ads whose ids arrive as a JSON string array in data, on behalf of the
        /// session user. The service result becomes First, and only on success are the ads looked
        /// up again to build the log text.
        /// </summary>
        private void Resubmit(HttpRequest request,HttpResponse response)
        {
            string dataString = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                List<string> adIds = JsonHelper.DeserializeObject<List<string>>(dataString);
                AdService service = ServiceManager.GetByType(typeof(AdService)) as AdService;
                // The session user must be present; if it is missing, userModel.Id throws and the
                // catch block reports the failure.
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                bool result = service.Resubmit(adIds, userModel.Id);
                res.First = result;
                if (result)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (AdModel adModel in service.FindByIds(adIds))
                    {
                        sb.AppendFormat("{0},", adModel.Name);
                    }
                    // Drops the trailing comma: names A and B give "A,B," and then "A,B". If
                    // FindByIds returns no ads, the length is 0, Remove gets a start of -1 and
                    // throws into the catch block, which sets First to false.
                    sb.Remove(sb.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("ReSubmit") + Translate("Ad") + ": " + sb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "adLog",
                        Account = userModel.Account,
                        UserName = userModel.Name,
                    });
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Follows the same sequence as Resubmit, but calls UnCheck and logs with the Uncheck
        /// label.
        /// </summary>
        private void Uncheck(HttpRequest request, HttpResponse response)
        {
            string dataString =request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                List<string> adIds = JsonHelper.DeserializeObject<List<string>>(dataString);
                AdService service = ServiceManager.GetByType(typeof(AdService)) as AdService;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                bool result = service.UnCheck(adIds, userModel.Id);
                res.First = result;
                if (result)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (AdModel adModel in service.FindByIds(adIds))
                    {
                        sb.AppendFormat("{0},", adModel.Name);
                    }
                    // As in Resubmit, an empty lookup result makes this Remove throw into the
                    // catch block.
                    sb.Remove(sb.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Uncheck") + Translate("Ad") + ": " + sb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "adLog",
                        Account = userModel.Account,
                        UserName = userModel.Name,
                    });
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Follows the same sequence as Resubmit, calling the service's Check with the session
        /// user's id and logging with the Check label.
        /// </summary>
        private void Check(HttpRequest request, HttpResponse response)
        {
            string dataString = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                List<string> adIds = JsonHelper.DeserializeObject<List<string>>(dataString);
                AdService service = ServiceManager.GetByType(typeof(AdService)) as AdService;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                bool result = service.Check(adIds, userModel.Id);
                res.First = result;
                if (result)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (AdModel adModel in service.FindByIds(adIds))
                    {
                        sb.AppendFormat("{0},", adModel.Name);
                    }
                    sb.Remove(sb.Length - 1, 1);
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Check") + Translate("Ad") + ": " + sb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "adLog",
                        Account = userModel.Account,
                        UserName = userModel.Name,
                    });
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Deletes ads by the JSON id list in data. Names and owners are read before Dete runs, so
        /// the ownership test can be made first and the log can still list the names.
        /// </summary>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            string dataString = request.Params.Get("data");
            ResponseModel res = new ResponseModel();
            try
            {
                List<string> adIds = JsonHelper.DeserializeObject<List<string>>(dataString);
                AdService service = ServiceManager.GetByType(typeof(AdService)) as AdService;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                StringBuilder sb = new StringBuilder();
                bool hasOthersAd = false;
                // Any ad whose SendUserId differs from the session user's id marks the batch as
                // containing others' ads. One such ad is enough to require ad_DeleteOthersAd for
                // the whole batch.
                foreach (AdModel adModel in service.FindByIds(adIds))
                {
                    sb.AppendFormat("{0},", adModel.Name);
                    if (adModel.SendUserId != userModel.Id)
                        hasOthersAd = true;
                }
                // Without that permission the method returns here, before any ad is deleted.
                if (hasOthersAd && !CheckPermission("ad_DeleteOthersAd"))
                    return;
                // The comma is trimmed only after the permission test. An empty lookup makes this
                // Remove throw into the catch block before Dete is called.
                sb.Remove(sb.Length - 1, 1);
                bool result = service.Dete(adIds);
                res.First = result;
                if (result)
                {
                    service.AddActionLog(new ActionLogModel
                    {
                        Actions = Translate("Delete") + Translate("Ad") + ": " + sb.ToString(),
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "adLog",
                        Account = userModel.Account,
                        UserName = userModel.Name,
                    });
                }
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Saves a JSON array of ads from data; entries without an Id are treated as new and the
        /// rest as edits. autoCheck is read outside the try block, so a request without it makes
        /// ToLower throw out of this method instead of producing a ResponseModel.
        /// </summary>
        private void Save(HttpRequest request, HttpResponse response)
        {
            string dataString = request.Params.Get("data");
            string auto =request.Params.Get("autoCheck").ToLower();
            ResponseModel res = new ResponseModel();
            bool result = false;
            try
            {
                List<AdModel> adModels = JsonHelper.DeserializeObject<List<AdModel>>(dataString);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                DateTime now = DateTime.Now;
                // This fixed minimum time is the placeholder for workflow times that have not
                // happened yet, and for the BeginTime of ads without timing.
                DateTime minTime = new DateTime(1990, 1, 1);
                StringBuilder nameNew = new StringBuilder();
                StringBuilder nameEdit = new StringBuilder();
                foreach (AdModel adModel in adModels)
                {
                    // For a new ad, all workflow times start at the placeholder, the state is
                    // "unchecked", and the sender is the session user at the current time. Its
                    // name goes into the "New" log line.
                    if (string.IsNullOrEmpty(adModel.Id))
                    {
                        adModel.CheckTime = minTime;
                        adModel.UncheckTime = minTime;
                        adModel.ModifyTime = minTime;
                        adModel.ResubmitTime = minTime;
                        adModel.State = "unchecked";
                        adModel.SendTime = now;
                        adModel.SendUserId = userModel.Id;
                        nameNew.AppendFormat("{0},", adModel.Name);
                    }
                    else
                    {
                        // For an edited ad, only the modify time and user are set here. Its name
                        // goes into the "Modify" log line.
                        adModel.ModifyTime = now;
                        adModel.ModifyUserId = userModel.Id;
                        nameEdit.AppendFormat("{0},", adModel.Name);
                    }
                    // For timed ads, BeginTime is rebuilt from the calendar date of BeginDate and
                    // the hour, minute and second of BeginTime, dropping any milliseconds. Untimed
                    // ads get the placeholder.
                    if (adModel.IsTiming) { adModel.BeginTime = new DateTime(adModel.BeginDate.Year, adModel.BeginDate.Month, adModel.BeginDate.Day, adModel.BeginTime.Hour, adModel.BeginTime.Minute, adModel.BeginTime.Second); } else { adModel.BeginTime = minTime; }
                   
                }
                AdService service = ServiceManager.GetByType(typeof(AdService)) as AdService;
                result = service.Save(adModels);
                if (result)
                {
                    // Ids are collected from the models after Save, for the device lookup below.
                    List<string> ids = new List<string>();
                    foreach (AdModel adModel in adModels)
                    {
                        ids.Add(adModel.Id);
                    }
                    // Auto-checking runs only when autoCheck is "true" and the user holds
                    // ad_Check. Ads whose State is "checkfailed" are left out, and the return
                    // value of Check does not change First.
                    if (!string.IsNullOrEmpty(auto) && auto.ToLower() == "true" && HavePermission(userModel, "ad_Check"))
                    {
                        List<string> adIds = new List<string>();
                        foreach (AdModel item in adModels)
                        {
                            if (item.State != "checkfailed")
                            {
                                adIds.Add(item.Id);
                            }

                        }
                        service.Check(adIds, userModel.Id);
                    }
                    // Devices linked to the saved ads get their ad lists resynchronized, whether
                    // or not auto-checking ran.
                    List<string> deviceIds = service.FindDeviceIds(ids);
                    MediaServerTool.SynchronizeAdList(deviceIds);
                    // Each log line is written only if it has names, so the comma trim never runs
                    // on an empty builder. A batch with both new and edited ads produces two log
                    // entries.
                    if (nameNew.Length > 0)
                    {
                        nameNew.Remove(nameNew.Length - 1, 1);
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions = Translate("New") + Translate("Ad") + ": " + nameNew.ToString(),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "adLog",
                            Account = userModel.Account,
                            UserName = userModel.Name,
                        });
                    }
                    if (nameEdit.Length > 0)
                    {
                        nameEdit.Remove(nameEdit.Length - 1, 1);
                        service.AddActionLog(new ActionLogModel
                        {
                            Actions = Translate("Modify") + Translate("Ad") + ": " + nameEdit.ToString(),
                            Ip = ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "adLog",
                            Account = userModel.Account,
                            UserName = userModel.Name,
                        });
                    }
                }
                // First reflects only the Save call; the later steps can still fail into the catch
                // block and turn it to false.
                res.First = result;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }

        /// <summary>
        /// Returns the ads of one ad list, filtered by createUserPermission. viewOthers is true for
        /// accounts listed in SystemUserConfiguration or for users passing PermissionAdViewOthers.
        /// </summary>
        private void FindByAdListId(HttpRequest request,HttpResponse response)
        {
            string adListId = request.Params.Get("adListId");
            string viewPermission = request.Params.Get("createUserPermission");
            ResponseModel res = new ResponseModel();
            try
            {
                AdService service = ServiceManager.GetByType(typeof(AdService)) as AdService;
                List<AdModel> adModels = service.FindByAdListId(adListId);
                UserModel currentUser = HttpContext.Current.Session["USER"] as UserModel;
                bool viewOthers = SystemUserConfiguration.HasAccount(currentUser.Account) || PermissionAdViewOthers(currentUser);
                // "all" with viewOthers returns every ad. "all" without viewOthers, or "own",
                // keeps only the ads sent by the current user. "other" with viewOthers keeps the
                // rest. Any other value, or "other" without viewOthers, leaves Second unset while
                // First is still true.
                if (viewPermission == "all" && viewOthers)
                {
                    res.Second = adModels;
                }
                else if (viewPermission == "own" || viewPermission == "all")
                {
                    // Where is lazy, so this filter is applied only when the sequence is
                    // enumerated later.
                    res.Second = adModels.Where((m) => m.SendUserId == currentUser.Id);
                }
                else if (viewPermission == "other" && viewOthers)
                {
                    res.Second = adModels.Where((m) => m.SendUserId != currentUser.Id);
                }
                res.First = true;
            }
            catch (Exception ex)
            {
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res);
        }
    }
}
