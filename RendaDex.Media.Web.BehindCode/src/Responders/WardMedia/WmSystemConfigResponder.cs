/*
 * Serves dictionary configuration requests: parent entries, entries by code, per-ward entries that
 * can be added, modified or deleted, and the configured NTP server address. CheckLoginOrNot
 * returns true only for the three write actions. Read handlers put a list in Second. The add and
 * modify handlers use First to mean "no exception" and put the service's boolean in Second, while
 * the delete handler puts its boolean in First.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmSystemConfigResponder : BaseResponder, IResponder
    {

        #region BaseRespnder
        public override bool CheckLoginOrNot()
        {
            // The ?? "" means a missing action counts as an empty string, so the result is false
            // instead of an exception.
            string act = (HttpContext.Current.Request.Params.Get("action") ?? "").ToLower();
            // Only the modify, add and delete actions return true. The read actions and
            // ntpserverinfo return false.
            return act == "modifydictionarybyid" || act == "adddictionarybyward" || act == "deletedictionarybyward";
        }
        #endregion

        #region IResponder 成员

        public string ID
        {
            get { return "WmSystemConfigResponder"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            HttpSessionState session = HttpContext.Current.Session;
            // Unlike CheckLoginOrNot, this does not guard against a missing action before calling
            // ToLower.
            string act = request.Params.Get("action").ToLower();

            switch (act)
            {
                //获取所有父级字典表信息
                case "getdictionarparent":
                    GetDictionarParent(request, response);
                    break;
                //根据code获取字典表信息
                case "getdictionarybycode":
                    GetDictionaryByCode(request, response);
                    break;
                //根据id修改值
                case "modifydictionarybyid":
                    ModifyDictionaryById(request, response);
                    break;
                //修改或增加病区信息
                case "adddictionarybyward":
                    AddDictionaryByWard(request, response);
                    break;
                //删除病区信息
                case "deletedictionarybyward":
                    DeleteDictionaryByWard(request, response);
                    break;
                case "ntpserverinfo":
                    ntpServerInfo(request, response);
                    break;
                default:
                    break;
            }
        }

        #endregion

        //删除病区配置项
        private void DeleteDictionaryByWard(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // ids is a JSON array of strings, and the whole list is removed in one service
                // call.
                List<string> ids = (List<string>)JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);
                WmDictionaryService _service = (WmDictionaryService)ServiceManager.GetByType(typeof(WmDictionaryService));
                bool a = _service.DeleteDictionaryByWard(ids);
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

        //获取所有父级字典表信
        private void GetDictionarParent(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                string dicCode = request.Params["dicName"];
                WmDictionaryService _service = (WmDictionaryService)ServiceManager.GetByType(typeof(WmDictionaryService));
                // The "dicName" parameter is passed to the service as the code used to select
                // parent entries.
                List<WmDictionaryModel> wmDictionaryModel = _service.GetDictionarParent(dicCode);

                res.First = true;
                res.Second = wmDictionaryModel;
                res.Success = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }


        //根据字典表code获取字典表信息
        private void GetDictionaryByCode(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                string dicCode = request.Params["dicCode"];
                WmDictionaryService _service = (WmDictionaryService)ServiceManager.GetByType(typeof(WmDictionaryService));
                // The raw dicCode value selects the entries. Success is set to true along with
                // First.
                List<WmDictionaryModel> wmDictionaryModel = _service.GetDictionaryByCode(dicCode);

                res.First = true;
                res.Second = wmDictionaryModel;
                res.Success = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }

        //增加病区配置项
        private void AddDictionaryByWard(HttpRequest request, HttpResponse response)
        {
            ResponseModel response1 = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                WmDictionaryModel dicModel = JsonHelper.DeserializeObject<WmDictionaryModel>(request.Params["data"]);
                // This service is created with new rather than resolved through ServiceManager.
                WmDictionaryService _service = new WmDictionaryService();
                bool a = _service.AddDictionaryByWard(user, dicModel);
                // First is true whenever no exception occurred. The boolean returned by the add is
                // reported in Second.
                response1.First = true;
                response1.Second = a;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                response1.First = false;
                // An exception whose message contains "Duplicate entry" is replaced by a friendly
                // already-exists message. Every other message is passed through unchanged.
                if (ex.Message!=null&&ex.Message.Contains("Duplicate entry"))
                {
                    response1.Fourth = "已存在病区配置项";
                }
                else
                    response1.Fourth = ex.Message;
            }
            ResponseWrite(response1, false);
        }

        //根据字典表id更改字典表信息
        private void ModifyDictionaryById(HttpRequest request, HttpResponse response)
        {
            ResponseModel res1 = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                WmDictionaryModel dicModel = JsonHelper.DeserializeObject<WmDictionaryModel>(request.Params["data"]);
                WmDictionaryService _service = new WmDictionaryService();
                // As in the add handler, First means the call did not throw, and Second holds the
                // service's boolean.
                bool b = _service.ModifyDictionaryById(user, dicModel);
                res1.First = true;
                res1.Second = b;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res1.First = false;

                res1.Fourth = ex.Message;
            }
            ResponseWrite(res1, false);
        }

        //获取时间服务器ip
        private void ntpServerInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel res = new ResponseModel();
            try
            {
                // The address comes from WebConfiguration and may be null or empty.
                string ip = WebConfiguration.NtpServerIP;
                if (string.IsNullOrEmpty(ip))
                    res.Second = "";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // The value stored under "ntp_server_ip" may itself be null or empty.
                dic.Add("ntp_server_ip", ip);
                res.First = true;
                // On every non-exception path, Second ends up as this one-entry dictionary.
                res.Second = dic;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                res.First = false;
                res.Fourth = ex.Message;
            }
            ResponseWrite(res, false);
        }
    }
}
