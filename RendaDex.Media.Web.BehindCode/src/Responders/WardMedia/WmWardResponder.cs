/*
 * Serves ward-related JSON queries for the web front end. Process reads the "action" parameter,
 * lowercases it and routes to one handler. Each handler resolves WmWardService through
 * ServiceManager, passes it the session "USER" UserModel and any request parameters, and writes a
 * ResponseModel back. Every handler uses the same envelope: First is the success flag and Second
 * the payload. When anything in the try block throws, the exception is logged through nlog and its
 * message goes into Fourth. The handlers share no state between calls; everything comes from the
 * current HttpContext.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using System;
using System.Linq;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    public class WmWardResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// 检查是否登录
        /// </summary>
        /// <returns></returns>
        public override bool CheckLoginOrNot()
        {
            // Always returns true, whatever the request or session holds.
            return true;
        }

        /// <summary>
        /// 获取responder标识
        /// </summary>
        /// <returns></returns>
        public string ID
        {
            get
            {
                return "WmWard";
            }
        }

        /// <summary>
        /// 解析请求
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // Action matching is case-insensitive because the value is lowercased first. A missing
            // "action" parameter makes ToLower throw before any handler's try block, and an
            // unrecognised action falls through the switch without writing any response.
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "selectward":
                    SelectWard(request, response);
                    break;
                case "selectdept":
                    SelectDept(request, response);
                    break;
                case "selectbypermission":
                    SelectByPermission(request, response);
                    break;
                case "selectdeptbyward":
                    SelectDeptByWard(request, response);
                    break;
                case "selectsparebed":
                    selectSpareBed(request, response);
                    break;
            }
        }

        //查询空闲床位
        private void selectSpareBed(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                // wardCode is null if the parameter is absent and is passed to the service
                // unchanged, together with the session user.
                var wardCode = request.Params["wardCode"];
                var user = HttpContext.Current.Session["USER"] as UserModel;
                var service = ServiceManager.GetByType(typeof(WmWardService)) as WmWardService;
                var beds = service.SelectSpareBed(wardCode, user);
                rm.First = true;
                rm.Second = beds;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);
        }
        /// <summary>
        /// 选择Ward
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SelectWard(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                // start and limit are the paging window. A missing or non-numeric value makes
                // int.Parse throw, and the catch turns that into First = false with the parse
                // error in Fourth.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                //去除没有开放的权限
                var user = HttpContext.Current.Session["USER"] as UserModel;
                var service = ServiceManager.GetByType(typeof(WmWardService)) as WmWardService;
                // The user's WardCodeList is handed to the service with the page window, so which
                // wards come back depends on that list. A missing session user throws a
                // NullReferenceException here, which is reported through the catch.
                var data = service.SelectWard(start, limit, user.WardCodeList);
                rm.First = true;
                rm.Second = data;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }

            ResponseWrite(rm, false);

        }

        private void SelectByPermission(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                //去除没有开放的权限
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                WmWardService service = ServiceManager.GetByType(typeof(WmWardService)) as WmWardService;
                var data = service.SelectWard(start, limit, user.WardCodeList);
                // When the user's code list contains the literal "all", a ward entry with code
                // "all" and the display name 全院 is inserted at index 0, ahead of the page from
                // SelectWard, so a page of 10 wards becomes 11 entries. The null check keeps users
                // without a list from throwing at Contains.
                if (user.WardCodeList != null && user.WardCodeList.Contains("all"))
                {
                    WmWardModel model = new WmWardModel();
                    model.WardCode = "all";
                    model.WardName = "全院";
                    data.Insert(0, model);
                }
                rm.First = true;
                rm.Second = data;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// 根据病区查询科室
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SelectDeptByWard(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                // The raw wardCode, possibly null, and the session user go straight to
                // SelectDeptByWard. If that call throws, the catch overrides the First = true set
                // just before it.
                string wardCode = request.Params["wardCode"];
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                WmWardService tmS = ServiceManager.GetByType(typeof(WmWardService)) as WmWardService;
                rm.First = true;
                rm.Second = tmS.SelectDeptByWard(wardCode, user);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);
        }

        /// <summary>
        /// 查询科室
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SelectDept(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                WmWardService tmS = ServiceManager.GetByType(typeof(WmWardService)) as WmWardService;

                rm.First = true;
                // The department list is chosen from the session user alone; no request parameter
                // is read.
                rm.Second = tmS.SelectDept(user);
            }
            catch (Exception e)
            {
                nlog.Error(e);
                rm.First = false;
                rm.Fourth = e.Message;
            }
            ResponseWrite(rm, false);

        }
    }
}
