/*
 * Handles the administration of live-room terminal settings over HTTP. Process reads the "action"
 * parameter and hands the request to one private handler per operation, covering groups,
 * group-to-terminal links, terminal categories, servers, terminals and the ward list. Each handler
 * builds a fresh ResponseModel, reads its own request parameters or JSON payload, and calls a new
 * LiveService. It then fills First with the success flag, Second with data and Third with a total
 * count. Any exception inside a handler is logged through nlog and becomes First=false with the
 * message in Fourth, and ResponseWrite is called on both paths. Handlers that record who made a
 * change take the account from the session's "USER" entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Cryptography;

using NLog;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia
{
    /// <summary>
    /// Declares no fields of its own: every handler creates its LiveService and ResponseModel
    /// locally, so nothing carries over from one call of Process to the next.
    /// </summary>
    public class LiveResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        /// Returns true for every action without looking at the request, so whatever BaseResponder
        /// decides from this value applies the same way to all actions routed by Process.
        /// </summary>
        public override bool CheckLoginOrNot()
        {
            return true;
        }

        /// <summary>
        /// Fixed identifier, the same text as the class name; it never varies with the request.
        /// </summary>
        public string ID
        {
            get { return "LiveResponder"; }
        }

        public void Process()
        {
            // Both objects come from HttpContext.Current, so Process must run on a thread where
            // the current HTTP context is set.
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // HttpRequest.Params merges query string, form, cookies and server variables, so the
            // action may arrive by GET or POST; it is matched exactly and case-sensitively against
            // the labels below.
            var action = request.Params.Get("action");

            // An action that matches no case, including a missing one (null), leaves the switch
            // without calling any handler, so nothing is written for it here.
            switch (action)
            {
                //========================== 直播间分组设置 ==========================
                case "getAllGroup":
                    GetAllGroup(request, response);
                    break;
                //=========================== 新增编辑分组 ===========================
                case "addGroup":
                    AddGroup(request, response);
                    break;
                //============================ 删除分组 ==============================
                case "deleteGroup":
                    DeleteGroup(request, response);
                    break;
                //========================= 获取分组可用终端 =========================
                case "getCanSelectedChannel":
                    GetCanSelectedChannel(request, response);
                    break;
                //========================= 获取分组已用终端 =========================
                case "getAlreadySelectedChannel":
                    GetAlreadySelectedChannel(request, response);
                    break;
                //=========================== 保存分组终端 ===========================
                case "saveGroupChannelRel":
                    SaveGroupChannelRel(request, response);
                    break;
                //========================= 终端类别设置 =========================
                case "getAllCategory"://查询所有的终端类别
                    GetAllCategory(request, response);
                    break;
                // Returns the proposed next category order number; the value is carried inside the
                // returned list, not as a separate field.
                case "getMaxOrderNoByCategory"://查询最大的排序号
                    GetMaxOrderNoByCategory(request, response);
                    break;
                case "deleteCategory"://删除指定的终端类别
                    DeleteCategory(request, response);
                    break;
                case "addCategory"://添加新类别
                    AddCategory(request, response);
                    break;
                case "modifyCategory"://修改指定的类别
                    ModifyCategory(request, response);
                    break;
                //=========================== 服务器信息 ===========================
                case "getAllServerInfo":
                    GetAllServerInfo(request, response);//查询所有的服务器
                    break;
                // Unlike the category version, this one reads serverType, so numbering is proposed
                // per server type.
                case "getMaxOrderNoByServerInfo":
                    GetMaxOrderNoByServerInfo(request, response);//查询最大的排序号
                    break;
                case "deleteServerInfo":
                    DeleteServerInfo(request, response);//删除指定的服务器
                    break;
                case "addServerInfo":
                    AddServerInfo(request, response);//添加新的服务器
                    break;
                case "modifyServerInfo":
                    ModifyServerInfo(request, response);//修改指定的服务器
                    break;
                //=========================== 终端信息 ===========================
                case "getAllChannelInfo":
                    GetAllChannelInfo(request, response);//查询所有的终端
                    break;
                case "getMaxOrderNoByChannelInfo":
                    getMaxOrderNoByChannelInfo(request, response);//查询最大的排序号
                    break;
                case "deleteChannelInfo":
                    DeleteChannelInfo(request, response);//删除指定的终端
                    break;
                case "addChannelInfo":
                    AddChannelInfo(request, response);//添加新的终端
                    break;
                case "modifyChannelInfo":
                    ModifyChannelInfo(request, response);//修改指定的终端
                    break;
                //========================== 直播间设置 ==========================
                case "selectWardByLive":
                    // The only action here that takes no parameters; it depends solely on the
                    // session user.
                    SelectWardByLive(request, response);
                    break;
            }

        }

        /// <summary>
        /// 查询所有的终端分组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetAllGroup(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // groupName is an optional filter; a null or blank value is turned into "" below
                // before it reaches the service.
                var groupName = request.Params["groupName"];
                // start and limit are required: int.Parse throws on a missing or non-numeric value
                // such as limit=abc, and the catch then reports First=false with the parse error
                // in Fourth.
                var start = int.Parse(request.Params["start"]);
                var limit = int.Parse(request.Params["limit"]);
                // Assigned by the service through the out parameter and echoed in Third, so the
                // client can page beyond the current slice.
                int total;
                // The cast uses as, so a missing or differently typed session entry yields null
                // instead of throwing; user is passed to the service unchecked.
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                // IsNullOrWhiteSpace alone already covers the null and empty cases. For example,
                // null, "" and "   " all become "", while " a " is kept with its spaces.
                groupName = (string.IsNullOrEmpty(groupName) || string.IsNullOrWhiteSpace(groupName)) ? "" : groupName;

                var liveService = new LiveService();
                // First is set before the query runs; if GetAllGroup throws, the catch overwrites
                // it with false.
                ret.First = true;
                ret.Second = liveService.GetAllGroup(start, limit, out total,groupName,user);
                ret.Third = total;

            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while only its Message goes back to the
                // client in Fourth.
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            // Reached after both the try and the catch paths, so every request handled here passes
            // exactly one ResponseModel to ResponseWrite.
            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 删除终端分组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteGroup(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // ids must be a JSON array of strings such as ["a1","b2"]; malformed JSON makes
                // the deserializer throw, and the request fails through the catch.
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);

                var liveService = new LiveService();

                bool result = liveService.DeleteGroup(ids);
                // First carries the service's own boolean, so a delete the service refuses comes
                // back as false with nothing set in Fourth.
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 新增编辑分组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddGroup(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // The group arrives as a JSON object; any IsDefault value the client sends is
                // overwritten just below.
                var data = JsonHelper.DeserializeObject<ChannelGroupModel>(request.Params["data"]);

                // IsDefault becomes "1" only when Belong is exactly "0" and WardCode equals "all"
                // in any letter case, e.g. "ALL". Belong "1" with "all", or "0" with any other
                // ward code, gives "0". Both comparisons accept a null field without throwing.
                if (("0".Equals(data.Belong) && string.Equals(data.WardCode, "all", StringComparison.OrdinalIgnoreCase)))
                {
                    data.IsDefault = "1";
                }
                else
                {
                    data.IsDefault = "0";
                }

                // The session user is required here: a null user makes user.Account throw, which
                // ends in the catch with First=false.
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var liveService = new LiveService();

                bool result = liveService.AddGroup(data,user.Account);
                ret.First = result;

                // Every false result from AddGroup gets this fixed text, which says only one group
                // may be created for the whole hospital or for one ward, whatever made the service
                // return false.
                if (!result)
                {
                    ret.Fourth = "全院/同一病区只允许创建一个分组";
                }
                

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 获取分组可用终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetCanSelectedChannel(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // groupId is passed through as raw text with no trimming or null check; when the
                // parameter is absent, the service receives null.
                var groupId = request.Params["groupId"];

                var liveService = new LiveService();
                ret.First = true;
                // No paging and no total: Third stays unset and the whole list goes back in
                // Second.
                ret.Second = liveService.GetCanSelectedChannel(groupId);
                
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 获取分组已用终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetAlreadySelectedChannel(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // Reads the same groupId parameter as GetCanSelectedChannel and answers in the
                // same shape, again without paging or a total.
                var groupId = request.Params["groupId"];

                var liveService = new LiveService();
                ret.First = true;
                ret.Second = liveService.GetAlreadySelectedChannel(groupId);
                
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 保存分组终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SaveGroupChannelRel(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // groupId is read as raw text, while channelIds must be a JSON array of strings.
                // Both go to the service in one call together with the session account.
                var groupId = request.Params["groupId"];
                var channelIds = JsonHelper.DeserializeObject<List<string>>(request.Params["channelIds"]);
                // As in AddGroup, the account is required, so a session without a UserModel fails
                // in the catch before the service is reached.
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var liveService = new LiveService();

                bool result = liveService.SaveGroupChannelRel(groupId, channelIds, user.Account);
                // Only the service's boolean is returned; no message is added when it is false.
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 获取所有的终端类别
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetAllCategory(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // Optional name filter, normalised below in the same way as groupName: null or
                // blank becomes "".
                var categoryName = request.Params["categoryName"];
                var start = int.Parse(request.Params["start"]);
                var limit = int.Parse(request.Params["limit"]);
                int total = 0;

                categoryName = (string.IsNullOrEmpty(categoryName) || string.IsNullOrWhiteSpace(categoryName)) ? "" : categoryName;

                var liveService = new LiveService();
                ret.First = true;
                // Unlike GetAllGroup, no session user is passed to this query.
                ret.Second = liveService.GetAllCategory(start, limit, out total,categoryName);
                ret.Third = total;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 获取最大的排序号
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetMaxOrderNoByCategory(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {

                int total = 0;
                var liveService = new LiveService();
                // Rows 0 to 50000 with an empty name filter serve as the full category list; rows
                // past that limit are not counted toward the maximum. Max is evaluated over every
                // returned row, list[0] included, before list[0] is overwritten, so the first
                // row's original value still counts.
                var list = liveService.GetAllCategory(0,50000, out total,"");
                // The proposed next number is written into the first row of the full list rather
                // than returned on its own, so callers read it from Second[0].OrderNo. A null
                // OrderNo counts as 0. For example, stored values 3, null and 7 give a maximum of
                // 7, so "8" is proposed. An empty list yields a single row with OrderNo "1".
                if (list.Any())
                    list[0].OrderNo = (list.Max(x => Convert.ToInt32(x.OrderNo == null ? "0" : x.OrderNo)) + 1).ToString();

                ret.First = true;
                // The cast to object lets the list and the anonymous array share one conditional
                // expression. Both shapes expose OrderNo at index 0, so the client reads it the
                // same way.
                ret.Second = list.Any() ? (object)list : new[] { new { OrderNo = "1" } };
                // Third is the service's row count, not the proposed number.
                ret.Third = total;

            }
            catch (Exception ex)
            {
                // A stored OrderNo that is not an integer, such as "2a", makes Convert.ToInt32
                // throw, and the request reports First=false instead of a number.
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 删除终端类别
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteCategory(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // Same JSON string-array format as the group and server deletes.
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);

                var liveService = new LiveService();

                bool result = liveService.DeleteCategory(ids);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 新增类别
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddCategory(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // The category comes as a JSON object; the editing account is taken from the
                // session and sent alongside it, not from the payload.
                var data = JsonHelper.DeserializeObject<ChannelCategoryModel>(request.Params["data"]);
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var liveService = new LiveService();

                // A null session user throws on user.Account before the service call, leaving
                // First=false.
                bool result = liveService.AddCategory(data,user.Account);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 修改指定的类别
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyCategory(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // Same payload model and session requirement as AddCategory; only the service
                // method differs.
                var data = JsonHelper.DeserializeObject<ChannelCategoryModel>(request.Params["data"]);
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var liveService = new LiveService();

                // The service's boolean is passed through unchanged, with no message added on
                // false.
                bool result = liveService.ModifyCategory(data, user.Account);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 查询所有的服务器
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetAllServerInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                var serverName = request.Params["serverName"];
                // serverType is passed on without normalisation, unlike serverName, so null or
                // blank values reach the service as they are.
                var serverType = request.Params["serverType"];
                var start = int.Parse(request.Params["start"]);
                var limit = int.Parse(request.Params["limit"]);

                serverName = (string.IsNullOrEmpty(serverName) || string.IsNullOrWhiteSpace(serverName)) ? "" : serverName;
                int total;

                var liveService = new LiveService();
                ret.First = true;
                // Both filters and the paging window go in a single query; total comes back
                // through the out parameter.
                ret.Second = liveService.GetAllServerInfo(start, limit, out total, serverName, serverType);
                ret.Third = total;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 获取最大的排序号
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetMaxOrderNoByServerInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // serverType is read raw and narrows which servers count toward the maximum; when
                // it is absent, null is passed to the service.
                var serverType = request.Params["serverType"];

                int total;
                var liveService = new LiveService();
                // The name filter is empty and the window is 50000 rows, the same bounds as the
                // category version.
                var list = liveService.GetAllServerInfo(0, 50000, out total,"",serverType);
                // Same scheme as for categories, but limited to the requested serverType, so each
                // server type keeps its own numbering. For example, values 1 and 2 under that type
                // give "3". No server of that type yields a single row with OrderNo "1".
                if (list.Any())
                    list[0].OrderNo = (list.Max(x => Convert.ToInt32(x.OrderNo == null ? "0" : x.OrderNo)) + 1).ToString();

                ret.First = true;
                // When the requested type has no servers, the anonymous fallback is returned and
                // Third carries the service's total.
                ret.Second = list.Any() ? (object)list : new[] { new { OrderNo = "1" } };
                ret.Third = total;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 删除服务器
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteServerInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // ids is a JSON array of strings; a non-array payload throws in deserialization
                // and reaches the catch.
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);

                var liveService = new LiveService();

                bool result = liveService.DeleteServerInfo(ids);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 添加服务器配置
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddServerInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // The server settings arrive as one JSON object of the server model type.
                var data = JsonHelper.DeserializeObject<ChannelServerModel>(request.Params["data"]);
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var liveService = new LiveService();

                // Requires a logged-in user: the account is read before the call, so a missing
                // session user fails in the catch.
                bool result = liveService.AddServerInfo(data,user.Account);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 修改指定的服务器
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyServerInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // Same payload model as AddServerInfo; the service method chosen here is the
                // modify variant.
                var data = JsonHelper.DeserializeObject<ChannelServerModel>(request.Params["data"]);
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var liveService = new LiveService();

                // The service's result becomes First directly; no message is added on false.
                bool result = liveService.ModifyServerInfo(data,user.Account);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 查询所有的终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void GetAllChannelInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                var channelName = request.Params["channelName"];
                var start = int.Parse(request.Params["start"]);
                var limit = int.Parse(request.Params["limit"]);

                // Null or blank becomes "", so an empty search returns unfiltered terminals within
                // the start/limit window.
                channelName = (string.IsNullOrEmpty(channelName) || string.IsNullOrWhiteSpace(channelName)) ? "" : channelName;
                int total;

                var liveService = new LiveService();
                // The list is kept in a local before it is stored, but goes back unchanged in
                // Second.
                var list = liveService.GetAllChannelInfo(start, limit, out total, channelName);
                
                ret.First = true;
                ret.Second = list;
                ret.Third = total;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 获取最大的排序号
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void getMaxOrderNoByChannelInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                var channelName = request.Params["channelName"];

                channelName = (string.IsNullOrEmpty(channelName) || string.IsNullOrWhiteSpace(channelName)) ? "" : channelName;

                int total;
                var liveService = new LiveService();
                // Numbering is computed over all terminals with an empty name filter and a
                // 50000-row window, with no split by type. For example, stored values "4", null
                // and "9" give a maximum of 9, so list[0].OrderNo becomes "10".
                var list = liveService.GetAllChannelInfo(0, 50000, out total, "");
                if (list.Any())
                    list[0].OrderNo = (list.Max(x => Convert.ToInt32(x.OrderNo == null ? "0" : x.OrderNo)) + 1).ToString();

                ret.First = true;
                // With no terminals, the single anonymous row supplies OrderNo "1".
                ret.Second = list.Any() ? (object)list : new[] { new { OrderNo = "1" } };
                ret.Third = total;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 删除终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void DeleteChannelInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // Deletes terminals by string id, taken from a JSON array in the ids parameter.
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["ids"]);

                var liveService = new LiveService();

                // A false result from the service is reported without a message, as in the other
                // deletes.
                bool result = liveService.DeleteChannelInfo(ids);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 添加终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void AddChannelInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // The terminal arrives as a JSON object of the terminal model type; the session
                // must hold a UserModel for the account lookup below.
                var data = JsonHelper.DeserializeObject<ChannelInfoModel>(request.Params["data"]);
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var liveService = new LiveService();

                // The creating account is passed separately from the payload.
                bool result = liveService.AddChannelInfo(data,user.Account);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 修改终端
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void ModifyChannelInfo(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                // Same model and session requirement as AddChannelInfo; a null user fails in the
                // catch before the service runs.
                var data = JsonHelper.DeserializeObject<ChannelInfoModel>(request.Params["data"]);
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                var liveService = new LiveService();

                // The service's boolean is passed through as First.
                bool result = liveService.ModifyChannelInfo(data,user.Account);
                ret.First = result;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            this.ResponseWrite(ret);
        }

        /// <summary>
        /// 直播间设置--查询病区
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SelectWardByLive(HttpRequest request, HttpResponse response)
        {
            var ret = new ResponseModel();

            try
            {
                var liveService = new LiveService();

                // First is set to true before the session read and the query; a failure in either
                // is turned back into false by the catch.
                ret.First = true;
                
                // A missing or differently typed session entry yields null, which is passed to the
                // service unchecked.
                var user = System.Web.HttpContext.Current.Session["USER"] as UserModel;

                // Second holds whatever ward list the service returns; no total is set in Third.
                ret.Second = liveService.SelectWardByLive(user);
                
            }
            catch (Exception ex)
            {
                nlog.Error(ex);

                ret.First = false;
                ret.Fourth = ex.Message;
            }

            // Runs on both paths, so the client always gets a ResponseModel, even when the ward
            // query fails.
            this.ResponseWrite(ret);
        }

        #endregion

    }
}
