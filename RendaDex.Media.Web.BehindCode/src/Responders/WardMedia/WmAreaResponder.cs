/*
 * Dispatches ward-media admin requests, chosen by their lower-cased action parameter, to private
 * handlers. Each handler reads request parameters or an uploaded spreadsheet, takes the UserModel
 * from Session["USER"] where it needs one, and calls WmAreaService, WmMonitorService or
 * WmDoctorInfoService. Most handlers report through a shared ResponseModel convention: First is
 * the success flag, Second the payload, Third a total row count for paged lists and Fourth an
 * error text. Exceptions are caught in each handler, logged through nlog and returned as First
 * false with the message. The two spreadsheet imports save the upload to the temp folder, validate
 * headers and rows, then insert with continuing order numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.IO;
using System.Drawing;
using NLog;
using RendaDex.Media.Constant;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Web.BehindCode.Responders.WardMedia {
    /// <summary>
    /// Handles the ward-media admin actions: wards, departments, rooms, beds, host devices,
    /// display-device bindings and monitors. Every handler writes one ResponseModel as the reply.
    /// </summary>
    public class WmAreaResponder : BaseResponder, IResponder {
        /// <summary>
        /// Returns true for every request, whatever the action or the session state, so each
        /// handler below reads Session["USER"] on its own.
        /// </summary>
        public override bool CheckLoginOrNot() {
            return true;
        }

        /// <summary>
        /// A fixed identifier equal to the class name. It is a literal, so renaming the class
        /// leaves this value unchanged.
        /// </summary>
        public string ID {
            get { return "WmAreaResponder"; }
        }

        /// <summary>
        /// The action is lower-cased before matching, so the client may send it in any case. An
        /// action that matches no case writes no response at all.
        /// </summary>
        public void Process() {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // HttpRequest.Params merges the query string, form fields, cookies and server
            // variables, so the action may arrive by GET or POST. ToLower uses the current culture
            // before the value is compared with the lower-case labels below.
            string action = request.Params.Get("action").ToLower();
            // Every case label is written entirely in lower case. A label containing a capital
            // letter could never equal the lowered action, and its handler would never be reached.
            switch (action) {
                // Ward actions: paged search, delete, add, modify, department links, the
                // selectable and the linked departments, the import template and the spreadsheet
                // import.
                case "getallwmwardinfo":
                    GetAllWmWardInfo(request, response);
                    break;
                case "deletewmwardinfo":
                    DeleteWmWardInfo(request, response);
                    break;
                case "addwmwardinfo":
                    AddWmWardInfo(request, response);
                    break;
                case "modifywmwardinfo":
                    ModifyWmWardInfo(request, response);
                    break;
                case "savewmwardrel":
                    SaveWmWardRel(request, response);
                    break;
                case "getcanselecteddept":
                    GetCanSelectedDept(request, response);
                    break;
                case "getalreadyselecteddept":
                    GetAlreadySelectedDept(request, response);
                    break;
                case "downloadwardimporttemplate":
                    DownloadWardImporttemplate(request, response);
                    break;
                case "addlistward":
                    AddListWard(request, response);
                    break;
                // Department actions mirror the ward group above with the link direction reversed,
                // so a department is linked to wards.
                case "getallwmdeptinfo":
                    GetAllWmDeptInfo(request, response);
                    break;
                case "deletewmdeptinfo":
                    DeleteWmDeptInfo(request, response);
                    break;
                case "addwmdeptinfo":
                    AddWmDeptInfo(request, response);
                    break;
                case "modifywmdeptinfo":
                    ModifyWmDeptInfo(request, response);
                    break;
                case "savewmdeptrel":
                    SaveWmDeptRel(request, response);
                    break;
                case "getcanselectedward":
                    GetCanSelectedWard(request, response);
                    break;
                case "getalreadyselectedward":
                    GetAlreadySelectedWard(request, response);
                    break;
                case "downloaddeptimporttemplate":
                    DownloadDeptImporttemplate(request, response);
                    break;
                case "addlistdept":
                    AddListDept(request, response);
                    break;
                // Room actions. modifywmwardroombedref also reassigns the beds that belong to a
                // room.
                case "getallwmwardroominfo":
                    GetAllWmWardRoomInfo(request, response);
                    break;
                case "deletewmwardroominfo":
                    DeleteWmWardRoomInfo(request, response);
                    break;
                case "addwmwardroominfo":
                    AddWmWardRoomInfo(request, response);
                    break;
                case "modifywmwardroominfo":
                    ModifyWmWardRoomInfo(request, response);
                    break;
                case "modifywmwardroombedref":
                    ModifyWmWardRoomBedRef(request, response);
                    break;
                // Bed actions, followed by the paged host-device list of a ward.
                case "getallwmwardbedinfo":
                    GetAllWmWardBedInfo(request, response);
                    break;
                case "deletewmwardbedinfo":
                    DeleteWmWardBedInfo(request, response);
                    break;
                case "addwmwardbedinfo":
                    AddWmWardBedInfo(request, response);
                    break;
                case "modifywmwardbedinfo":
                    ModifyWmWardBedInfo(request, response);
                    break;
                case "getallwmwardhostinfo":
                    GetAllWmWardHostInfo(request, response);
                    break;
                // This action name has no "R" in it, while the method it calls has one; clients
                // must send the name exactly as written here.
                case "addwmplayerwardhostrefinfo":
                    AddWmPlayerWardRHostRefInfo(request, response);
                    break;
                // Device-binding actions: list the bindings, bind many devices to a ward, bind one
                // device to a room or a bed, and remove bindings.
                case "getallwmplayerwardrefinfo":
                    GetAllWmPlayerWardRefInfo(request, response);
                    break;
                case "addwmplayerwardref":
                    AddWmPlayerWardRefInfo(request, response);
                    break;
                case "addwmplayerwardroomrefinfo":
                    AddWmPlayerWardRoomRefInfo(request, response);
                    break;
                case "addwmplayerwardbedrefinfo":
                    AddWmPlayerWardBedRefInfo(request, response);
                    break;
                case "delwmplayerwardref":
                    delWmPlayerWardRef(request, response);
                    break;
                // Monitor actions. These go through WmMonitorService rather than WmAreaService.
                case "getallwmmonitorinfo":
                    GetAllWmMonitorInfo(request, response);
                    break;
                case "modifywmmonitor":
                    ModifyWmMonitor(request, response);
                    break;
                case "addwmmonitor":
                    AddWmMonitor(request, response);
                    break;
                case "removewmmonitor":
                    RemoveWmMonitor(request, response);
                    break;
            }
        }

        /// <summary>
        /// Removes the ward bindings of the listed devices. deviceIds must be a JSON array of
        /// strings.
        /// </summary>
        private void delWmPlayerWardRef(HttpRequest request, HttpResponse response) {
            // The reply model is created outside the try so that the catch can fill it.
            // ResponseWrite runs after the try/catch, so the success path and the failure path
            // each send one reply. Most handlers below follow this same shape.
            ResponseModel re = new ResponseModel();
            try {
                var ids = JsonHelper.DeserializeObject<List<string>>(request.Params["deviceIds"]);
                // The as-cast yields null when no UserModel is in the session. userModel.Account
                // then throws a NullReferenceException, which the catch turns into First false
                // with that exception's message.
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof(WmAreaService)) as WmAreaService;
                // The service's boolean becomes First unchanged. Fourth stays unset, so a false
                // result reaches the client with no message.
                var flag = serv.DelWmPlayerWardRef(ids, userModel.Account);
                re.First = flag;
            }
            catch (Exception e)
            {
                // The full exception is written to the log, while the client receives only
                // e.Message in Fourth.
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        /// <summary>
        /// Binds one device to a bed in a ward. The session user is passed whole, not just the
        /// account.
        /// </summary>
        private void AddWmPlayerWardBedRefInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                // The three ids are read as raw strings, which may be null, with no parsing or
                // trimming. The service receives them in the order device, ward code, bed, which
                // differs from the order in which they are read here.
                var deviceId = request.Params["deviceId"];
                var bedId = request.Params["bedId"];
                var wardCode = request.Params["wardCode"];
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof(WmAreaService)) as WmAreaService;
                var flag = serv.AddWmPlayerWardBedRefInfo(deviceId,wardCode,bedId,userModel);
                re.First = flag;

            }
            catch (Exception e)
            {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;

            }
            ResponseWrite(re);
        }
        /// <summary>
        /// start and limit must parse as integers, or the request fails through the catch with the
        /// parse message. The total count is returned in Third for paging.
        /// </summary>
        private void GetAllWmWardInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string areaName = request.Params["areaName"];
                // int.Parse rejects a missing value, blank text and non-numeric text, so paging
                // never falls back to defaults. The service receives start and limit exactly as
                // sent.
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                // A null, empty or whitespace-only name becomes "", meaning no name filter.
                areaName = !string.IsNullOrEmpty(areaName) && !string.IsNullOrWhiteSpace(areaName) ? areaName : "";
                // The service assigns this value through the out parameter. The initial 0 is
                // replaced whenever the call returns.
                int lenth = 0;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

                // Results are limited to the wards in the session user's ward-code list.
                var list = serv.GetAllWmWardInfo(start, limit, out lenth, areaName, userModel.WardCodeList);
                // First is set only after the service call returns. On an exception, neither
                // Second nor Third is filled, and the catch sets First to false.
                re.First = true;
                re.Second = list;
                re.Third = lenth;
                
            }
            catch (Exception e)
            {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);

        } 
        private void DeleteWmWardInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                // ids must be a JSON string array. A malformed value fails in the catch, before
                // the service is called.
                var ids = JsonHelper.DeserializeObject<List<string>>
                    (request.Params["ids"]);
                     var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                     // The listed ward ids are handed to the service as deserialized, even when
                     // the array is empty. The service's boolean is passed through as First.
                     var flag = serv.DeleteWmWardInfo(ids);
                     re.First = flag;
               }
                catch(Exception e) {
                    nlog.Error(e);
                    re.First = false;
                    re.Fourth = e.Message;
                 }
             ResponseWrite(re);
         }

        private void GetAllWmDeptInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                // Unlike the ward search, this search reads no session user, so departments are
                // not limited to the user's ward-code list.
                string deptName = request.Params["deptName"];
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                int lenth = 0;
                // Same normalisation as the ward search: a blank name means no filter.
                deptName = !string.IsNullOrEmpty(deptName) && !string.IsNullOrWhiteSpace(deptName) ? deptName : "";
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // First is set to true before the service call. If the call throws, the catch
                // overwrites it with false, so the final value still matches the outcome.
                re.First = true;
                re.Second = serv.GetAllWmDeptInfo(start, limit, out lenth, deptName);
                re.Third = lenth;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
 
        /// <summary>
        /// Pages the rooms of one ward. The total row count comes back through lenth into Third.
        /// </summary>
        private void GetAllWmWardRoomInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                string wardCode = request.Params["wardCode"];
                int lenth = 0;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                re.First = true;
                // An empty name filter is passed, so rooms are selected by wardCode alone.
                // wardCode is forwarded as read, and a missing parameter arrives as null.
                re.Second = serv.GetAllWmWardRoomInfo(start, limit, out lenth, "", wardCode);
                re.Third = lenth;

                Console.WriteLine("length = " + lenth);
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        /// <summary>
        /// Pages the host devices of one ward, returning the total in Third.
        /// </summary>
        private void GetAllWmWardHostInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try
            {
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                string wardCode = request.Params["wardCode"];
                int lenth = 0;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof(WmAreaService)) as WmAreaService;
                re.First = true;
                // Hosts are paged per ward with no name filter, and wardCode is passed as read. A
                // parse failure in start or limit stops the handler before this call.
                re.Second = serv.GetAllWmWardHostInfo(start, limit, out lenth, wardCode);
                re.Third = lenth;

                Console.WriteLine("length = " + lenth);
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        /// <summary>
        /// Pages the beds of one ward, returning the total in Third.
        /// </summary>
        private void GetAllWmWardBedInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string wardCode = request.Params["wardCode"];
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                int lenth = 0;
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                re.First = true;
                // All three inputs are read before the call, so a non-numeric start or limit ends
                // in the catch even though wardCode was read first.
                re.Second = serv.GetAllWmWardBedInfo(start, limit, out lenth, wardCode);
                re.Third = lenth;
                Console.WriteLine("个体数：" + lenth);
            }
            catch (Exception e) {                
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        /// <summary>
        /// Lists device-to-ward bindings. The group filter list is built only when no groupId is
        /// given and a user is in session; otherwise the list stays empty.
        /// </summary>
        private void GetAllWmPlayerWardRefInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                int start = int.Parse(request.Params["start"]);
                int limit = int.Parse(request.Params["limit"]);
                string wardCode = request.Params["wardCode"];
                // groupId is kept as read, including null or blank values. When it is set, the
                // groupids list below stays empty, and the service gets both the requested id and
                // the empty list.
                var groupId = request.Params["groupId"];
                // The comma list in code becomes trimmed, non-blank entries. A missing parameter
                // yields an empty list rather than null.
                List<string> code = SplitStr(request.Params.Get("code"));

                string playerName = request.Params["playerName"];
                int lenth = 0;
                var serv1 = ServiceManager.GetByType(typeof(UserService)) as UserService;

                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                // These defaults hold when no user is in the session: isAdmin is false, no groups
                // are collected, and a null userModel is passed on to the service.
                var isAdmin = false;
                var groups = new List<GroupModel>();
                var groupids = new List<string>();
                if (userModel != null)
                {
                    // isAdmin is computed whenever a user is present, even when groupId is given
                    // and the group lookup below is skipped. It is forwarded to the service in
                    // both cases.
                    isAdmin = SystemUserConfiguration.HasAccount(userModel.Account);
                    if (string.IsNullOrWhiteSpace(groupId))
                    {
                        // Account holders found by SystemUserConfiguration see every group plus
                        // the "defaultGroup" entry. Other users see only their own groups.
                        if (isAdmin)
                        {
                            groups = serv1.FindAllGroup();
                            // The extra "defaultGroup" id is appended after the stored groups, so
                            // it is always the last id in the list for these accounts.
                            groups.Add(new GroupModel { Id = "defaultGroup" });
                        }
                        else
                        {
                            groups = serv1.FindGroup(userModel.Id);
                        }
                        // Only the ids are forwarded. A group id appears as many times as
                        // FindAllGroup or FindGroup return it.
                        foreach (var gm in groups)
                        {
                            groupids.Add(gm.Id);
                        }
                    }
                }
                // A blank or whitespace player name becomes "" so the service gets no null filter.
                playerName = string.IsNullOrWhiteSpace(playerName) ? "" : playerName;
                var serv = ServiceManager.GetByType(typeof(WmAreaService)) as WmAreaService;
                re.First = true;
                // Ten arguments in a fixed positional order: start, limit, the out count, the code
                // list, isAdmin, wardCode, groupId, groupids, playerName and the user. They must
                // stay aligned with the service signature.
                re.Second = serv.GetAllWmPlayerWardRefInfo(start, limit, out lenth, code ,isAdmin, wardCode, groupId, groupids,playerName, userModel);
                re.Third = lenth;
            }
            catch (Exception e) {
                nlog.Error(e);

                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        /// <summary>
        /// Splits a comma list into trimmed, non-blank parts. For example, "a, ,b ," gives
        /// ["a","b"]; null or blank input gives an empty list.
        /// </summary>
        private static List<string> SplitStr(string code)
        {
            var names = new List<string>();
            // A whitespace-only string is treated like null here, so the empty list is returned
            // before Split is reached.
            if (string.IsNullOrWhiteSpace(code))
            {
                return names;
            }
            // Split keeps empty entries, so "a,,b" gives three parts and the trim-and-test step
            // below drops the empty middle one. Duplicates are kept, so "a,a" gives ["a","a"], and
            // the order follows the input.
            string[] args = code.Split(',');
            for (int j = 0; j < args.Length; j++)
            {
                string arg = args[j].Trim();
                if (!string.IsNullOrWhiteSpace(arg))
                {
                    names.Add(arg);
                }
            }
            return names;
        }

        /// <summary>
        /// Binds many devices to one ward in a single call. deviceIds must be a JSON string array.
        /// </summary>
        private void AddWmPlayerWardRefInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                // Unlike the single-device bindings below, this one passes only the account to the
                // service. It also calls AddWmWardRefInfo rather than a method with Player in its
                // name.
                var deviceIds = JsonHelper.DeserializeObject<List<string>>(request.Params["deviceIds"]);
                string wardCode = request.Params["wardCode"];
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                var flag = serv.AddWmWardRefInfo(deviceIds, wardCode, userModel.Account);
                re.First = flag;

            }
            catch (Exception e)
            {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;

            }
            ResponseWrite(re);
        }    

        /// <summary>
        /// Binds one device to a room of a ward.
        /// </summary>
        private void AddWmPlayerWardRoomRefInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
            
                string wardCode = request.Params["wardCode"];
                string roomId = request.Params["roomId"];
                string deviceId = request.Params["deviceId"];
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // The service receives the device, the ward code and the room in that order,
                // together with the whole session user, which may be null.
                var flag = serv.AddWmPlayerWardRoomRefInfo(deviceId,wardCode,roomId, userModel);
                re.First = flag;

            }
            catch (Exception e)
            {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;

            }
            ResponseWrite(re);
        }    

        /// <summary>
        /// Binds one device to a host device within a ward.
        /// </summary>
        private void AddWmPlayerWardRHostRefInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string wardCode = request.Params["wardCode"];
                // The request field hostDeviceId is read into hostDevice and passed as the third
                // service argument.
                string hostDevice = request.Params["hostDeviceId"];
                string deviceId = request.Params["deviceId"];
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof(WmAreaService)) as WmAreaService;
                var flag = serv.AddWmPlayerWardHostRefInfo(deviceId, wardCode, hostDevice, userModel);
                re.First = flag;

            }
            catch (Exception e)
            {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;

            }
            ResponseWrite(re);
        }    

        private void AddWmWardInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel re = new ResponseModel();
            try
            {
                // data is the ward as JSON. A malformed value throws during deserialization and
                // ends in the catch without reaching the service.
                string model = request.Params["data"];
                var wm = JsonHelper.DeserializeObject<WmWardModel>(model);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                var flag = serv.AddWmWardInfo(wm, userModel.Account);
                re.First = flag;
                // A false result is reported as a duplicate ward code, whatever the service's
                // actual reason was.
                if (!flag) {
                    re.Fourth = "病区编号不允许重复";
                }
            }
            catch (Exception e)
            {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        /// <summary>
        /// Bulk-imports wards from an uploaded spreadsheet. The whole file is rejected on the first
        /// bad row, before any ward is saved, so an import never stores only part of a file.
        /// </summary>
        private void AddListWard(HttpRequest request, HttpResponse response) {
            var re = new ResponseModel();
            try {
                // Without an uploaded file the handler replies at once. Nothing is written to disk
                // and no service is called.
                if (request.Files.Count < 1) {
                    re.First = false;
                    re.Fourth = "请上传信息文件";
                    re.Success = false;
                    ResponseWrite(re);
                    return;
                }
                // Only the first uploaded file is read; any further files in the same request are
                // ignored.
                var file = request.Files[0];
                string savepath = request.MapPath("/wardmedia/picture");
                // The picture directory is created before the import because its physical path is
                // passed to ExcelFileHelper.Import below.
                if (!System.IO.Directory.Exists(request.MapPath("/wardmedia/picture"))) {
                    System.IO.Directory.CreateDirectory(request.MapPath("/wardmedia/picture"));
                }

                // The upload is stored under a second-precision timestamp plus its original name.
                // Two uploads with the same name in the same second map to one path, which is why
                // any existing file is removed first.
                var fname = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetFileName(file.FileName));
                // Every early-return path below deletes the saved upload. Only the outer catch
                // leaves it on disk.
                if (File.Exists(fname)) File.Delete(fname);
                // The upload is saved to disk because ExcelFileHelper.Import takes a file path,
                // not the upload stream.
                file.SaveAs(fname);
                var imgurl = "/wardmedia/picture";
                var tb = new DataTable();
                var imgdic = new Dictionary<string, Image>();
                // The import fills both the table and the image dictionary. On failure the reply
                // carries a fixed message instead of the exception text.
                if (!ExcelFileHelper.Import(fname, 3, out tb, request.MapPath(imgurl), out imgdic)) {
                    re.First = false;
                    re.Fourth = "文件数据读取错误!请检查文件是否损坏;列头名称是否重复等.";
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }
                // All three header columns must exist before any row is read. The row loop below
                // indexes "病区编号" and "病区名称" directly and would throw without them. "病区类型" is
                // required here but is not read afterwards.
                if (tb.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "病区编号").Count() < 1) {
                    re.First = false;
                    re.Success = false;
                    re.Fourth = "病区编号 列不存在";
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }
                if (tb.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "病区名称").Count() < 1) {
                    re.First = false;
                    re.Success = false;
                    re.Fourth = "病区名称 列不存在";
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }
                if (tb.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "病区类型").Count() < 1) {
                    re.First = false;
                    re.Success = false;
                    re.Fourth = "病区类型 列不存在";
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }

                // Stored ward codes are looked up through a directly created WmDoctorInfoService,
                // not through ServiceManager.
                var server = new WmDoctorInfoService();
                var list = new List<WmWardModel>();
                foreach (var row in tb.AsEnumerable()) {
                    var m = new WmWardModel();
                    // The code is checked against stored wards only. Two rows with the same code
                    // inside one file are not caught here.
                    if (!string.IsNullOrWhiteSpace(row["病区编号"].ToString())) {
                        // The duplicate check runs before the empty-name and empty-code checks, so
                        // a row that has both a clash and a blank name reports the clash. A blank
                        // code skips the lookup and is rejected further down.
                        if (server.SelectWardByWardCode(row["病区编号"].ToString()) != "0") {
                            // Any lookup result other than the string "0" is treated as an
                            // existing ward with this code.
                            re.Success = false;
                            re.Fourth = string.Format("病区编号【{0}】重复", row["病区编号"].ToString());
                            File.Delete(fname);
                            ResponseWrite(re);
                            return;
                        }
                    }
                    // An empty cell holds DBNull, whose ToString is the empty string, so blank
                    // cells reach the checks below as "".
                    m.WardCode = row["病区编号"].ToString();
                    m.WardName = row["病区名称"].ToString();
                   
                    // A blank name is checked before a blank code, so a row with both cells empty
                    // reports the name.
                    if (string.IsNullOrWhiteSpace(m.WardName)) {
                        re.First = false;
                        re.Success = false;
                        re.Fourth = "病区名称为空,修改后重新导入";
                        File.Delete(fname);
                        ResponseWrite(re);
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(m.WardCode)) {
                        re.First = false;
                        re.Success = false;
                        re.Fourth = "病区ID为空,修改后重新导入";
                        File.Delete(fname);
                        ResponseWrite(re);
                        return;
                    }

                    // list receives only rows that passed every check above, in file order.
                    list.Add(m);
                }
                // This catches a sheet that has the header row but no data rows.
                if (list.Count == 0) {
                    re.Fourth = "上传的文件没有病区数据，请录入数据后上传";
                    re.Success = false;
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }

                // Order numbers continue from the current maximum in file order. For example, with
                // a stored maximum of 12 and three rows, the rows get "13", "14" and "15".
                var user = HttpContext.Current.Session["USER"] as UserModel;
                // A new WmAreaService is created here, while the single-ward add uses the one
                // returned by ServiceManager.
                var service = new WmAreaService();
                var doctorMaxNO = service.GetWardRefInfoMaxOrderNO();
                for (int i = 0; i < list.Count; i++)
                {
                    // Each order number is set just before its insert. Inserts run one at a time,
                    // so if one fails, the wards earlier in the list are already saved and the
                    // later ones are neither numbered nor inserted.
                    list[i].OrderNo = (doctorMaxNO + i + 1).ToString(); ;
                    // A failed insert stops the import and reports the ward code that was not saved.
                    if (!service.AddWmWardInfo(list[i], user.Account)) {
                        re.First = false;
                        re.Success = false;
                        re.Fourth = string.Format("病区编号【{0}】重复", list[i].WardCode);
                        File.Delete(fname);
                        ResponseWrite(re);
                        return;
                    }
                }

                File.Delete(fname);
                // On this path the outcome is carried by Success; First is not assigned.
                re.Success = true;
                ResponseWrite(re);
            }
            catch (Exception e) {
                // This catch writes its own reply because there is no ResponseWrite after the
                // try/catch in this method.
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
                ResponseWrite(re);
            }
        }

        private void ModifyWmWardInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string model = request.Params["data"];
                var wm = JsonHelper.DeserializeObject<WmWardModel>(model);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // The edited ward and the session account go to the service. Its boolean becomes
                // First, with no message on false.
                var flag = serv.ModifyWmWardInfo(wm,userModel.Account); 
                re.First = flag;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        
        private void AddWmWardRoomInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string model = request.Params["data"];
                // data is the room as JSON. It is deserialized before the order-number default
                // below is applied.
                var wm = JsonHelper.DeserializeObject<WmWardRoomModel>(model);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;


                // A missing or "0" order number is taken from the room number, but only when the
                // room is numeric. For example, room "305" sorts as "305", while room "A2" keeps
                // the empty order number.
                if (string.IsNullOrEmpty(wm.OrderNo) || wm.OrderNo=="0")
                {
                       if(MethodExt.isNumber(wm.Room))
                       {

                       wm.OrderNo=wm.Room;
                       }
                }
               

                // The room add passes the whole session user, while the ward and bed adds pass
                // only the account.
                var flag = serv.AddWmWardRoomInfo(wm, userModel); 
                re.First = flag;
                // A false result from the service is reported to the user as a room number that is
                // already used in the same ward.
                if (!flag)
                {
                    re.Fourth = "同一个病区房号不允许重复";
                }

                re.First = flag;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        private void AddWmWardBedInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel re = new ResponseModel();
            try
            {
                string model = request.Params["data"];
                var wm = JsonHelper.DeserializeObject<WmWardBedModel>(model);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;

                // This is the same defaulting as for rooms. A numeric bed such as "12" becomes
                // order "12"; a non-numeric bed keeps what was sent.
                if (string.IsNullOrEmpty(wm.OrderNo) || wm.OrderNo == "0")
                {
                    if (MethodExt.isNumber(wm.Bed))
                    {

                        wm.OrderNo = wm.Bed;
                    }
                }

                // Only the account is passed here, unlike the room add and the bed modify, which
                // pass the whole user.
                var flag = serv.AddWmWardBedInfo(wm, userModel.Account);
                re.First = flag;
                // A false result is reported as a bed number that is already used in the same
                // ward.
                if (!flag) {
                    re.Fourth = "同一个病区床号不允许重复";
                }
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        private void ModifyWmWardRoomInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string model = request.Params["data"];
                var wm = JsonHelper.DeserializeObject<WmWardRoomModel>(model);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // No order-number default is applied on modify, so a blank or "0" OrderNo is sent
                // to the service as it arrived.
                var flag = serv.ModifyWmWardRoomInfo(wm, userModel);
                re.First = flag;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        /// <summary>
        /// Reassigns the beds of one room. bedIds is a JSON string array, and data is the room as
        /// JSON.
        /// </summary>
        private void ModifyWmWardRoomBedRef(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string wardCode = request.Params["wardCode"];
                // All three inputs are parsed before the service call. A malformed bedIds or data
                // value throws here, so the service is never reached.
                var bedIds = JsonHelper.DeserializeObject<List<string>>(request.Params["bedIds"]);
                var model = JsonHelper.DeserializeObject<WmWardRoomModel>(request.Params["data"]);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // The arguments go in the order ward code, room model, bed ids, then user.
                var flag = serv.ModifyWmWardRoomBedRef(wardCode ,model, bedIds,userModel);
                re.First = flag;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        private void ModifyWmWardBedInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string model = request.Params["data"];
                var wm = JsonHelper.DeserializeObject<WmWardBedModel>(model);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // The bed modify passes the whole user, while the bed add passes only the account.
                var flag = serv.ModifyWmWardBedInfo(wm, userModel);
                re.First = flag;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        
        private void AddWmDeptInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string model = request.Params["data"];
                // data is the department as JSON. The department is added together with the
                // session account.
                var wm = JsonHelper.DeserializeObject<WmDeptModel>(model);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                var flag = serv.AddWmDeptInfo(wm, userModel.Account);
                re.First = flag;
                // A false result is reported as a duplicate department code.
                if (!flag)
                {
                    re.Fourth = "科室编码不允许重复";
                }
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        private void ModifyWmDeptInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string model = request.Params["data"];
                var wm = JsonHelper.DeserializeObject<WmDeptModel>(model);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // The department modify passes only the account and reports the service's boolean
                // without a message.
                var flag = serv.ModifyWmDeptInfo(wm, userModel.Account);
                re.First = flag;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        /// <summary>
        /// Saves which departments belong to a ward. wmDeptIds is a JSON string array.
        /// </summary>
        private void SaveWmWardRel(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string wmWardId = request.Params["wmWardId"];
                // The department id list is forwarded as deserialized. SaveWmWardRel decides what
                // an empty list means.
                var wmDeptIds = JsonHelper.DeserializeObject<List<string>>(request.Params["wmDeptIds"]);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                var succeeded = serv.SaveWmWardRel(wmWardId, wmDeptIds, userModel.Account);
                re.First = succeeded;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        /// <summary>
        /// Saves the reverse link, which wards belong to a department.
        /// </summary>
        private void SaveWmDeptRel(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string wmDeptId = request.Params["wmDeptId"];
                // The ward ids for one department are forwarded with the session account,
                // mirroring SaveWmWardRel with the roles swapped.
                var wmWardIds = JsonHelper.DeserializeObject<List<string>>(request.Params["wmWardIds"]);
                UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                var succeeded = serv.SaveWmDeptRel(wmDeptId, wmWardIds, userModel.Account);
                re.First = succeeded;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        private void GetCanSelectedDept(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string wardCodeId = request.Params["wardCodeId"];
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                re.First = true;
                // The service result for wardCodeId goes into Second unchanged. No session user is
                // read or passed here.
                re.Second = serv.GetCanSelectedDept(wardCodeId);
            } catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        private void GetAlreadySelectedDept(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string wardCodeId = request.Params["wardCodeId"];
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                re.First = true;
                // Paired with GetCanSelectedDept: it takes the same wardCodeId parameter and puts
                // its result in Second.
                re.Second = serv.GetAlreadySelectedDept(wardCodeId);
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        /// <summary>
        /// Returns the template's virtual path for the client to fetch, not the file itself. First
        /// is false when the file is missing on disk.
        /// </summary>
        private void DownloadWardImporttemplate(HttpRequest request, HttpResponse response) {
            ResponseModel reps=new ResponseModel();
            try
            {
                // The path is virtual. MapPath turns it into a physical path only for the
                // existence check, and the client receives the virtual form in Second.
                string path = "/wardmedia/TemplatePath/病区导入模板.xlsx";
                if (System.IO.File.Exists(request.MapPath(path)) == false) {
                    // A missing template gives First false with Second and Fourth unset, so the
                    // client gets no error text.
                    reps.First = false;
                }
                else {
                    reps.First = true;
                    reps.Second = path;
                }

            }
            catch (Exception e) {
                nlog.Error(e);
                reps.First = false;
                reps.Fourth = e.Message;
            }
            ResponseWrite(reps);
        }
        /// <summary>
        /// Same as the ward template, for the department template.
        /// </summary>
        private void DownloadDeptImporttemplate(HttpRequest request, HttpResponse response) {
            ResponseModel reps = new ResponseModel();
            try {
                // Only the file name differs from the ward template handler; the existence check
                // and the reply are the same.
                string path = "/wardmedia/TemplatePath/科室导入模板.xlsx";
                if (System.IO.File.Exists(request.MapPath(path)) == false) {
                    reps.First = false;
                }
                else {
                    reps.First = true;
                    reps.Second = path;
                }

            }
            catch (Exception e) {
                nlog.Error(e);
                reps.First = false;
                reps.Fourth = e.Message;
            }
            ResponseWrite(reps);
        }

        /// <summary>
        /// Bulk-imports departments. It follows the same steps as AddListWard, using the department
        /// columns and a department order sequence.
        /// </summary>
        private void AddListDept(HttpRequest request, HttpResponse response) {
            var re = new ResponseModel();
            try {
                if (request.Files.Count < 1) {
                    re.First = false;
                    re.Fourth = "请上传信息文件";
                    re.Success = false;

                    ResponseWrite(re);
                    return;
                }

                // The directory is ensured before the uploaded file is read. The order differs
                // from AddListWard, but the effect is the same.
                string savepath = request.MapPath("/wardmedia/picture");
                if (!System.IO.Directory.Exists(request.MapPath("/wardmedia/picture"))) {
                    System.IO.Directory.CreateDirectory(request.MapPath("/wardmedia/picture"));
                }
                var file = request.Files[0];

                // The upload goes to the temp folder under the same timestamp-plus-name scheme as
                // the ward import, and any file already at that path is deleted first.
                var fname = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetFileName(file.FileName));
                if (File.Exists(fname)) File.Delete(fname);
                file.SaveAs(fname);
                var imgurl = "/wardmedia/picture";
                var tb = new DataTable();
                var imgdic = new Dictionary<string, Image>();
                // This is the same import call and fixed error reply as in the ward import.
                if (!ExcelFileHelper.Import(fname, 3, out tb, request.MapPath(imgurl), out imgdic)) {
                    re.First = false;
                    re.Fourth = "文件数据读取错误!请检查文件是否损坏;列头名称是否重复等.";
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }
                // Department headers are checked with the same exact-match rule. "科室类型" is
                // required but, as with wards, is not read afterwards.
                if (tb.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "科室编号").Count() < 1) {
                    re.First = false;
                    re.Success = false;
                    re.Fourth = "科室编号 列不存在";
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }
                if (tb.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "科室名称").Count() < 1) {
                    re.First = false;
                    re.Success = false;
                    re.Fourth = "科室名称 列不存在";
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }
                if (tb.Columns.Cast<DataColumn>().Where(x => x.ColumnName == "科室类型").Count() < 1) {
                    re.First = false;
                    re.Success = false;
                    re.Fourth = "科室类型 列不存在";
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }

                // Stored department codes are looked up through a directly created
                // WmDoctorInfoService; any result other than "0" is treated as a clash.
                var server = new WmDoctorInfoService();
                var list = new List<WmDeptModel>();
                foreach (var row in tb.AsEnumerable()) {
                    var m = new WmDeptModel();
                    if (!string.IsNullOrWhiteSpace(row["科室编号"].ToString())) {
                        // As with wards, this only catches clashes with stored departments, not
                        // repeats within the file.
                        if (server.SelectDeptByDeptCode(row["科室编号"].ToString()) != "0") {                        
                            re.Success = false;
                            re.Fourth = string.Format("科室编号【{0}】重复", row["科室编号"].ToString());
                            File.Delete(fname);
                            ResponseWrite(re);
                            return;
                        }
                    }
                    // Blank cells become "" here, so the name and code checks below see them as
                    // whitespace-only.
                    m.DeptCode = row["科室编号"].ToString();
                    m.DeptName = row["科室名称"].ToString();
                    if (string.IsNullOrWhiteSpace(m.DeptName)) {
                        re.First = false;
                        re.Success = false;
                        re.Fourth = "科室名称为空,修改后重新导入";
                        File.Delete(fname);
                        ResponseWrite(re);
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(m.DeptCode)) {
                        re.First = false;
                        re.Success = false;
                        re.Fourth = "科室ID为空,修改后重新导入";
                        File.Delete(fname);
                        ResponseWrite(re);
                        return;
                    }
                    list.Add(m);
                }
                // This catches a sheet that has the headers but no data rows.
                if (list.Count == 0) {
                    re.Fourth = "上传的文件没有科室数据，请录入数据后上传";
                    re.Success = false;
                    File.Delete(fname);
                    ResponseWrite(re);
                    return;
                }

                // Counts the successful inserts, so the total can be compared with list.Count
                // after the loop.
                int sizenum = 0;
                var user = HttpContext.Current.Session["USER"] as UserModel;
                // Unlike the ward import, the department import takes its WmAreaService from
                // ServiceManager.
                var serv = ServiceManager.GetByType(typeof(WmAreaService)) as WmAreaService;
                // This is numbered like the ward import. For example, a maximum of 4 and two rows
                // gives "5" and "6".
                var doctorMaxNO = serv.GetDeptInfoMaxOrderNO();
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].OrderNo = (doctorMaxNO + i + 1).ToString(); ;

                    // Unlike the ward import, a failed insert does not stop the loop. For example,
                    // with rows D1, D2 and D3 where D2 fails, D1 and D3 are saved, sizenum ends at
                    // 2, Fourth names D2, and First and Success are false. When several rows fail,
                    // Fourth keeps only the last failing code.
                    if (serv.AddWmDeptInfo(list[i], user.Account)) {
                        sizenum++;
                    }
                    else {
                        re.Fourth = string.Format("科室编号【{0}】重复", list[i].DeptCode);
                    }
                }
                // sizenum counts only the inserts that succeeded, so it falls short of list.Count
                // when any row was not saved. An insert that throws goes to the catch instead.
                if (sizenum == list.Count) {
                    re.First = true;
                }
                else {
                    re.First = false;
                
                }
                // The upload is deleted on this path too, as in AddListWard.
                File.Delete(fname);
                // Success is given the same value as First, so both fields agree after the insert
                // loop.
                re.Success = sizenum == list.Count;
                ResponseWrite(re);
            }
            catch (Exception e) {
                // This catch writes its own reply, as in AddListWard, because no ResponseWrite
                // follows the try/catch.
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
                ResponseWrite(re);
            }
        }

        private void GetCanSelectedWard(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                // deptCodeId is forwarded as read, and the service result goes into Second
                // unchanged.
                string deptCodeId = request.Params["deptCodeId"];
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                re.First = true;
                re.Second = serv.GetCanSelectedWard(deptCodeId);
            } catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        private void GetAlreadySelectedWard(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                // Paired with GetCanSelectedWard: it takes the same deptCodeId parameter and puts
                // its result in Second.
                string deptCodeId = request.Params["deptCodeId"];
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                re.First = true;
                re.Second = serv.GetAlreadySelectedWard(deptCodeId);
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        private void DeleteWmDeptInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                var ids = JsonHelper.DeserializeObject<List<string>>
                    (request.Params["ids"]);
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // The listed department ids go to the service even when the array is empty, and
                // its boolean becomes First.
                var flag = serv.DeleteWmDeptInfo(ids);

                re.First = flag;
            }
            catch(Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        private void DeleteWmWardRoomInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                var ids = JsonHelper.DeserializeObject<List<string>>
                    (request.Params["ids"]);
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // Room deletion follows the same pattern: ids is a JSON string array, and the
                // service's boolean is passed through as First.
                var flag = serv.DeleteWmWardRoomInfo(ids);
                re.First = flag;
            }
            catch(Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
        
        private void DeleteWmWardBedInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                var ids = JsonHelper.DeserializeObject<List<string>>
                    (request.Params["ids"]);
                var serv = ServiceManager.GetByType(typeof (WmAreaService)) as WmAreaService;
                // Bed deletion follows the same pattern as room deletion, with the service's
                // boolean in First.
                var flag = serv.DeleteWmWardBedInfo(ids);
                re.First = flag;
            }
            catch(Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }


        /// <summary>
        /// Monitor handlers use a new WmMonitorService rather than the shared service instance.
        /// </summary>
        private void GetAllWmMonitorInfo(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                // monitorName and wardCode are forwarded as read. Unlike the ward and department
                // searches, blank values are not turned into "", and there is no paging and no
                // total in Third.
                string monitorName = request.Params["monitorName"];
                string WardCode = request.Params["wardCode"];
                var serv = new WmMonitorService();
                var list = serv.GetAllWmMonitorInfo(monitorName, WardCode);
                re.First = true;
                re.Second = list;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        private void ModifyWmMonitor(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string model = request.Params["data"];
                // data is the monitor as JSON. No monitor handler reads the session user, so
                // nothing about the caller is passed to WmMonitorService.
                var wm = JsonHelper.DeserializeObject<WmMonitorModel>(model);
                var serv = new WmMonitorService();
                var flag = serv.ModifyWmMonitor(wm);
                // For monitor actions, First only means that no exception occurred. The service's
                // own result is returned in Second, unlike the other handlers, which put it in
                // First.
                re.First = true;
                re.Second = flag;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        private void AddWmMonitor(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                string model = request.Params["data"];
                var wm = JsonHelper.DeserializeObject<WmMonitorModel>(model);
                var serv = new WmMonitorService();
                var flag = serv.AddWmMonitor(wm);
                // First is true whenever no exception occurred; the add result is in Second.
                re.First = true;
                re.Second = flag;
            }
            catch (Exception e) {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }

        private void RemoveWmMonitor(HttpRequest request, HttpResponse response) {
            ResponseModel re = new ResponseModel();
            try {
                // ids is a JSON string array of the monitors to remove; a malformed value throws
                // here, before the service is created.
                var ids = JsonHelper.DeserializeObject<List<string>>
                     (request.Params["ids"]);
                var serv = new WmMonitorService();
                var flag = serv.RemoveWmMonitor(ids);
                // First is true whenever no exception occurred; the removal result is in Second.
                re.First = true;
                re.Second = flag;
            }
            catch (Exception e)
            {
                nlog.Error(e);
                re.First = false;
                re.Fourth = e.Message;
            }
            ResponseWrite(re);
        }
    }
}
