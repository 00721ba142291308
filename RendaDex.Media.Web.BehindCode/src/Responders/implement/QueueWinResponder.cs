/*
 * Handles queue-window requests by sending each one, based on the lower-cased action parameter, to
 * a handler that calls QueueWinService. Each handler replies through ResponseWrite with a
 * ResponseModel: First is the success flag, Second the payload, Third a total and Fourth a
 * message. Several handlers validate input inside the try block and answer early, writing and
 * returning before the shared write at the end. Save first asks CheckExists and, on a conflict,
 * replies with the other window's name instead of saving. Login chooses between a credential check
 * and credential-free sign-in based on a global needLogin setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using Queue.Helper;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class QueueWinResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "queuewin";
            }
        }

        public void Process()
        {
            HttpRequest Request = HttpContext.Current.Request;
            HttpResponse Response = HttpContext.Current.Response;

            // An action that matches no case writes no response at all.
            string method = Request.Params.Get("action").ToLower();
            switch (method)
            {
                case "findpage":
                    FindPage(Request, Response);
                    break;
                case "getbywinid":
                    GetByWinID(Request, Response);
                    break;
                case "save":
                    Save(Request, Response);
                    break;
                case "delete":
                    Delete(Request, Response);
                    break;
                case "login":
                    Login(Request, Response);
                    break;
                case "getwinbydeviceid":
                    GetWinByDeviceId(Request, Response);
                    break;
            }
        }

        private void GetWinByDeviceId(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                var deviceId = request.Params.Get("deviceId");
                // A missing or empty deviceId answers First = false with no message and skips the
                // service call. The early ResponseWrite and return keep the final write from
                // running a second time.
                if (string.IsNullOrEmpty(deviceId))
                {
                    resultData.First = false;
                    ResponseWrite(resultData, false);
                    return;
                }

                QueueWinService service = ServiceManager.GetByType(typeof(QueueWinService)) as QueueWinService;
                var result = service.GetWinByDeviceId(deviceId);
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

        private void FindPage(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                string winName = request.Params.Get("winName");
                string winNumber = request.Params.Get("winNumber");

                string par = string.Empty;
                int page = 0;
                par = request.Params.Get("page");
                // page defaults to 0 and limit to 1. Non-numeric text throws in Convert.ToInt32
                // and is reported through Fourth.
                if (!string.IsNullOrEmpty(par)) { page = Convert.ToInt32(par); }
                int limit = 1;
                par = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(par)) { limit = Convert.ToInt32(par); }

                QueueWinService service = ServiceManager.GetByType(typeof(QueueWinService)) as QueueWinService;
                // 取分页数据
                var result = service.FindPage(page, limit, winName, winNumber);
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

        private void GetByWinID(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                string winID = request.Params.Get("winID");

                // Same early exit as GetWinByDeviceId: an empty winID gives First = false without
                // a message.
                if (string.IsNullOrEmpty(winID))
                {
                    resultData.First = false;
                    ResponseWrite(resultData, false);
                    return;
                }

                QueueWinService service = ServiceManager.GetByType(typeof(QueueWinService)) as QueueWinService;
                var result = service.GetByWinID(winID);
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

        private void Save(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultData = new ResponseModel();
            try
            {
                string data = request.Params.Get("data");
                string serverTypeIDs = request.Params.Get("serverTypeIDs");
                string userIDs = request.Params.Get("userIDs");
                // data is the window as JSON. serverTypeIDs and userIDs are JSON arrays of IDs,
                // such as ["t1","t2"], which service.Save stores together with the window.
                queuewin queueWinObj = JsonHelper.DeserializeObject<queuewin>(data);
                List<string> serverTypeIDList = JsonHelper.DeserializeObject<List<string>>(serverTypeIDs);
                List<string> userIDList = JsonHelper.DeserializeObject<List<string>>(userIDs);
                QueueWinService service = ServiceManager.GetByType(typeof(QueueWinService)) as QueueWinService;

                string otherWinName = string.Empty;
                // 检查关联的叫号器是否被使用
                if (service.CheckExists(queueWinObj, out otherWinName))
                {
                    // When CheckExists reports a conflict, Fourth carries otherWinName as set by
                    // CheckExists rather than an exception text, and nothing is saved.
                    resultData.First = false;
                    resultData.Fourth = otherWinName;
                    ResponseWrite(resultData, false);
                    return;
                }
                service.Save(queueWinObj, serverTypeIDList, userIDList);
                resultData.First = true;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }

            ResponseWrite(resultData, false);
        }

        private void Delete(HttpRequest request, HttpResponse response)
        {
            var ids = request.Params.Get("ids");
            ResponseModel resultData = new ResponseModel();
            try
            {
                // ids is a JSON array of window IDs passed to DeleteByWinIDs. A failure anywhere
                // becomes First = false with the exception message.
                List<string> objs = JsonHelper.DeserializeObject<List<string>>(ids);
                QueueWinService service = ServiceManager.GetByType(typeof(QueueWinService)) as QueueWinService;
                service.DeleteByWinIDs(objs);
                resultData.First = true;
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }

            ResponseWrite(resultData, false);
        }

        private void Login(HttpRequest request, HttpResponse response)
        {
            var winnumber = request.Params.Get("winnumber");
            var account = request.Params.Get("account");
            var password = request.Params.Get("password");

            ResponseModel resultData = new ResponseModel();
            try
            {
                // The checks run in order, and each failure replies at once with its own message
                // in Fourth: first a blank window number, then a number that ExistWinNumber does
                // not recognise.
                if (string.IsNullOrWhiteSpace(winnumber))
                {
                    resultData.First = false;
                    resultData.Fourth = "窗口号不能为空";
                    ResponseWrite(resultData, false);
                    return;
                }

                QueueWinService queueWinService = ServiceManager.GetByType(typeof(QueueWinService)) as QueueWinService;
                if (!queueWinService.ExistWinNumber(winnumber))
                {
                    resultData.First = false;
                    resultData.Fourth = "窗口号不存在";
                    ResponseWrite(resultData, false);
                    return;
                }

                // Credential-free login is considered only when both account and password are
                // blank. If either has text, the request goes to queueWinService.Login instead.
                if (string.IsNullOrWhiteSpace(account) && string.IsNullOrWhiteSpace(password))
                {

                    var queueConfigService = ServiceManager.GetByType(typeof(QueueConfigService)) as QueueConfigService;
                    var config = queueConfigService.LoadGlobalByName("needLogin");
                    // Credential-free login is allowed only when the first needLogin entry's
                    // MoreInfo is "false" in any letter case. "False" passes, while a null result,
                    // an empty list, a blank value or "no" all reject it. Second stays unset on
                    // this path.
                    if (config == null || config.Count < 1 || string.IsNullOrWhiteSpace(config[0].MoreInfo) || config[0].MoreInfo.ToLower() != "false")
                    {
                        resultData.First = false;
                        resultData.Fourth = "请使用账号密码登录";
                        ResponseWrite(resultData, false);
                        return;
                    }
                    else
                    {
                        resultData.First = true;
                    }

                }
                else
                {
                    QueueUserService queueUserService = ServiceManager.GetByType(typeof(QueueUserService)) as QueueUserService;



                    // Login checks the window number, account and password together. On success,
                    // Second carries the record that GetByAccount returns for that account.
                    var loginSuccess = queueWinService.Login(winnumber, account, password);
                    if (!loginSuccess)
                    {
                        resultData.First = false;
                        resultData.Fourth = "用户未与窗口绑定或账号密码错误";
                        ResponseWrite(resultData, false);
                        return;
                    }
                    resultData.First = true;
                    resultData.Second = queueUserService.GetByAccount(account);

                }
            }
            catch (Exception e)
            {
                resultData.First = false;
                resultData.Fourth = e.Message;
            }
            ResponseWrite(resultData, false);
        }
    }
}
