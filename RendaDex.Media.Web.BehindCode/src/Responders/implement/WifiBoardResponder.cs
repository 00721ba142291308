/*
 * Handles the wireless display board administration requests of the web back end. Process reads
 * the action parameter, lowercases it and hands the current HttpRequest to one private handler per
 * action. Most handlers follow one shape: read request parameters, validate them, fetch
 * WifiBoardService from ServiceManager, call it inside a try/catch, and fill a ResponseModel
 * before passing it to ResponseWrite. In that model First is the success flag, Second the payload,
 * Third a count and Fourth a message. IsRunning, SendProgram and MakeThumbnail also call a
 * separate board HTTP API, whose base address GetWifiboardPrefix builds from configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;

using RendaDex.Media.Constant;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Serialization;
using RendaDex.Media.NetWork;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 无线显示屏管理控制器
    /// </summary>
    public class WifiBoardResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Unix epoch in UTC. SendProgram subtracts its Ticks from the send time to build a
        /// millisecond serial id.
        /// </summary>
        private static readonly System.DateTime date1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Fixed identifier exposed through IResponder; it is always the lowercase string
        /// "wifiboard".
        /// </summary>
        public string ID
        {
            get { return "wifiboard"; }
        }

        #region public void Process()
        /// <summary>
        /// 无线显示屏管理
        /// </summary>
        public void Process()
        {
            // Routes one request by its action parameter. Both the request and the response come
            // from HttpContext.Current, so this must run on a thread that has a current HTTP
            // context. Only a few handlers take the response object; the others write their result
            // through ResponseWrite.
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // read the action from the request 
            string action = request.Params.Get("action");
            if (null != action)
            {
                // Trimming and lowercasing make matching case-insensitive, so " GetGroups "
                // selects the "getgroups" case. A missing parameter stays null and falls through
                // to the default branch.
                action = action.Trim().ToLower();
            }

            // parse controller and perform related operation
            switch (action)
            {
                // Each case only delegates. All reading, validation and output happen in the
                // called handler.
                case "getgroups":
                    #region 获取分组列表
                    {
                        this.GetAllGroups(request);
                    }
                    #endregion
                    break;
                case "addgroup":
                    #region 添加新分组
                    {
                        this.AddGroup(request);
                    }
                    #endregion
                    break;
                case "renamegroup":
                    #region 重命名分组
                    {
                        this.RenameGroup(request);
                    }
                    #endregion
                    break;
                case "deletegroup":
                    #region 删除分组
                    {
                        this.DeleteGroup(request);
                    }
                    #endregion
                    break;
                case "moveboards":
                    #region 更改无线显示屏分组
                    {
                        this.MoveGroupOf(request);
                    }
                    #endregion
                    break;
                case "getprogramgroups":
                    #region 获取节目分组列表
                    {
                        this.GetAllProgramGroups(request);
                    }
                    #endregion
                    break;
                case "addprogramgroup":
                    #region 添加节目分组
                    {
                        this.AddProgramGroup(request);
                    }
                    #endregion
                    break;
                case "deleteprogramgroup":
                    #region 删除节目分组
                    {
                        this.DeleteProgramGroup(request);
                    }
                    #endregion
                    break;
                case "getwifiboard":
                    #region 获取无线显示屏
                    {
                        this.GetWifiboard(request);
                    }
                    #endregion 
                    break;
                case "getwifiboardbygroup":
                    #region 根据分组获取无线显示屏
                    {
                        this.GetWifiboardByGroupid(request);
                    }
                    #endregion
                    break;
                case "deletewifiboard":
                    #region 删除无线显示屏
                    {
                        this.DeleteWifiboard(request);
                    }
                    #endregion
                    break;
                // The "savewifiboard" action is served by RenameWifiboard, which changes only the
                // name of one board, looked up by MAC.
                case "savewifiboard":
                    #region 重命名无线显示屏
                    {
                        this.RenameWifiboard(request);
                    }
                    #endregion 
                    break;
                case "gethistory":
                    #region 获取历史发送
                    {
                        this.GetHistory(request);
                    }
                    #endregion 
                    break;

                case "getprogram":
                    #region 根据id或名称搜索节目或节目列表
                    {
                        this.FindProgram(request);
                    }
                    #endregion
                    break;
                case "getprogrambygroupid":
                    #region 根据组获取节目列表
                    {
                        this.FindProgramByGroup(request);
                    }
                    #endregion
                    break;
                case "getprogramcontent":
                    #region 获取节目内容
                    {
                        this.GetProgramContent(request);
                    }
                    #endregion
                    break;
                case "updateprogram":
                    #region 修改节目
                    {
                        this.UpdateProgram(request);
                    }
                    #endregion
                    break;
                case "deleteprogram":
                    #region 删除节目
                    {
                        this.DeleteProgram(request);
                    }
                    #endregion
                    break;
                case "sendprogram":
                    #region 发送节目
                    {
                        this.SendProgram(request);
                    }
                    #endregion
                    break;
                // "preview" streams the API's reply back rather than JSON, so the response object
                // is passed along as well.
                case "preview":
                    #region makethumbnail
                    {
                        this.MakeThumbnail(request,response);
                    }
                    #endregion
                    break;
                case "isapirunning":
                    #region isrunning
                    {
                        this.IsRunning(request, response);
                    }
                    #endregion
                    break;
                case "getinkconfig":
                    #region getinkconfig
                    {
                        this.GetInkScreenConfig(request, response);
                    }
                    #endregion
                    break;
                case "setinkconfig":
                    #region setinkconfig
                    {
                        this.SetInkScreenConfig(request, response);
                    }
                    #endregion
                    break;
                
                // The actions from here on manage database views and the data contexts bound to
                // boards.
                case "createview":
                    #region createview
                    {
                        this.ReplaceOrAddView(request);
                    }
                    #endregion
                    break;
                case "dropview":
                    #region dropview
                    {
                        this.DropView(request);
                    }
                    #endregion
                    break;
                case "columnsinfo":
                    #region columnsinfo 获取自定义视图所有可用列
                    {
                        this.GetColumnsInformation(request);
                    }
                    #endregion
                    break;
                case "getdatacontext":
                    #region getdatacontext
                    {
                        this.GetDataContexts(request);
                    }
                    #endregion
                    break;
                case "deletedatacontext":
                    #region deletedatacontext
                    {
                        this.DeleteDataContext(request);
                    }
                    #endregion
                    break;
                case "adddatacontext":
                    #region adddatacontext
                    {
                        this.AddDataContext(request);
                    }
                    #endregion
                    break;
                case "savedatacontext":
                    #region savedatacontext
                    {
                        this.SetDataContext(request);
                    }
                    #endregion
                    break;
                case "renamedatacontext":
                    #region renamedatacontext
                    {
                        this.RenameDataContext(request);
                    }
                    #endregion
                    break;
                case "binddatacontext":
                    #region binddatacontext
                    {
                        this.BindDataContext(request);
                    }
                    #endregion
                    break;
                case "removebind":
                    #region removebind
                    {
                        this.RemoveBind(request);
                    }
                    #endregion
                    break;
                case "test":
                    #region test
                    {
                        this.Test(request,response);
                    }
                    #endregion
                    break;
                // Any unknown action, including a missing one (null), is reported through
                // ActionNotFound.
                default:
                    {
                        this.ActionNotFound(action);
                    }
                    break;
            }
        }
        #endregion

        #region 临时用的函数
        /// <summary>
        /// 临时测试用的函数
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Test(HttpRequest request, HttpResponse response)
        {
            // Queues two send records for a fixed MAC string through AddSend without reading the
            // request. Both share one UTC timestamp. The cmdid is the tick count plus a running
            // index, so a tick value T gives "T_0" and then "T_1". This keeps the two ids distinct
            // even though their times are equal.
            WifiBoardService woodPPService = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
            List<WifiBoardSend> sends = new List<WifiBoardSend>();

            int index = 0;
            DateTime now = DateTime.UtcNow;


            sends.Add(new WifiBoardSend()
            {
                cmdid = string.Format("{0}_{1}", now.Ticks.ToString(), (index++).ToString()),
                mac = "aa bb cc dd ee ff",
                createtime = now
            });
            sends.Add(new WifiBoardSend()
            {
                cmdid = string.Format("{0}_{1}", now.Ticks.ToString(), (index++).ToString()),
                mac = "aa bb cc dd ee ff",
                createtime = now
            });

            woodPPService.AddSend(sends);
        }
        #endregion

        #region private void IsRunning(HttpRequest request, HttpResponse response)
        /// <summary>
        /// 检查无线显示屏核心是否已启动
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void IsRunning(HttpRequest request, HttpResponse response)
        {
            // Probes the board API by requesting its "hello" endpoint, which is appended to the
            // prefix from GetWifiboardPrefix. Any non-empty body counts as running and is echoed
            // in Second. An empty or null body gives First false with no message, and a thrown
            // error gives First false with the exception text.
            ResponseModel return_json = new ResponseModel();

            try
            {
                string action = "hello";

                string prefix = this.GetWifiboardPrefix();
                string url = string.Format("{0}{1}", prefix, action);

                // The HttpClient used here exposes Get and Post methods that return a model
                // carrying ResponseText, the body of the reply.
                string result = new HttpClient().Get(url).ResponseText;

                return_json.First = !string.IsNullOrEmpty(result);
                return_json.Second = result;
            }
            catch (Exception ex)
            {
                // Exceptions raised by the probe end here and are reported as not running,
                // together with the exception message.
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion

        private void GetInkScreenConfig(HttpRequest request, HttpResponse response)
        {
            ResponseModel return_json = new ResponseModel();

            try
            {
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }
            ResponseWrite(return_json);
        }
        private void SetInkScreenConfig(HttpRequest request, HttpResponse response)
        {
            ResponseModel return_json = new ResponseModel();

            try
            {
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }
            ResponseWrite(return_json);
        }

        #region private void GetAllGroups(HttpRequest request)
        /// <summary>
        /// 获取分组列表
        /// </summary>
        /// <param name="request"></param>
        private void GetAllGroups(HttpRequest request)
        {
            // Returns the board group list wrapped in one synthetic root node, so the client
            // always receives a single top-level object.
            ResponseModel return_json = new ResponseModel();

            try
            {
                WifiBoardService woodPPService = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                List<WifiBoardGroup> groups = woodPPService.GetGroups();
                if (groups != null)
                {
                    //为和树图保持一致，将根删除，手动添加一个
                    #region 根分组
                    int child = 0;
                    // Searches for the first stored group whose id is -1. After the loop, child
                    // holds its index only when find is true; otherwise child equals groups.Count.
                    bool find = false;
                    for (; child < groups.Count; child++)
                    {
                        if (groups[child].id == -1)
                        {
                            find = true;
                            break;
                        }
                    }
                    if (find)
                    {
                        // Removing the stored root keeps it from appearing twice, because a root
                        // with id -1 is added by hand just below. Only the first match is removed.
                        groups.RemoveAt(child);
                    }
                    // The anonymous root has an empty name and id -1, and every remaining group
                    // becomes one of its children. The list is passed as the service returned it
                    // and is not rearranged into a tree here.
                    var root = new { name = "", id = -1, children = groups };
                    return_json.First = true;//返回明确状态
                    return_json.Second = root;
                    // Third counts the groups after the root was removed. Five stored groups that
                    // include the root therefore report 4.
                    return_json.Third = groups.Count;//返回数量
                    #endregion
                }
                else
                {
                    // A null list from the service is still reported as success, with no payload
                    // and a count of 0.
                    return_json.First = true;//返回明确状态
                    return_json.Third = 0;
                }
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void AddGroup(HttpRequest request)
        /// <summary>
        /// 添加分组
        /// </summary>
        /// <param name="request"></param>
        private void AddGroup(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            // data is a JSON object that is deserialized into WifiBoardGroup.
            string data = request.Params.Get("data");
            try
            {
                WifiBoardGroup group = JsonHelper.DeserializeObject<WifiBoardGroup>(data);
                // When deserialization yields null, First is false and no message is set.
                if (group != null)
                {
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                    // Missing fields get defaults before the insert. modifytime becomes the local
                    // current time, and parentid becomes -1, the same id that GetAllGroups uses
                    // for the root.
                    if (!group.modifytime.HasValue) group.modifytime = DateTime.Now;
                    if (!group.parentid.HasValue) group.parentid = -1;

                    int resId = service.AddGroup(group);
                    return_json.First = true;//返回明确状态
                    // Second carries the integer returned by the service's AddGroup.
                    return_json.Second = resId;
                }
                else
                {
                    return_json.First = false;
                }
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void RenameGroup(HttpRequest request)
        /// <summary>
        /// 重命名分组
        /// </summary>
        /// <param name="request"></param>
        private void RenameGroup(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            string name = request.Params.Get("name");
            string idstr = request.Params.Get("id");

            #region 参数校验
            // Validation runs in a fixed order: missing id, then missing name, then a non-numeric
            // id. Only the first failure is reported, and the service is called only when all
            // three checks pass.
            if (string.IsNullOrEmpty(idstr))
            {
                return_json.First = false;
                return_json.Fourth = tr("idisempty");
            }
            else if (string.IsNullOrEmpty(name))
            {
                return_json.First = false;
                return_json.Fourth = tr("name can not be null");
            }
            #endregion
            else
            {
                #region 进行标识转换
                int id;
                if (!int.TryParse(idstr, out id))
                {
                    return_json.First = false;
                    return_json.Fourth = tr("idformatinvalid");
                }
                #endregion
                else
                {
                    try
                    {
                        // Only id, name and a fresh local modifytime are set. Which of these
                        // fields RenameGroup writes is decided by the service.
                        WifiBoardGroup group = new WifiBoardGroup()
                        {
                            id = id,
                            modifytime = DateTime.Now,
                            name = name
                        };

                        WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                        int resId = service.RenameGroup(group);

                        return_json.First = true;//返回明确状态
                        return_json.Second = resId;
                    }
                    catch (Exception ex)
                    {
                        WifiBoardResponder.nlog.Error(ex);
                        return_json.First = false;
                        return_json.Fourth = ex.Message;
                    }
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void DeleteGroup(HttpRequest request)
        /// <summary>
        /// 删除分组
        /// </summary>
        /// <param name="request"></param>
        private void DeleteGroup(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            string ids = request.Params.Get("id");

            try
            {
                // int.Parse throws on a missing or non-numeric id. The catch below turns that into
                // First false, with the parse error message in Fourth.
                WifiBoardGroup model = new WifiBoardGroup()
                {
                    id = int.Parse(ids)
                };
                if (model != null)
                {
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    int resId = service.DeleteGroup(model);
                    return_json.First = true;
                    return_json.Second = resId;
                }
                else
                {
                    return_json.First = false;
                }
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void MoveGroupOf(HttpRequest request)
        /// <summary>
        /// 转移无线显示屏分组
        /// </summary>
        /// <param name="request"></param>
        private void MoveGroupOf(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            // The macs parameter is parsed below as a JSON string array.
            string macs = request.Params.Get("macs");//以逗号分隔
            string groupIdstr = request.Params.Get("groupid");

            #region 参数校验
            // Both checks always run. When both fail, the group id message overwrites the MAC
            // message, and either way the non-null Fourth blocks the operation.
            if (string.IsNullOrWhiteSpace(macs))
            {
                return_json.First = false;
                return_json.Fourth = tr("MAC is null or empty");
            }
            if (string.IsNullOrWhiteSpace(groupIdstr))
            {
                return_json.First = false;
                return_json.Fourth = tr("idisempty");
            }
            #endregion
            #region 实际操作
            // Fourth doubles as the validation flag: it is still null only if both parameters were
            // present.
            if (return_json.Fourth == null)
            {
                try
                {
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    // macs must be JSON such as ["m1","m2"]; it is not split on commas. Malformed
                    // JSON or a non-numeric groupid throws and is reported by the catch. Third
                    // receives the number returned by MoveGroupOfWifiboard.
                    int number = service.MoveGroupOfWifiboard(int.Parse(groupIdstr), JsonConvert.DeserializeObject<string[]>(macs));

                    return_json.First = true;
                    return_json.Third = number;
                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }
            #endregion

            ResponseWrite(return_json);
        }
        #endregion
        #region private void GetAllProgramGroups(HttpRequest request)
        /// <summary>
        /// 获取节目分组列表
        /// </summary>
        /// <param name="request"></param>
        private void GetAllProgramGroups(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            try
            {
                WifiBoardService woodPPService = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                var groups = woodPPService.GetProgramGroups();
                if (groups != null)
                {
                    // MakeTree turns the flat program group list into a TreeNode. Third is taken
                    // from the flat list passed in, not from the tree.
                    TreeNode tree = woodPPService.MakeTree(groups);
                    return_json.First = true;//返回明确状态
                    return_json.Second = tree;
                    return_json.Third = groups.Count;//返回数量
                }
                else
                {
                    return_json.First = true;//返回明确状态
                    return_json.Third = 0;
                }
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void AddProgramGroup(HttpRequest request)
        /// <summary>
        /// 添加节目分组
        /// </summary>
        /// <param name="request"></param>
        private void AddProgramGroup(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            string data = request.Params.Get("data");
            try
            {
                WifiBoardGroup group = JsonHelper.DeserializeObject<WifiBoardGroup>(data);
                if (group != null)
                {
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                    // Applies the same defaults as AddGroup, but stores the group through
                    // AddProgramGroup; program groups reuse the WifiBoardGroup type.
                    if (!group.modifytime.HasValue) group.modifytime = DateTime.Now;
                    if (!group.parentid.HasValue) group.parentid = -1;

                    int resId = service.AddProgramGroup(group);
                    return_json.First = true;//返回明确状态
                    return_json.Second = resId;
                }
                else
                {
                    return_json.First = false;
                }
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void DeleteProgramGroup(HttpRequest request)
        /// <summary>
        /// 删除节目分组
        /// </summary>
        /// <param name="request"></param>
        private void DeleteProgramGroup(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            string ids = request.Params.Get("id");

            try
            {
                // As in DeleteGroup, a bad id makes int.Parse throw, and the failure is reported
                // through the catch.
                WifiBoardGroup model = new WifiBoardGroup()
                {
                    id = int.Parse(ids)
                };
                if (model != null)
                {
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    int resId = service.DeleteProgramGroup(model);
                    return_json.First = true;
                    return_json.Second = resId;
                }
                else
                {
                    return_json.First = false;
                }
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void GetWifiboard(HttpRequest request)
        /// <summary>
        /// 获取无线显示屏
        /// </summary>
        /// <param name="request"></param>
        private void GetWifiboard(HttpRequest request)
        {
            // mac is a comma-separated list of board MACs. An empty or missing value passes null
            // to GetBoards.
            string macs = request.Params.Get("mac");//以逗号分隔
            string name = request.Params.Get("name");
            string start = request.Params.Get("start");
            string limit = request.Params.Get("limit");

            // For paging, start falls back to 0 when it is missing or non-numeric, because
            // TryParse writes 0 on failure. limit falls back to 1000.
            int istart;
            int.TryParse(start, out istart);
            int ilimit;
            if (!int.TryParse(limit, out ilimit)) ilimit = 1000;

            int count = 0;
            ResponseModel return_json = new ResponseModel();
            string[] macs2=null;
            // Only the whole string is trimmed, not each piece, so "a, b" yields "a" and " b" with
            // its leading space.
            if (!string.IsNullOrEmpty(macs))
                macs2 = macs.Trim().Split(',');

            try
            {
                WifiBoardService programservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                var result = programservice.GetBoards(out count, istart, ilimit,macs2);
                // Fills display gaps in place. An unnamed board shows its MAC as its name, and a
                // board with no group is reported in WifiBoardModel.RootGroupid.
                foreach (var item in result)
                {
                    if (string.IsNullOrEmpty(item.name)) item.name = item.mac;
                    if (!item.groupid.HasValue) item.groupid = WifiBoardModel.RootGroupid;
                }

                return_json.First = true;//返回明确状态
                return_json.Second = result;
                // Third is the count that GetBoards returns through its out parameter, kept apart
                // from the items in Second.
                return_json.Third = count;//返回数量

            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        /// <summary>
        /// Lists the boards of one group, optionally narrowed by a MAC substring. The root group id
        /// selects the unfiltered board list through GetBoards; any other id uses
        /// GetBoardsByGroupid. Paging defaults are the same as in GetWifiboard.
        /// </summary>
        private void GetWifiboardByGroupid(HttpRequest request)
        {
            string groupid = request.Params.Get("groupid");//分组id
            string mac = request.Params.Get("mac");//finder
            string start = request.Params.Get("start");
            string limit = request.Params.Get("limit");

            int istart;
            int.TryParse(start, out istart);
            int ilimit;
            if (!int.TryParse(limit, out ilimit)) ilimit = 1000;

            int count = 0;
            ResponseModel return_json = new ResponseModel();

            int igroupid;
            // A missing or non-numeric groupid skips the service entirely and reports the
            // idisempty message.
            if (int.TryParse(groupid, out igroupid))
            {
                try
                {
                    WifiBoardService programservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    IList<WifiBoardModel> result;
                    if (igroupid == WifiBoardModel.RootGroupid)
                        result = programservice.GetBoards(out count, istart, ilimit, null);
                    else
                        result = programservice.GetBoardsByGroupid(igroupid, istart, ilimit,
                                                           out count);
                    // The MAC filter is an ordinal, case-sensitive substring match applied to the
                    // page already fetched. Third keeps the count reported by the service, so for
                    // a page of 10 boards where 2 contain the text, Second holds 2 items and Third
                    // is unchanged.
                    if (!string.IsNullOrEmpty(mac))
                    {
                        result = result.Where(w => w.mac.Contains(mac)).ToList();
                    }
                    foreach (var item in result)
                    {
                        if (string.IsNullOrEmpty(item.name)) item.name = item.mac;
                        if (!item.groupid.HasValue) item.groupid = WifiBoardModel.RootGroupid;
                    }

                    return_json.First = true;//返回明确状态
                    return_json.Second = result;
                    return_json.Third = count;//返回数量

                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }
            else
            {
                return_json.First = false;
                return_json.Fourth = tr("idisempty");
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void DeleteWifiboard(HttpRequest req)
        /// <summary>
        /// 删除无线显示屏
        /// </summary>
        /// <param name="req"></param>
        private void DeleteWifiboard(HttpRequest req)
        {
            ResponseModel return_json = new ResponseModel();

            // macs is a JSON array of MAC strings, deserialized below.
            string macs = req.Params.Get("macs");
            if (string.IsNullOrEmpty(macs))
            {
                return_json.First = false;
                return_json.Fourth = tr("MAC is null or empty");
            }
            else
            {
                try
                {
                    List<string> ids = JsonConvert.DeserializeObject<List<string>>(macs);
                    WifiBoardService programservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    int count = programservice.DeleteWifiboard(ids);
                    // Deleting nothing is still reported as success, with nothinghappened in
                    // Fourth and no count. One or more deletions put the count in Second.
                    if (count < 1)
                    {
                        return_json.First = true;
                        return_json.Fourth = tr("nothinghappened");
                    }
                    else
                    {
                        return_json.First = true;
                        return_json.Second = count;
                    }

                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void RenameWifiboard(HttpRequest req)
        /// <summary>
        /// 修改无线显示屏名称
        /// </summary>
        /// <param name="req"></param>
        private void RenameWifiboard(HttpRequest req)
        {
            ResponseModel return_json = new ResponseModel();
            string data = req.Params.Get("data");
            if (string.IsNullOrEmpty(data))
            {
                return_json.First = false;
                return_json.Fourth = tr("argumentisempty");
            }
            else
            {
                try
                {
                    // data is a JSON object with name and mac properties. Invalid JSON throws and
                    // is reported through the catch.
                    JObject obj = JObject.Parse(data);
                    string name = (string)obj["name"];
                    string mac = (string)obj["mac"];
                    // The name test uses IsNullOrEmpty and the mac test uses IsNullOrWhiteSpace. A
                    // name made only of spaces is therefore accepted, while a MAC made only of
                    // spaces is rejected.
                    if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(mac))
                    {
                        return_json.First = false;
                        return_json.Fourth = tr("can not be empty");
                    }
                    else
                    {
                        WifiBoardService programservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                        int count = programservice.RenameWifiboard(mac, name);
                        // Unlike DeleteWifiboard, a count below 1, such as for an unknown MAC, is
                        // reported as a failure.
                        if (count < 1)
                        {
                            return_json.First = false;
                            return_json.Fourth = tr("nothinghappened");
                        }
                        else
                        {
                            return_json.First = true;
                            return_json.Second = count;
                        }

                    }
                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }
            ResponseWrite(return_json);
        }
        #endregion
        #region private void SaveWifiboard(HttpRequest req)
        /// <summary>
        /// 保存无线显示屏
        /// </summary>
        /// <param name="req"></param>
        private void SaveWifiboard(HttpRequest req)
        {
            ResponseModel return_json = new ResponseModel();
            string data = req.Params.Get("data");
            if (string.IsNullOrEmpty(data))
            {
                return_json.First = false;
                return_json.Fourth = tr("argumentisempty");
            }
            else
            {
                try
                {
                    // The whole board is deserialized from data and passed to UpdateWifiboard as a
                    // one-element array. A count below 1 is reported as a failure.
                    WifiBoardModel m = JsonHelper.DeserializeObject<WifiBoardModel>(data);
                    WifiBoardService programservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    int count = programservice.UpdateWifiboard(new WifiBoardModel[]{m});
                    if (count < 1)
                    {
                        return_json.First = false;
                        return_json.Fourth = tr("nothinghappened");
                    }
                    else
                    {
                        return_json.First = true;
                        return_json.Second = count;
                    }

                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }
            ResponseWrite(return_json);
        }
        #endregion 
        #region  private void GetHistory(HttpRequest request)
        /// <summary>
        /// 获取历史发送
        /// </summary>
        /// <param name="request"></param>
        private void GetHistory(HttpRequest request)
        {
            string name = request.Params.Get("name");           
            string starttime = request.Params.Get("starttime");
            string endtime = request.Params.Get("endtime");

            string start = request.Params.Get("start");
            string limit = request.Params.Get("limit");

            // Paging defaults are the same as in the board listings: start 0 and limit 1000.
            int istart;
            int.TryParse(start, out istart);
            int ilimit;
            if (!int.TryParse(limit, out ilimit)) ilimit = 1000;

            int count = 0;

            // A missing or unparsable start time leaves DateTime.MinValue, the earliest
            // representable value. A missing or unparsable end time becomes DateTime.MaxValue.
            DateTime starttime1, endtime1;
            DateTime.TryParse(starttime,out starttime1);
            if (!DateTime.TryParse(endtime, out endtime1)) endtime1 = DateTime.MaxValue;

            ResponseModel return_json = new ResponseModel();
            try
            {
                WifiBoardService wifiservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                // A parsed end time is moved to 23:59:59 of the same day so that records from that
                // whole day fall inside the range. An end given as midnight of a day becomes that
                // day's last second. MaxValue is left unchanged.
                if (endtime1 < DateTime.MaxValue)
                {
                    endtime1 = new DateTime(endtime1.Year, endtime1.Month, endtime1.Day, 23, 59, 59);
                }
                var result = wifiservice.GetSendHistory(name, starttime1, endtime1, istart, ilimit, out count);

                return_json.First = true;//返回明确状态
                return_json.Second = result;
                return_json.Third = count;//返回数量
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion

        #region private void FindProgram(HttpRequest request)
        /// <summary>
        /// 获取节目
        /// </summary>
        /// <param name="request"></param>
        private void FindProgram(HttpRequest request)
        {
            // Looks up one program by id, or falls back to a paged search by name.
            string name = request.Params.Get("name");
            string id = request.Params.Get("id");
            string start = request.Params.Get("start");
            string limit = request.Params.Get("limit");

            int istart;
            int.TryParse(start, out istart);
            int ilimit;
            if (!int.TryParse(limit, out ilimit)) ilimit = 1000;

            int count = 0;
            ResponseModel return_json = new ResponseModel();

            try
            {
                WifiBoardService programservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                bool findOne = false;
                // An id lookup that finds nothing is not an error. findOne stays false, and the
                // name search below runs instead, possibly with a null name.
                if (!string.IsNullOrEmpty(id))//按id查找
                {
                    WifiBoardProgram result = programservice.GetProgram(id);
                    if (result != null)
                    {
                        // Programs in category -1 get the translated "default" text as their
                        // category name.
                        if (result.categoryid == -1)
                        {
                            result.categoryName = tr("default");
                        }
                        findOne = true;

                        return_json.First = true;//返回明确状态
                        return_json.Second = result;
                    }
                }
                
                if (!findOne)//最后的查找策略
                {
                    // The name search uses the parsed paging values, start 0 and limit 1000 by
                    // default, and Third gets the count from its out parameter. The single-id
                    // branch sets no Third.
                    var result = programservice.SearchProgram(name, istart, ilimit, out count);
                    foreach (var item in result)
                    {
                        var wb = item;
                        if (wb.categoryid == -1)
                        {
                            wb.categoryName = tr("default");
                        }
                    }

                    return_json.First = true;//返回明确状态
                    return_json.Second = result;
                    return_json.Third = count;//返回数量
                }

            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            // This handler serializes the model itself rather than passing it on. Null properties
            // are kept, property names are camel-cased so First becomes "first", and the output is
            // indented. The resulting string is handed to ResponseWrite.
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Include
            };
            settings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
            ResponseWrite(JsonConvert.SerializeObject(return_json, Newtonsoft.Json.Formatting.Indented, settings));
        }
        #endregion
        #region private void FindProgramByGroup(HttpRequest request)
        /// <summary>
        /// 获取节目
        /// </summary>
        /// <param name="request"></param>
        private void FindProgramByGroup(HttpRequest request)
        {
            string id = request.Params.Get("id");
            string start = request.Params.Get("start");
            string limit = request.Params.Get("limit");

            int istart;
            int.TryParse(start, out istart);
            int ilimit;
            if (!int.TryParse(limit, out ilimit)) ilimit = 1000;

            ResponseModel return_json = new ResponseModel();

            int tmp;
            // A non-numeric id reports idisempty. Otherwise the programs of the group with that id
            // are returned, and Third is the list size.
            if (int.TryParse(id, out tmp))
            {
                try
                {
                    WifiBoardService programservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    // Only the id of the group object is set before it is handed to
                    // GetGroupProgram.
                    var result = programservice.GetGroupProgram(new WifiBoardGroup() { id = tmp });

                    return_json.First = true;//返回明确状态
                    return_json.Second = result;
                    return_json.Third = result.Count;//返回数量

                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }
            else
            {
                return_json.First = false;
                return_json.Fourth = tr("idisempty");
            }

            // Uses the same camel-case, null-including, indented serialization as FindProgram.
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Include
            };
            settings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
            ResponseWrite(JsonConvert.SerializeObject(return_json, Newtonsoft.Json.Formatting.Indented, settings));
        }
        #endregion
        #region private void GetProgramContent(HttpRequest request)
        /// <summary>
        /// 获取节目内容
        /// </summary>
        /// <param name="request"></param>
        private void GetProgramContent(HttpRequest request)
        {
            string id = request.Params.Get("id");

            ResponseModel return_json = new ResponseModel();

            #region 参数校验
            if (string.IsNullOrEmpty(id))
            {
                return_json.First = false;
                return_json.Fourth = tr("idisempty");
            }
            #endregion
            else
            {
                try
                {
                    WifiBoardService programservice = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    // The content comes back as the JSON string stored for the program and is not
                    // parsed, so Second is a string. A null from the service is reported as
                    // contentisnull.
                    string json = programservice.SearchProgramContent(id);
                    if (json != null)
                    {
                        return_json.First = true;
                        return_json.Second = json;
                    }
                    else
                    {
                        return_json.First = false;
                        return_json.Fourth = Translate("contentisnull");
                    }

                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void UpdateProgram(HttpRequest request)
        /// <summary>
        /// 保存节目
        /// </summary>
        /// <param name="request"></param>
        private void UpdateProgram(HttpRequest request)
        {
            string data = request.Params.Get("data");

            ResponseModel return_json = new ResponseModel();

            try
            {
                // data is a JSON object holding the program fields plus, under "json", the program
                // content as a JSON string.
                JObject obj = JObject.Parse(data);
                if (obj == null)
                {
                    return_json.First = false;
                    return_json.Fourth = tr("invaliddata");
                }
                else
                {
                    string json = (string)obj["json"];
                    #region 参数校验
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        return_json.First = false;
                        return_json.Second = Translate("contentisnull");
                    }
                    #endregion
                    else
                    {
                        WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                        // groupid must be present and numeric. A missing property makes ToString
                        // throw, a non-number makes int.Parse throw, and both end in the catch.
                        // The client's bak0 property is stored as bak.
                        WifiBoardProgram program = new WifiBoardProgram()
                        {
                            modifyTime = DateTime.Now,
                            id = (string)obj["id"],
                            name = (string)obj["name"],
                            remark = (string)obj["remark"],
                            bak = (string)obj["bak0"],//用来保存自定义信息
                            categoryName = (string)obj["groupname"],
                            categoryid = int.Parse(obj["groupid"].ToString())
                        };

                        #region 对json进行处理
                        // The content must itself parse as a JSON object. In every element of type
                        // text, each "<br/>" is replaced by CRLF, so "a<br/>b" is saved as a, line
                        // break, b. Other element types and empty text are left unchanged.
                        var frame = JObject.Parse(json);
                        if (frame["elements"] != null)
                            foreach (JToken ele in frame["elements"] as JArray)//遍历所有元素
                            {
                                if ((string)ele["type"] == "text" && ele["content"] != null)
                                {
                                    string txt = (string)ele["content"];
                                    if (!string.IsNullOrEmpty(txt))//替换回车
                                    {
                                        ele["content"] = txt.Replace("<br/>", "\r\n");
                                    }
                                }
                            }
                        // The edited content is serialized back to a string for storage;
                        // JObject.ToString produces indented JSON.
                        string jo = frame.ToString();
                        #endregion

                        // Only a positive row count counts as success. Zero reports
                        // nothinghappened.
                        int num = service.UpdateProgram(program, jo);
                        if (num > 0)
                        {
                            return_json.First = true;
                        }
                        else
                        {
                            return_json.First = false;
                            return_json.Fourth = tr("nothinghappened");
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void DeleteProgram(HttpRequest request)
        /// <summary>
        /// 删除节目
        /// </summary>
        /// <param name="request"></param>
        private void DeleteProgram(HttpRequest request)
        {
            string ids = request.Params.Get("ids");

            ResponseModel return_json = new ResponseModel();

            try
            {
                // ids is a JSON array of program id strings.
                List<string> list = JsonHelper.DeserializeObject<List<string>>(ids);
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                if (list != null && list.Count > 0)
                {
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                    // Programs are deleted one call at a time. First becomes true once every call
                    // has returned without throwing. If one call throws, the deletions made before
                    // it remain, and the catch reports the error.
                    foreach (var item in list)
                    {
                        service.DeleteProgram(new WifiBoardProgram() { id = item });
                    }
                    return_json.First = true;
                }
                else
                {
                    return_json.First = false;
                    return_json.Fourth = tr("idisempty");
                }

            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion

        #region private void SendProgram(HttpRequest request)
        /// <summary>
        /// 发送节目
        /// </summary>
        /// <param name="request"></param>
        private void SendProgram(HttpRequest request)
        {
            // Stores one send record per target board, then notifies the board API. data has the
            // shape {programid, programname?, target:[{mac, name, pattern?, face?}]}.
            int count = 0;
            string data = request.Params.Get("data");

            ResponseModel return_json = new ResponseModel();
            #region 参数检查
            if (string.IsNullOrEmpty(data))
            {
                return_json.First = false;
                return_json.Fourth = tr("argumentisempty");
            }
            #endregion
            else
            {
                try
                {
                    string programid = null;
                    string programname = null;

                    JObject obj = JObject.Parse(data);
                    // programid is required. programname is optional and stays null when it is
                    // absent.
                    if (obj["programid"] == null)
                    {
                        return_json.First = false;
                        return_json.Fourth = "programid " + tr("isempty");
                    }
                    else
                    {
                        // Value<string> also converts a numeric programid to its string form.
                        programid = obj["programid"].Value<string>();
                        JToken token = obj["programname"];
                        if (token != null)
                        {
                            programname = token.Value<string>();
                        }

                        // target must be a JSON array; a missing property or any other type fails
                        // with cannotfindtarget. An empty array stores nothing, calls no service
                        // and leaves return_json as created.
                        JArray targets = obj["target"] as JArray;
                        if (targets == null)
                        {
                            return_json.First = false;
                            return_json.Fourth = tr("cannotfindtarget");
                        }
                        else
                        {
                            List<WifiBoardSend> sends = new List<WifiBoardSend>();
                            if (targets.Count > 0)
                            {
                                WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                                // One timestamp is shared by every record of this send, and it is
                                // also the source of ser_id below.
                                var senttime = DateTime.Now;
                                foreach (JToken item in targets)
                                {
                                    string mac = (string)item["mac"];
                                    // Targets with a blank MAC are skipped without any message.
                                    if (string.IsNullOrWhiteSpace(mac)) continue;
                                    string name = (string)item["name"];
                                    // pattern defaults to 0, including when its value is not
                                    // numeric; the string cast accepts both a number and a numeric
                                    // string before TryParse. face defaults to refresh side "A",
                                    // and a face given as JSON null yields a null side.
                                    int pattern = 0;
                                    if (item["pattern"] != null)
                                    {
                                        int.TryParse((string)item["pattern"], out pattern);
                                    }
                                    string refreshside = "A";
                                    if (item["face"] != null)
                                    {
                                        refreshside = (string)item["face"];
                                    }
                                    #region new one
                                    WifiBoardSend send = new WifiBoardSend();
                                    send.createtime = senttime;
                                    send.pattern = pattern;
                                    send.mac = mac;
                                    send.name = name;
                                    send.programid = programid;
                                    send.programname = programname;
                                    send.refreshside = refreshside;

                                    sends.Add(send);
                                    #endregion
                                }

                                // AddSend receives all records at once, even when every target was
                                // skipped and the list is empty. A result below 1 is treated as
                                // failure, and the API call is not made.
                                int resId = service.AddSend(sends);
                                if (resId < 1)
                                {
                                    return_json.First = false;
                                    return_json.Second = tr("sending failed!");
                                }
                                else
                                {
                                    return_json.First = true;
                                    // The success text is set before the API call, which can still
                                    // switch First back to false.
                                    return_json.Second = tr("Send successfully!");

                                    #region 调用API
                                    // The API URL is the prefix followed by sendprogram?programid=
                                    // and the program id.
                                    string url = this.GetWifiboardPrefix();
                                    url = string.Format("{0}{1}{2}", url, "sendprogram?programid=", programid);

                                    var client = new HttpClient();
                                    // Board details are fetched for the send MACs with a limit of
                                    // 1000 and keyed by MAC. ToDictionary throws if two returned
                                    // boards share a MAC, and the catch then reports the error.
                                    var boards = service.GetBoards(out count, 0, 1000, sends.Select(m => m.mac).ToArray()).ToDictionary(m => m.mac);
                                    // ser_id is milliseconds since the epoch. The tick difference
                                    // counts 100-nanosecond units, and dividing by 10000 gives
                                    // milliseconds, so a time one second past the epoch gives
                                    // 10,000,000 / 10000 = 1000.
                                    var pdu = new
                                    {
                                        ser_id = ((senttime.Ticks - date1970.Ticks) / 10000).ToString(),
                                        extend = new List<object>()
                                    };
                                    foreach (var item in sends)
                                    {
                                        WifiBoardModel b;
                                        // Only targets whose MAC is found among the fetched boards
                                        // go into extend. Each entry carries the stored size, mode
                                        // and name rather than the name sent by the client.
                                        if(boards.TryGetValue(item.mac,out b))
                                        {
                                            pdu.extend.Add(new 
                                            {
                                                mac = item.mac,
                                                side = item.refreshside,
                                                size = b.epdsize,
                                                mode=b.mode,
                                                name = b.name,
                                                programid = programid
                                            });
                                        }
                                    }
                                    // The payload is posted as a JSON string holding ser_id plus
                                    // one extend entry per matched board.
                                    HttpResponseModel response = client.Post(url, JsonConvert.SerializeObject(pdu));
                                    // A missing response or body switches First back to false. The
                                    // send records already stored by AddSend remain.
                                    if (response == null || response.ResponseText==null)
                                    {
                                        return_json.First = false;
                                        return_json.Second = tr("");
                                    }
                                    #endregion
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }

            ResponseWrite(return_json);
        }
        #endregion 

        #region private void MakeThumbnail(HttpRequest request,HttpResponse response)
        /// <summary>
        /// 生成封面缩略图 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void MakeThumbnail(HttpRequest request, HttpResponse response)
        {
            // Forwards the preview request to the board API with id, mac, content and modelid as
            // key/value pairs, and streams the reply into this response.
            string id = request.Params.Get("id");
            string mac = request.Params.Get("mac");
            string content = request.Params.Get("content");
            string modelid = request.Params.Get("modelid");

            ResponseModel return_json = new ResponseModel();

            try
            {
                string action = string.Format("{0}{1}", this.GetWifiboardPrefix(), "preview");
                var coll = new List<KeyValuePair<string,string>>(){
                    new KeyValuePair<string,string>("id",id),
                    new KeyValuePair<string,string>("mac",mac),
                    new KeyValuePair<string,string>("content",content),
                    new KeyValuePair<string,string>("modelid",modelid)
                };
                var httpresponse = HttpClient2.Get(action, coll);
                using (httpresponse)
                {
                    // A status of 400 or above is turned into an HttpException, so it is handled
                    // by the catch like any other failure.
                    if (((int)httpresponse.StatusCode) >= 400)
                    {
                        throw new HttpException((int)httpresponse.StatusCode, null);
                    }
                    using (var stream = httpresponse.GetResponseStream())
                    {
                        // The body is copied to the output stream, and the content type of the API
                        // reply is applied. No ResponseModel is written on success.
                        stream.CopyTo(response.OutputStream);
                        response.ContentType = httpresponse.ContentType;
                    }
                }
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
                // ResponseWrite runs only on failure. Anything already copied to the output before
                // the error is not cleared here.
                ResponseWrite(return_json);
            }
        }
        #endregion
        #region private void ReplaceOrAddView(HttpRequest request)
        /// <summary>
        /// replaceview
        /// </summary>
        /// <param name="request"></param>
        private void ReplaceOrAddView(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            // The view name comes from the parameters, while the statement text is the whole raw
            // request body. Reading the body with a StreamReader inside using also disposes the
            // InputStream.
            string name = request.Params.Get("name");
            string data = null;
            using (StreamReader reader = new StreamReader(request.InputStream))
            {
                data = reader.ReadToEnd();
            }

            // If either part is missing, the fixed key nameorsqlstatementempty is returned; unlike
            // the other messages, it is not passed through tr.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(data))
            {
                return_json.First = false;
                return_json.Fourth = "nameorsqlstatementempty";
            }
            else
            {
                try
                {
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    // The body text and the name are handed to CreateOrReplaceVIEW exactly as
                    // received.
                    service.CreateOrReplaceVIEW(data, name);
                    return_json.First = true;
                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region public void DropView(HttpRequest request)
        /// <summary>
        /// 删除自定义视图
        /// </summary>
        /// <param name="request"></param>
        public void DropView(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();
            string name = request.Params.Get("name");
            // A name is required. Any exception from the service's DropView is reported in Fourth.
            if (string.IsNullOrEmpty(name))
            {
                return_json.First = false;
                return_json.Fourth = tr("argumentisempty");
            }
            else
            {
                try
                {
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                    service.DropView(name);
                    return_json.First = true;
                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void GetColumnsInformation(HttpRequest request)
        /// <summary>
        /// 获取自定义视图所有可用列
        /// </summary>
        /// <param name="request"></param>
        private void GetColumnsInformation(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();
            try
            {
                WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                var result = service.GetWifiboardColumns();
                // With no columns, return_json is written as created, with none of its fields set
                // here.
                if (result.Count > 0)
                {
                    //给出表描述
                    var ts = result.Select(l => new { First=true, Second=l.TABLE_NAME, Third=l.TABLE_COMMENT, Fourth=l.COLUMN_NAME,Fifth=l.COLUMN_COMMENT,Sixth="database" });
 
                    // Each column row becomes an object with the same First to Sixth names as the
                    // response model: table name, table comment, column name, column comment and
                    // the fixed source tag "database". The projection is lazy and is evaluated
                    // only when it is serialized.
                    return_json.First = true;//返回明确状态
                    return_json.Second = ts;
                    return_json.Third = result.Count;
                }

            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void GetDataContexts(HttpRequest request)
        /// <summary>
        /// getdatacontext
        /// </summary>
        /// <param name="request"></param>
        private void GetDataContexts(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            // Data contexts are looked up by numeric id when one is given, and otherwise by board
            // MAC.
            string mac = request.Params.Get("mac");
            string dtid = request.Params.Get("id");
            try
            {
                WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                IList<WifiBoardDataContext> results;
                long id;
                // An id that parses as long wins over mac and yields a one-element list.
                if (long.TryParse(dtid, out id)) //优先程序id
                {
                    results = new List<WifiBoardDataContext>() { service.GetWifiboardDataContext(id) };
                }
                else results = service.GetWifiBoardDataContext(mac);
                List<object> list = new List<object>();
                if (results.Count > 0)
                {
                    foreach (var result in results)
                    {
                        if (string.IsNullOrEmpty(result.name))
                        {
                            // The format places its arguments in swapped order, so the translated
                            // dataSource text comes first. With a translation of "Source", the
                            // name becomes "Source_default".
                            result.name = string.Format("{1}{0}", "_default", tr("dataSource"));
                        }
                        if (string.IsNullOrEmpty(result.catalog))
                        {
                            result.catalog = WifiBoardDataContext.DefaultCatalog;
                        }
                        List<DataContextRow> drcs;
                        if (!string.IsNullOrEmpty(result.content))
                        {
                            // content holds a JSON array of DataContextRow objects.
                            drcs = JsonConvert.DeserializeObject<List<DataContextRow>>(result.content);
                            #region 转译列名
                            if (drcs != null && drcs.Count > 0)
                            {
                                // Only the first row's source is looked up. Its comment with an
                                // empty column, which describes the source itself, is copied into
                                // sourcetext of every row, whatever each row's own source is.
                                IList<wifiboardviewcomment> comments = service.GetComment(drcs[0].source);
                                if (comments != null && comments.Count > 0)
                                {
                                    var comment = comments.Where(c=>string.IsNullOrEmpty(c.column)).FirstOrDefault();//数据源
                                    if (comment != null)
                                    {
                                        foreach (var item in drcs)
                                        {
                                            item.sourcetext = comment.comment;
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            drcs = new List<DataContextRow>();
                        }
                        // Each context is returned with its rows as objects rather than as the
                        // stored JSON string.
                        list.Add(new { id = result.id, name = result.name, catalog = result.catalog, modifytime = result.modifytime, content = drcs });
                    }
                }
                else
                {
                    // With no contexts, a single placeholder is returned. It carries the requested
                    // mac, an empty name, the default catalog and no rows, so Third is 1 even
                    // though nothing is stored.
                    list.Add(new { mac = mac, name = "", catalog = WifiBoardDataContext.DefaultCatalog, content = new object[] { } });
                }

                return_json.First = true;//返回明确状态
                return_json.Second = list;
                return_json.Third = list.Count;
            }
            catch (Exception ex)
            {
                WifiBoardResponder.nlog.Error(ex);
                return_json.First = false;
                return_json.Fourth = ex.Message;
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void SetDataContext(HttpRequest request)
        /// <summary>
        /// setdatacontext
        /// </summary>
        /// <param name="request"></param>
        private void SetDataContext(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();
            string mac = request.Params.Get("mac");
            string data = request.Params.Get("data");
            string group = request.Params["group"];//省去节目区分
            if (string.IsNullOrEmpty(data))
            {
                // Empty data sets only the message; First is not assigned on this path.
                return_json.Fourth = tr("argumentisempty");
            }
            else
            {
                try
                {
                    // data holds name, catalog, content and, when no mac is given, id. A missing
                    // content property throws and ends in the catch.
                    JObject obj = JObject.Parse(data);
                    var dtc = new WifiBoardDataContext()
                    {
                        name=(string)obj["name"],
                        catalog=(string)obj["catalog"],
                        modifytime = DateTime.Now,
                        content=obj["content"].ToString()
                    };

                    bool valid = true;
                    // Without mac, the JSON id selects the single context to save. With mac, any
                    // id in data is ignored.
                    if (string.IsNullOrEmpty(mac))//找id
                    {
                        if (obj["id"] == null)
                        {
                            return_json.First = false;
                            return_json.Fourth = tr("idisempty");
                            valid = false;
                        }
                        else
                        {
                            // The int cast throws for a non-numeric id token, and the catch below
                            // reports it.
                            dtc.id = (int)obj["id"];
                        }
                    }

                    if (valid)
                    {
                        WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                        return_json.First = true;
                        // With mac, every context of that board receives the same name, catalog
                        // and content. The shared dtc takes each context's id in turn,
                        // SaveWifiBoardDataContext is called, and the results are summed, so two
                        // contexts that each return 1 give 2.
                        return_json.Second = string.IsNullOrEmpty(mac) ? service.SaveWifiBoardDataContext(dtc) : service.GetWifiBoardDataContext(mac).Sum(d => { dtc.id = d.id; return service.SaveWifiBoardDataContext(dtc); });
                    }
                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region public void BindDataContext(HttpRequest request)
        /// <summary>
        /// binddatacontext
        /// </summary>
        /// <param name="request"></param>
        public void BindDataContext(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();
            string mac = request.Params.Get("mac");
            string dtid = request.Params.Get("dtid");
            string iscopy = request.Params.Get("iscopy");
            // mac and a numeric dtid are both required. Either failure sets only Fourth, without
            // assigning First.
            if (string.IsNullOrEmpty(mac))
            {
                return_json.Fourth = tr("MAC is null or empty");
            }
            else
            {
                int iDtid;
                if (!int.TryParse(dtid, out iDtid))
                {
                    return_json.Fourth = tr("idisempty");
                }
                else
                {
                    bool copy = false;
                    // bool.TryParse accepts only "true" or "false", ignoring case. Any other
                    // value, or none, leaves copy false.
                    bool.TryParse(iscopy, out copy);
                    try
                    {
                        WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                        return_json.First = true;
                        // Only the context id is set on the object passed in. copy is forwarded
                        // unchanged, and its effect lies in BindWifiBoardDataContext.
                        return_json.Second = service.BindWifiBoardDataContext(mac,copy,new WifiBoardDataContext() { id = iDtid });
                    }
                    catch (Exception ex)
                    {
                        WifiBoardResponder.nlog.Error(ex);
                        return_json.First = false;
                        return_json.Fourth = ex.Message;
                    }
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void RemoveBind(HttpRequest req)
        /// <summary>
        /// 移除绑定
        /// </summary>
        /// <param name="req"></param>
        private void RemoveBind(HttpRequest req)
        {
            string mac = req.Params.Get("mac");
            ResponseModel return_json = new ResponseModel();
            if (string.IsNullOrWhiteSpace(mac))
            {
                return_json.First = false;
                return_json.Fourth = tr("MAC is null or empty");
            }
            else
            {
                // This branch has no try/catch, so an exception from RemoveBind leaves the method
                // before ResponseWrite runs.
                WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;
                return_json.First = true;
                return_json.Second = service.RemoveBind(mac);
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void AddDataContext(HttpRequest request)
        /// <summary>
        /// adddatacontext
        /// </summary>
        /// <param name="request"></param>
        private void AddDataContext(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            string mac = request.Params.Get("mac");
            string data = request.Params.Get("data");
            if (string.IsNullOrEmpty(data))
            {
                return_json.Fourth = tr("argumentisempty");
            }
            else
            {
                try
                {
                    // The posted JSON is deserialized directly into WifiBoardDataContext and added
                    // as a one-item list. The context therefore carries exactly the fields present
                    // in data.
                    WifiBoardDataContext dtc = JsonConvert.DeserializeObject<WifiBoardDataContext>(data);
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                    return_json.First = true;
                    return_json.Second = service.AddWifiBoardDataContext(new List<WifiBoardDataContext>() { dtc });
                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void DeleteDataContext(HttpRequest request)
        /// <summary>
        /// deletedatacontext
        /// </summary>
        /// <param name="request"></param>
        private void DeleteDataContext(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();

            string mac = request.Params.Get("mac");
            string ids = request.Params.Get("id");
            // At least one of mac or id is needed. When both are given, id takes precedence.
            if (string.IsNullOrEmpty(mac) && string.IsNullOrEmpty(ids))
            {
                return_json.Fourth = tr("argumentisempty");
            }
            else
            {
                try
                {
                    int id;
                    // A non-numeric id leaves 0, and context 0 is then passed for deletion.
                    int.TryParse(ids, out id);
                    var dtc = new WifiBoardDataContext()
                    {
                        id = id
                    };
                    WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                    return_json.First = true;
                    // Without id, every context of the board is deleted and the per-context
                    // results are summed. With id, only that one context is deleted.
                    return_json.Second = string.IsNullOrEmpty(ids) ? service.GetWifiBoardDataContext(mac).Sum(d => service.DeleteWifiBoardDataContext(d)) : service.DeleteWifiBoardDataContext(dtc);
                }
                catch (Exception ex)
                {
                    WifiBoardResponder.nlog.Error(ex);
                    return_json.First = false;
                    return_json.Fourth = ex.Message;
                }
            }

            ResponseWrite(return_json);
        }
        #endregion
        #region private void RenameDataContext(HttpRequest request)
        /// <summary>
        /// renamedatacontext
        /// </summary>
        /// <param name="request"></param>
        private void RenameDataContext(HttpRequest request)
        {
            ResponseModel return_json = new ResponseModel();
            string name = request.Params.Get("name");
            string id = request.Params.Get("id");
            // The name is checked before the id. Either failure sets only Fourth, without
            // assigning First.
            if (string.IsNullOrEmpty(name))
            {
                return_json.Fourth = tr("name can not be null");
            }
            else
            {
                int iId;
                if (!int.TryParse(id, out iId))
                {
                    return_json.Fourth = tr("idformatinvalid");
                }
                else
                {

                    try
                    {
                        WifiBoardDataContext dtc = new WifiBoardDataContext()
                        {
                            name = name,
                            id = iId
                        };
                        WifiBoardService service = ServiceManager.GetByType(typeof(WifiBoardService)) as WifiBoardService;

                        return_json.First = true;
                        return_json.Second = service.RenameDataContext(dtc);
                    }
                    catch (Exception ex)
                    {
                        WifiBoardResponder.nlog.Error(ex);
                        return_json.First = false;
                        return_json.Fourth = ex.Message;
                    }
                }
            }

            ResponseWrite(return_json);
        }
        #endregion

        #region 无线模块
        /// <summary>
        /// Builds the base URL of the board API, to which IsRunning, SendProgram and MakeThumbnail
        /// append their endpoint names.
        /// </summary>
        private string GetWifiboardPrefix()
        {
            string host = ConfigurationManager.AppSettings["wifiboardhost"];
            // Without a configured wifiboardhost, the local IPv4 address is used, or "+" if none
            // is found.
            if (string.IsNullOrEmpty(host))
            {
                System.Net.IPAddress ip = PEInformation.GetLocalIPv4();
                if (ip == null) host = "+";
                else host = ip.ToString();
            }
            string prefix;
            // The port is fixed at 34445, and only the protocol comes from WebConfiguration. The
            // prefix is the protocol, "://", the host, ":34445" and "/inkscreen/". The trailing
            // slash lets action names such as "hello" or "preview" be appended directly.
            int port = 34445;
            string webpro = WebConfiguration.ServerCfg.WebProtocol;
            prefix = string.Format("{2}://{0}:{1}/inkscreen/", host, port, webpro);
            // Each prefix that is built is written to the debug log.
            nlog.Debug(prefix);

            return prefix;
        }
        #endregion
        /// <summary>
        /// Collects into matches, depth first, the value of every property called name anywhere
        /// under containerToken, using an ordinal, case-sensitive comparison. Matched values are
        /// searched further as well, so for {a:{a:1}} with name "a" both the outer object and 1 are
        /// added, outer first. Values that are neither objects nor arrays end the recursion.
        /// </summary>
        private void FindTokens(JToken containerToken, string name, List<JToken> matches)
        {
            if (containerToken.Type == JTokenType.Object)
            {
                foreach (JProperty child in containerToken.Children<JProperty>())
                {
                    if (child.Name == name)
                    {
                        matches.Add(child.Value);
                    }
                    FindTokens(child.Value, name, matches);
                }
            }
            else if (containerToken.Type == JTokenType.Array)
            {
                foreach (JToken child in containerToken.Children())
                {
                    FindTokens(child, name, matches);
                }
            }
        }
    }
}
