/*
 * Serves the "player" HTTP API. Process reads the "command" parameter and routes it to a handler.
 * Handlers either query and update terminals through service classes or relay real-time control
 * messages to the configured media server over TCP. Two handlers build nested group/player trees:
 * GetPlayerTree keeps only groups listed by UserService, plus a synthetic "defaultGroup".
 * GetTerminalTree first checks an account and password, then assembles group nodes, attaches
 * players as leaves and totals the counts bottom-up. Almost every handler fills a ResponseCode and
 * writes it with ResponseWrite. The exception is "getimage", which returns a PNG that an earlier
 * "screenshot" call left in the ASP.NET cache under a fresh GUID.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Drawing;
using System.Drawing.Imaging;

using RendaDex.Media.Web.BehindCode.API;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Responders;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.API;
using RendaDex.Media.Model.Web;
using RendaDex.Media.NetWork;
using PlayerTreeModel = RendaDex.Media.Model.API.PlayerTreeModel;

namespace RendaDex.Media.Web.BehindCode.API.implement
{
    /// <summary>
    /// Stateless apart from the HttpContext of the current request. Every handler reads its
    /// parameters from request.Params and resolves services per call, so one instance can serve any
    /// command.
    /// </summary>
    public class PlayerAPI : BaseAPI, IAPI
    {
        /// <summary>
        /// Predicate that decides whether a player node is kept in a tree built by BuildTree and
        /// GetPlayerAndTree. GetPlayerTree passes one that accepts every player.
        /// </summary>
        delegate bool PlayerFilter(PlayerTreeModel player);

        /// <summary>
        /// Fixed key "player" exposed through IAPI.
        /// </summary>
        public string ID
        {
            get { return "player"; }
        }

        /// <summary>
        /// Dispatches on the "command" parameter. A missing or unknown command, including null,
        /// falls to the default branch and CommandNotExist.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // request.Params merges query string, form, cookies and server variables, so the
            // command may arrive by GET or POST.
            string cmd = request.Params.Get("command");
            switch (cmd)
            {
                case "getplayertree":
                    GetPlayerTree(request, response);
                    break;
                case "getuserterminaltree":
                    GetTerminalTree(request, response);
                    break;
                case "getterminalinfo":
                    GetTerminalInfo(request, response);
                    break;
                case "getterminalattribute":
                    GetTerminalAttribute(request, response);
                    break;
                case "getterminalcurrentprogram":
                    GetTerminalCurrentProgram(request, response);
                    break;
                case "getterminalonline":
                    GetTerminalOnline(request, response);
                    break;
                case "getallterminalonline":
                    GetAllTerminalOnline(request, response);
                    break;
                case "setswitchscreentime":
                    SetSwitchScreenTime(request, response);
                    break;
                case "setupdowntime":
                    SetUpDownTime(request, response);
                    break;
                case "setterminalattribute":
                    SetTerminalAttribute(request, response);
                    break;
                case "reboot":
                    // The terminal control commands all go through DoSocket, with the
                    // SocketCommand value doubling as the transit type. "startup" is the
                    // exception: DoStartup looks up the terminal by terminalId and sends its own
                    // message.
                    DoSocket((int)SocketCommand.ReqTerReal_reboot, request, response);
                    break;
                case "shutdown":
                    DoSocket((int)SocketCommand.ReqTerReal_shutdown, request, response);
                    break;
                case "startup":
                    DoStartup(request, response);
                    break;
                case "play":
                    DoSocket((int)SocketCommand.ReqTerReal_play, request, response);
                    break;
                case "stop":
                    DoSocket((int)SocketCommand.ReqTerReal_stop, request, response);
                    break;
                case "pause":
                    DoSocket((int)SocketCommand.ReqTerReal_pause, request, response);
                    break;
                case "getvolume":
                    DoSocket((int)SocketCommand.ReqTerReal_Volume, request, response);
                    break;
                case "setvolume":
                    DoSocket((int)SocketCommand.ReqTerReal_setVolume, request, response);
                    break;
                // A screenshot reply does not carry the image itself. DoSocket caches the image
                // and returns its id, and the client then calls "getimage" with that id.
                case "screenshot":
                    DoSocket((int)SocketCommand.ReqTerReal_screenshot, request, response);
                    break;
                case "getimage":
                    GetImage(request, response);
                    break;
                default:
                    CommandNotExist();
                    break;
            }
        }

        /// <summary>
        /// Streams a cached screenshot as PNG. Failures produce no ResponseCode body. A missing id
        /// gives 404, and any exception is swallowed, leaving whatever was already written.
        /// </summary>
        private void GetImage(HttpRequest request, HttpResponse response)
        {
            try
            {
                string id = request.Params.Get("imageId");
                // Cache.Remove both returns and evicts the entry, so each image id can be fetched
                // only once. An id that has expired (two minutes after caching) or was never
                // stored yields 404.
                Image image = HttpContext.Current.Cache.Remove(id) as Image;
                if (image == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    // The image is drawn into a new Bitmap and saved as PNG, so the response is
                    // PNG whatever format the terminal sent.
                    Bitmap bitmap = new Bitmap(image);
                    bitmap.Save(stream, ImageFormat.Png);
                    // "private" lets the browser cache the image but not shared proxies.
                    response.CacheControl = "private";
                    response.ContentType = "image/png";
                    // The whole encoded buffer is written in one call. Length is cast to int,
                    // which holds for any MemoryStream that ToArray can return.
                    response.OutputStream.Write(stream.ToArray(), 0, (int)stream.Length);
                    bitmap.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns a synthetic root with Id "root" and Name "/", holding the group tree. If
        /// anything throws, the exception is swallowed and rc is written without the Success code
        /// or data set here.
        /// </summary>
        private void GetPlayerTree(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            // Accept-all filter. Every player under an included group is returned.
            PlayerFilter filter = new PlayerFilter((PlayerTreeModel p) => { return true; });
            PlayerTreeModel root = new PlayerTreeModel();
            root.Id = "root";
            root.Name = "/";
            try
            {
                //获取当前用户的受管理的父节点
                List<GroupModel> userGroups = new List<GroupModel>();
                UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                // FindAllGroup is used as the list of allowed groups, so every group it returns
                // counts as managed.
                userGroups = userService.FindAllGroup();
                // Adding "defaultGroup" is what makes BuildTree emit the node that holds players
                // with no group.
                userGroups.Add(new GroupModel() { Id = "defaultGroup" });

                //终端树拼装
                var onlineSet = MediaServerTool.GetOnlinePlayers();
                // "" is the parent id of top-level groups. Recursion starts there.
                root.Children = BuildTree("", userGroups, filter, onlineSet);
                // Success is set only after the whole tree is built, so a partial failure never
                // reports success.
                rc.ErrorCode = "" + (int)ResponseCodes.Success;
                rc.Data = root;
            }
            catch
            {
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Walks the group hierarchy below nodeId. A child group found in userGroups is emitted
        /// with its complete subtree and recursion stops there. A child that is not found is
        /// skipped, but any matching descendants are hoisted to this level. Example: with A→B→C and
        /// only B allowed, the top-level call skips A, the call for A emits B containing C, and the
        /// result is [B]. The top-level call also appends the default node.
        /// </summary>
        private List<PlayerTreeModel> BuildTree(string nodeId, List<GroupModel> userGroups, PlayerFilter filter, List<string> onlineSet)
        {
            GroupService groupService = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            List<PlayerTreeModel> children = new List<PlayerTreeModel>();
            PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            //root 节点下的children节点
            var childs = groupService.GetChildrenByParentId(nodeId);

            foreach (var item in childs)
            {
                //判断是否为当前用户管理的组ID
                bool bContain = false;
                // Linear membership test against userGroups. The cost grows with groups × allowed
                // groups at each level.
                foreach (var item1 in userGroups)
                {
                    if (item1.Id == item.Id)
                    {
                        bContain = true;
                        break;
                    }
                }

                if (bContain)
                {
                    // For an allowed group, GetPlayerAndTree includes every descendant without
                    // further checks, so permission is granted by the highest allowed ancestor.
                    PlayerTreeModel child = new PlayerTreeModel()
                    {
                        Id = item.Id,
                        Name = item.Name,
                        IsPlayer = false,
                        Children = GetPlayerAndTree(item.Id, filter, onlineSet)
                    };
                    children.Add(child);
                    // Skips the recursive search because this subtree is already complete;
                    // recursing as well would list its groups twice.
                    continue;
                }

                //递归解析孩子节点
                var treeList = BuildTree(item.Id, userGroups, filter, onlineSet);
                if (treeList.Count > 0)
                {
                    children.AddRange(treeList);
                }
            }

            //处理没有组的服务器
            if (nodeId == "")
            {
                // Runs only in the top-level call, where nodeId is "", so the default node appears
                // once, after the regular top-level groups.
                bool bContain = false;
                foreach (var item in userGroups)
                {
                    if (item.Id == "defaultGroup")
                    {
                        bContain = true;
                        break;
                    }
                }
                if (bContain)
                {
                    PlayerTreeModel child = new PlayerTreeModel()
                    {
                        Id = "defaultGroup",
                        Name = Translate("default"),
                        IsPlayer = false,
                    };

                    // Players whose group id is "" belong to no group and are collected under the
                    // default node.
                    var noGroupList = playerService.GetPlayerListByGroupId("");
                    List<PlayerTreeModel> deviceChildren = new List<PlayerTreeModel>();
                    foreach (var item in noGroupList)
                    {
                        // IsOnline is a linear Contains of DeviceId in the online list from
                        // MediaServerTool, so a player counts as online only if its device id
                        // appears there exactly.
                        var player = new PlayerTreeModel()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            DeviceId = item.DeviceId,
                            CreateTime = item.CreateTime,
                            IsPlayer = true,
                            IsOnline = onlineSet.Contains(item.DeviceId),
                        };
                        // The filter sees the fully built node, online flag included, before it is
                        // added.
                        if (filter(player))
                            deviceChildren.Add(player);
                    }
                    child.Children = deviceChildren;
                    children.Add(child);
                }
            }
            return children;
        }

        /// <summary>
        /// Builds the complete subtree of one group. The group's own players come first, each
        /// filtered and marked online by device id, followed by its child groups, each recursing.
        /// No permission check happens here.
        /// </summary>
        private List<PlayerTreeModel> GetPlayerAndTree(string nodeId, PlayerFilter filter, List<string> onlineSet)
        {
            List<PlayerTreeModel> playerTree = new List<PlayerTreeModel>();
            PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            GroupService groupService = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            var playerList = playerService.GetPlayerListByGroupId(nodeId);
            foreach (var item in playerList)
            {
                var player = new PlayerTreeModel()
                {
                    Id = item.Id,
                    DeviceId = item.DeviceId,
                    Name = item.Name,
                    CreateTime = item.CreateTime,
                    IsPlayer = true,
                    IsOnline = onlineSet.Contains(item.DeviceId),
                };
                if (filter(player))
                    playerTree.Add(player);
            }
            //添加当前节点的孩子组
            var groupList = groupService.GetChildrenByParentId(nodeId);
            foreach (var item in groupList)
            {
                var pm = new PlayerTreeModel()
                {
                    Id = item.Id,
                    Name = item.Name,
                    IsPlayer = false,
                    Children = GetPlayerAndTree(item.Id, filter, onlineSet),
                };
                playerTree.Add(pm);
            }
            return playerTree;
        }

        /// <summary>
        /// Authenticated tree for a terminal client. account and password must be non-blank.
        /// "state" is passed through to the group and player queries. The optional "needPlayer"
        /// controls whether players are attached as leaves.
        /// </summary>
        private void GetTerminalTree(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string account = request.Params.Get("account");
            string pwd = request.Params.Get("password");
            string cmdState = request.Params.Get("state");
            if (string.IsNullOrWhiteSpace(account) || string.IsNullOrWhiteSpace(pwd))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "account and password can not be null";
                this.ResponseWrite(rc);
                return;
            }

            LoginService ls = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
            UserModel um = null;
            // Accounts defined in SystemUserConfiguration are validated there and get a translated
            // display name. All other accounts go to LoginService. In both cases a null result
            // means the credentials failed.
            if (SystemUserConfiguration.HasAccount(account))
            {
                um = SystemUserConfiguration.Validate(account, pwd);
                if (um != null)
                    um.Name = Translate(um.Name);
            }
            else
            {
                um = ls.Validate(account, pwd);
            }

            if (um == null)
            {
                rc.ErrorCode = "" + (int)ResponseCodes.AccountError;
                rc.ErrorMsg = "error in account or password";
                this.ResponseWrite(rc);
                return;
            }
            // groupAll is a flat list of GroupStatModel. The tree is assembled from it by ParentId
            // rather than by further queries.
            PlayerTreeService pts = new PlayerTreeService();
            var groupAll = pts.GetAllGroupTree(cmdState);
            //增加一个假节点
            GroupStatModel virtRoot = new GroupStatModel();
            virtRoot.Id = "root";
            virtRoot.Name = "/";
            groupAll.Add(virtRoot);

            try
            {
                UserService us = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (um != null)
                {
                    ExtPlayerTreeNodeModel treeRoot = new ExtPlayerTreeNodeModel();
                    treeRoot.Id = virtRoot.Id;
                    treeRoot.Text = virtRoot.Name;
                    // System accounts see every group, starting from top-level parent "".
                    if (SystemUserConfiguration.HasAccount(um.Account))
                    {
                        //显示所有
                        treeRoot.Children = GetGroupChildren("", groupAll, treeRoot);
                    }
                    else
                    {
                        //只显示用户管理节点
                        var groups = us.FindGroup(um.Id);
                        // A normal user gets one top-level node per managed group.
                        // IsTreeNodeExists skips a group already placed as a descendant of an
                        // earlier one. GetGroupChildren removes an earlier top-level node that
                        // turns out to lie under a later one. Example: managing B and its parent A
                        // in the order B, A gives top-level [A] with B nested, and the same holds
                        // for the order A, B.
                        foreach (var item in groups)
                        {
                            //有些节点已经包含了此节点, 因此不能重复添加
                            //出现这种情况多是因为系统里有反复的关系, 应检查数据库
                            if (!IsTreeNodeExists(item.Id, treeRoot))
                            {
                                ExtPlayerTreeNodeModel node = new ExtPlayerTreeNodeModel();
                                // Looks up the managed group's counts and name in the flat list by
                                // id.
                                var gs = groupAll.Where((t) => t.Id == item.Id).FirstOrDefault();
                                node.Id = gs.Id;
                                node.Text = gs.Name;
                                node.OnlineCount = gs.OnlineCount;
                                node.TotalCount = gs.TotalCount;
                                // treeRoot is passed so that GetGroupChildren can remove
                                // duplicated top-level entries while it builds this subtree.
                                node.Children = this.GetGroupChildren(node.Id, groupAll, treeRoot);

                                treeRoot.Children.Add(node);
                            }
                        }
                    }

                    bool needPlayer = true;
                    // TryParse sets needPlayer to false when it fails, so it is reset to true. A
                    // missing or invalid value therefore means players are included, and only an
                    // explicit "false" turns them off.
                    if (!Boolean.TryParse(request.Params.Get("needPlayer"), out needPlayer)) needPlayer = true;
                    if (needPlayer)
                    {
                        // Flattens every node id, including "root", into one list for a single
                        // player query. Example: root with A containing B gives "root,A,B", which
                        // becomes ["root","A","B"].
                        string groupIds = GetGroupIds(treeRoot);
                        List<string> groupIdList = new List<string>(groupIds.Split(','));

                        var playerList = pts.FindByGroupIds(groupIdList, cmdState, "");
                        // Runs after all group nodes exist, so every group in the tree can receive
                        // its players.
                        LoadPlayers(treeRoot, playerList);
                    }

                    //节点型计算节点的值
                    ComputeTreeNodes(treeRoot);
                    rc.ErrorCode = "" + (int)ResponseCodes.Success;
                    rc.Data = treeRoot;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, unlike the handlers below that log the full
                // exception.
                nlog.Error("PlayerAPI_GetTerminalTree ==> " + ex.Message);
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Pre-order, comma-joined ids of a node and all its descendants. A node without children
        /// yields just its own id.
        /// </summary>
        private string GetGroupIds(ExtPlayerTreeNodeModel treeNode)
        {
            string id = treeNode.Id;
            foreach (var item in treeNode.Children)
            {
                string sId = GetGroupIds(item);
                id += "," + sId;
            }
            return id;
        }

        /// <summary>
        /// Depth-first search for an id anywhere under treeNode, stopping at the first match.
        /// </summary>
        private bool IsTreeNodeExists(string id, ExtPlayerTreeNodeModel treeNode)
        {
            if (treeNode.Id == id)
            {
                return true;
            }
            else
            {
                foreach (var item in treeNode.Children)
                {
                    bool b = IsTreeNodeExists(id, item);
                    if (b) return b;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the nodes whose ParentId equals parentId, ordered by Code, and recurses for each.
        /// Each call filters the whole flat list, so cost grows with depth × number of groups. Each
        /// node built is also removed from treeRoot's top level if present there, so a group ends
        /// up only in its nested position.
        /// </summary>
        private List<ExtPlayerTreeNodeModel> GetGroupChildren(string parentId, IList<GroupStatModel> groups, ExtPlayerTreeNodeModel treeRoot)
        {
            List<ExtPlayerTreeNodeModel> children = new List<ExtPlayerTreeNodeModel>();

            IList<GroupStatModel> childGroups = groups.Where((t) => t.ParentId == parentId).OrderBy(t => t.Code).ToList();
            for (int i = 0; i < childGroups.Count; i++)
            {
                ExtPlayerTreeNodeModel node = new ExtPlayerTreeNodeModel();
                node.Id = childGroups[i].Id;
                node.Name = childGroups[i].Name;
                node.Text = childGroups[i].Name;
                node.TotalCount = childGroups[i].TotalCount;
                node.OnlineCount = childGroups[i].OnlineCount;
                node.Children = GetGroupChildren(node.Id, groups, treeRoot);

                // Removes at most one top-level entry with the same id. The break keeps the loop
                // from running on after the list has shifted.
                for (int j = 0; j < treeRoot.Children.Count; j++)
                {
                    if (treeRoot.Children[j].Id == node.Id)
                    {
                        treeRoot.Children.Remove(treeRoot.Children[j]);
                        break;
                    }
                }

                children.Add(node);
            }

            return children;
        }

        /// <summary>
        /// Post-order sum. A leaf adds 1 to TotalCount, and 1 to OnlineCount if online. A group
        /// child is computed first and then its totals are added. Example: A holds two players (one
        /// online) and subgroup B holds one online player. B becomes +1/+1, and A gains 2/1 from
        /// its leaves plus B's 1/1, which is +3/+2.
        /// </summary>
        private void ComputeTreeNodes(ExtPlayerTreeNodeModel node)
        {
            foreach (var item in node.Children)
            {
                if (item.Leaf)
                {
                    if (item.Online) node.OnlineCount++;
                    node.TotalCount++;
                }
                else
                {
                    ComputeTreeNodes(item);
                    node.TotalCount += item.TotalCount;
                    node.OnlineCount += item.OnlineCount;
                }
            }
        }

        /// <summary>
        /// Attaches as leaves the players whose GroupId equals this node's id, then recurses into
        /// every child. The recursion includes the leaves just added, which match nothing unless a
        /// group id equals a player id. Attributes are fetched with one service call per player.
        /// </summary>
        private void LoadPlayers(ExtPlayerTreeNodeModel node, IList<RendaDex.Media.Model.Other.PlayerTreeModel> playerList)
        {
            List<RendaDex.Media.Model.Other.PlayerTreeModel> playerInNode = playerList.Where<RendaDex.Media.Model.Other.PlayerTreeModel>((t) => t.GroupId == node.Id).ToList();
            PlayerService below = new PlayerService();
            foreach (var item in playerInNode)
            {
                ExtPlayerTreeNodeModel pModel = new ExtPlayerTreeNodeModel();
                // Attributes is set before the property copy, so a same-named property on the
                // source model would replace it. The explicit assignments after the copy override
                // the copied values.
                pModel.Attributes = below.GetPlayerAttribute(item.Id);
                this.BaseAttibuteToSub(item, pModel);
                pModel.Id = item.Id;
                pModel.DeviceId = item.DeviceId;
                pModel.Text = item.Name;
                pModel.Variation = item.Variation;
                pModel.Leaf = true;
                // A State of exactly 1 is treated as online, and that flag drives
                // ComputeTreeNodes.
                pModel.Online = item.State == 1;
                node.Children.Add(pModel);
            }
            foreach (var item in node.Children)
            {
                LoadPlayers(item, playerList);
            }
        }

        /// <summary>
        /// Copies every public property of baseObject onto subObject by reflection, by name. It
        /// does this only when subObject's type derives from baseObject's exact runtime type.
        /// Otherwise it returns without copying anything.
        /// </summary>
        private void BaseAttibuteToSub(object baseObject, object subObject)
        {
            Type baseType = baseObject.GetType();
            Type subType = subObject.GetType();
            bool bCorrectSub = false;

            // Walks the base-type chain of the target's type up to object, looking for an exact
            // type match.
            Type t = subType.BaseType;
            while (t != null)
            {
                if (t == baseType)
                {
                    bCorrectSub = true;
                    break;
                }
                else
                {
                    t = t.BaseType;
                }
            }
            if (!bCorrectSub) return;

            var pis = baseType.GetProperties();
            foreach (var item in pis)
            {
                // Reads and writes each value by property name through InvokeMember, so the target
                // gets the same values as the source for every property of the source type.
                var v = baseType.InvokeMember(item.Name, System.Reflection.BindingFlags.GetProperty, null, baseObject, null);
                subType.InvokeMember(item.Name, System.Reflection.BindingFlags.SetProperty, null, subObject, new object[] { v });
            }
        }

        /// <summary>
        /// Looks up a terminal by device id. A missing terminal still returns the Success code,
        /// with null data and the message "no data". The attribute, current-program and online
        /// handlers below follow the same pattern.
        /// </summary>
        private void GetTerminalInfo(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string terminalId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(terminalId))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "terminalId can not be null";
                this.ResponseWrite(rc);
                return;
            }
            try
            {
                PlayerService ps = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                rc.ErrorCode = "" + (int)ResponseCodes.Success;
                rc.Data = ps.FindByDeviceId(terminalId);
                if (rc.Data == null)
                    rc.ErrorMsg = "no data";
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_GetTerminalInfo ==> " + ex.ToString());
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Both terminalId and attrName are required. The attribute is looked up by device id and
        /// attribute name together.
        /// </summary>
        private void GetTerminalAttribute(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string terminalId = request.Params.Get("terminalId");
            string attrName = request.Params.Get("attrName");
            if (string.IsNullOrWhiteSpace(terminalId) || string.IsNullOrWhiteSpace(attrName))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "terminalId and attrName can not be null";
                this.ResponseWrite(rc);
                return;
            }

            try
            {
                PlayerService ps = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                rc.ErrorCode = "" + (int)ResponseCodes.Success;
                rc.Data = ps.FindAttributeByDidAndName(terminalId, attrName);
                if (rc.Data == null)
                    rc.ErrorMsg = "no data";
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_GetTerminalAttribute ==> " + ex.ToString());
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Returns whatever FindPlayingProgramByDeviceId reports for the device, with "no data"
        /// when it returns null.
        /// </summary>
        private void GetTerminalCurrentProgram(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string terminalId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(terminalId))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "terminalId can not be null";
                this.ResponseWrite(rc);
                return;
            }

            try
            {
                PlayerService ps = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                rc.ErrorCode = "" + (int)ResponseCodes.Success;
                rc.Data = ps.FindPlayingProgramByDeviceId(terminalId);
                if (rc.Data == null)
                    rc.ErrorMsg = "no data";
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_GetTerminalCurrentProgram ==> " + ex.ToString());
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Single-terminal online status as reported by PlayerService, keyed by device id.
        /// </summary>
        private void GetTerminalOnline(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string terminalId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(terminalId))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "terminalId can not be null";
                this.ResponseWrite(rc);
                return;
            }

            try
            {
                PlayerService ps = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                rc.ErrorCode = "" + (int)ResponseCodes.Success;
                rc.Data = ps.GetTerminalOnline(terminalId);
                if (rc.Data == null)
                    rc.ErrorMsg = "no data";
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_GetTerminalOnline ==> " + ex.ToString());
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Takes no parameters. It builds PlayerService directly instead of resolving it through
        /// ServiceManager.
        /// </summary>
        private void GetAllTerminalOnline(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();

            try
            {
                PlayerService ps = new PlayerService();
                rc.ErrorCode = "" + (int)ResponseCodes.Success;
                rc.Data = ps.GetAllTerminalOnline();
                if (rc.Data == null)
                    rc.ErrorMsg = "no data";
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_GetAllTerminalOnline ==> " + ex.ToString());
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// "data" must be a JSON array of strings, which is stored as the terminal's switch times.
        /// Once the update succeeds, the code stays Success even if notifying the terminal fails.
        /// Only the message then reports the failed notification.
        /// </summary>
        private void SetSwitchScreenTime(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string terminalId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(terminalId))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "terminalId can not be null";
                this.ResponseWrite(rc);
                return;
            }

            string data = request.Params.Get("data");
            if (string.IsNullOrWhiteSpace(data))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "data can not be null";
                this.ResponseWrite(rc);
                return;
            }

            try
            {
                // Malformed JSON throws here and is reported by the outer catch as a failed
                // operation.
                List<string> lst = JsonHelper.DeserializeObject<List<string>>(data);
                PlayerService ps = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                bool flag = ps.UpdateSwitchTime(terminalId, lst);
                if (flag)
                {
                    rc.ErrorCode = "" + (int)ResponseCodes.Success;
                    try
                    {
                        // Notification happens only after the store succeeded, so a terminal is
                        // never told about an update that was not saved.
                        MediaServerTool.NotifyPlayerInformationChanged(terminalId);
                    }
                    catch
                    {
                        rc.ErrorMsg = "notify terminal was failed";
                    }
                }
                else
                {
                    rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                    rc.ErrorMsg = "operation was failed";
                }
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_SetSwitchScreenTime ==> " + ex);
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// The literal data "reset" clears the up/down times. Any other value must be a JSON string
        /// array to store. As with switch times, a failed notification leaves the code at Success.
        /// </summary>
        private void SetUpDownTime(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string terminalId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(terminalId))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "terminalId can not be null";
                this.ResponseWrite(rc);
                return;
            }

            string data = request.Params.Get("data");
            if (string.IsNullOrWhiteSpace(data))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "data can not be null";
                this.ResponseWrite(rc);
                return;
            }

            try
            {
                bool flag = false;

                PlayerService ps = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;

                // The comparison is exact and case-sensitive, so "Reset" is parsed as JSON and
                // fails.
                if (data == "reset")
                {
                    flag = ps.ResetUpTime(terminalId);
                }
                else
                {
                    List<string> lst = JsonHelper.DeserializeObject<List<string>>(data);
                    flag = ps.UpdateUpTime(terminalId, lst);
                }
                if (flag)
                {
                    rc.ErrorCode = "" + (int)ResponseCodes.Success;
                    try
                    {
                        MediaServerTool.NotifyPlayerInformationChanged(terminalId);
                    }
                    catch
                    {
                        rc.ErrorMsg = "notify terminal was failed";
                    }
                }
                else
                {
                    rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                    rc.ErrorMsg = "operation was failed";
                }
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_SetUpDownTime ==> " + ex);
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// "value" is not validated and may be null or empty. GetPlayerId resolves the player id
        /// and reports through isExistedAttr whether the attribute already exists. That flag is
        /// passed to SetTerminalAttribute together with the value.
        /// </summary>
        private void SetTerminalAttribute(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string terminalId = request.Params.Get("terminalId");
            string attrName = request.Params.Get("attrName");
            string attrValue = request.Params.Get("value");

            if (string.IsNullOrWhiteSpace(terminalId) || string.IsNullOrWhiteSpace(attrName))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "terminalId and attrName can not be null";
                this.ResponseWrite(rc);
                return;
            }

            try
            {
                PlayerService ps = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                bool isExistedAttr = false;
                string playerId = ps.GetPlayerId(terminalId, attrName, out isExistedAttr);
                // A blank player id means no terminal matched, which is reported as a validation
                // error with a fixed message.
                if (string.IsNullOrWhiteSpace(playerId))
                {
                    rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                    rc.ErrorMsg = "终端不存在";
                }
                else
                {
                    bool flag = ps.SetTerminalAttribute(isExistedAttr, playerId, attrName, attrValue);
                    rc.ErrorCode = flag ? "" + (int)ResponseCodes.Success : "" + (int)ResponseCodes.OtherException;
                    if (!flag)
                        rc.ErrorMsg = "更新失败";
                }
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_SetTerminalAttribute ==> " + ex.ToString());
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Relays a real-time command to the terminal whose id is in "deviceId", through the
        /// configured media server. The request is a packed Publish of a TransitRequestModel. The
        /// reply frames are read until one ends the exchange, and the result is mapped into rc
        /// according to transitType.
        /// </summary>
        private void DoSocket(int transitType, HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            // Starts as Success, so transit types without a branch in the final switch report
            // Success once the exchange completes.
            rc.ErrorCode = "" + (int)ResponseCodes.Success;
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            string deviceId = request.Params.Get("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.DeviceIDIsNull;
                rc.ErrorMsg = "deviceId can not be null ";
                this.ResponseWrite(rc);
                return;
            }

            try
            {
                TransitRequestModel tm = new TransitRequestModel();
                tm.To = deviceId;
                tm.TransitType = (int)transitType;
                // The request carries a 60-second expiry and empty content unless a case below
                // fills it.
                tm.ExpiredSeconds = 60;
                tm.Flag = 0;
                tm.Content = string.Empty;
                switch (transitType)
                {
                    case (int)SocketCommand.ReqTerReal_setVolume:
                        // Volume is sent as "left|right". Example: left=30 and right=40 give
                        // "30|40". A missing side becomes an empty string around the bar.
                        tm.Content = request.Params.Get("left") + "|" + request.Params.Get("right");
                        break;
                }
                var req = MessageHelper.Pack(MQTTType.Publish, tm);

                // WebConfiguration.Timeout is in seconds and the socket options take milliseconds.
                // Example: 10 gives 10000 for both send and receive.
                s.SendTimeout = s.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint svrIp = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                s.Connect(svrIp);
                TCPSafeOperator.Send(s, req);

                bool isCont = true;
                TransitResponseModel rModel = null;

                // Each frame is a 4-byte command, then a 4-byte length, both big-endian, followed
                // by length bytes of payload when the length is positive. Only Ack and 303 keep
                // the loop reading; any other command ends it after one frame.
                while (isCont)
                {
                    isCont = false;
                    req = TCPSafeOperator.Receive(s, 4);
                    // NetworkToHostOrder turns the big-endian wire value into a host int. Example:
                    // bytes 00 00 00 05 become 5.
                    int cmd = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(req, 0));
                    req = TCPSafeOperator.Receive(s, 4);
                    int len = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(req, 0));
                    req = null;
                    if (0 < len)
                    {
                        req = TCPSafeOperator.Receive(s, len);
                    }

                    switch (cmd)
                    {
                        case (int)MQTTType.Connect:
                            break;
                        case (int)MQTTType.ConnectionAck:
                            break;
                        case (int)MQTTType.PingReq:
                            break;
                        case (int)MQTTType.PingResp:
                            break;
                        case (int)MQTTType.Ack:
                        case 303:
                            isCont = true;
                            break;
                        case (int)MQTTType.TransitResponse:
                            // The payload of the reply frame holds the terminal's result as a
                            // TransitResponseModel.
                            rModel = MessageHelper.Unpack<TransitResponseModel>(req);
                            break;
                        case (int)MQTTType.Disconnect:
                            break;
                    }
                }

                // Sends an explicit Disconnect frame before the socket is closed in finally.
                s.Send(MessageHelper.Pack(MQTTType.Disconnect));
                switch (transitType)
                {
                    // Screenshot results are handled by DoScreenShot, which writes the image id or
                    // an error code into rc.
                    case (int)SocketCommand.ReqTerReal_screenshot:
                        DoScreenShot(rModel, request, response, rc);
                        break;

                    case (int)SocketCommand.ReqTerReal_reboot:
                    case (int)SocketCommand.ReqTerReal_shutdown:
                    case (int)SocketCommand.ReqTerReal_play:
                    case (int)SocketCommand.ReqTerReal_stop:
                    case (int)SocketCommand.ReqTerReal_pause:
                    case (int)SocketCommand.ReqTerReal_Resolution:
                    case (int)SocketCommand.ReqTerReal_ShortSrceen_Time:
                        // Flag 1 from the terminal means the command went through. Any other value
                        // is reported as a failed transit.
                        rc.ErrorCode = rModel.Flag == 1 ? "" + (int)ResponseCodes.Success : "" + (int)ResponseCodes.MessageTransitFaild;
                        rc.ErrorMsg = rModel.Flag == 1 ? "" : "message transit failed";
                        break;

                    case (int)SocketCommand.ReqTerReal_startup:
                    case (int)SocketCommand.ReqTerReal_Exec:
                    case (int)SocketCommand.ReqTerReal_Volume:
                    case (int)SocketCommand.ReqTerReal_setVolume:
                        rc.ErrorCode = rModel.Flag == 1 ? "" + (int)ResponseCodes.Success : "" + (int)ResponseCodes.MessageTransitFaild;
                        rc.ErrorMsg = rModel.Flag == 1 ? "" : "message transit failed";
                        // Query-style commands also return the terminal's Content, for example the
                        // volume reading.
                        rc.Data = rModel.Content;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Connection, timeout and unpacking errors all end here and become one
                // transit-exception code.
                nlog.Error(ex);
                rc.ErrorCode = "" + (int)ResponseCodes.MessageTransitExceptoin;
                rc.ErrorMsg = "message transit exception";
            }
            finally
            {
                // Runs on both success and failure, so the socket is closed whenever the try block
                // was entered.
                s.Close();
            }
            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Fills the caller's rc rather than writing a response itself, because DoSocket writes rc
        /// afterwards. Empty image data gives SnapshotNoneImage, and a decode failure gives
        /// SnapshotSaveExceptoin.
        /// </summary>
        private void DoScreenShot(TransitResponseModel resp, HttpRequest request, HttpResponse response, ResponseCode rc)
        {
            try
            {
                if (resp.Data == null || resp.Data.Length == 0)
                {
                    rc.ErrorCode = "" + (int)ResponseCodes.SnapshotNoneImage;
                    rc.ErrorMsg = "no image data";
                    return;
                }

                // The MemoryStream is not disposed because Image.FromStream needs its source
                // stream for as long as the image is used, which here is until GetImage reads it.
                var ms = new System.IO.MemoryStream(resp.Data);
                var img = Image.FromStream(ms);
                // A fresh GUID makes the cache key unique per screenshot. The client passes it
                // back as "imageId".
                var id = Guid.NewGuid().ToString();
                //截图过期后清理
                HttpContext.Current.Cache.Add(id, img, null, DateTime.Now.AddMinutes(2), System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Low, null);

                // Only the id is returned. The image itself stays in the cache until GetImage
                // removes it or the two-minute absolute expiry passes, and low priority lets the
                // cache drop it sooner under memory pressure.
                rc.Data = id;
                rc.ErrorCode = "" + (int)ResponseCodes.Success;
                return;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "" + (int)ResponseCodes.SnapshotSaveExceptoin;
                rc.ErrorMsg = "image save exception";
            }
        }

        /// <summary>
        /// Sends a start-up request for a terminal identified by "terminalId". It requires the
        /// terminal to exist and to have reported a MAC address and at least one IP attribute.
        /// Those values are joined into one string and relayed through the media server over the
        /// same frame protocol as DoSocket.
        /// </summary>
        private void DoStartup(HttpRequest request, HttpResponse response)
        {
            ResponseCode rc = new ResponseCode();
            string terminalId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(terminalId))
            {
                rc.ErrorCode = "" + (int)ResponseCodes.ValidateExceptoin;
                rc.ErrorMsg = "terminalId can not be null";
                this.ResponseWrite(rc);
                return;
            }

            // The service is resolved by name here, unlike the other handlers, which resolve it by
            // type.
            PlayerService ps = ServiceManager.GetByName("PlayerService") as PlayerService;
            PlayerModel pm = ps.FindByDeviceId(terminalId);
            if (pm == null)
            {
                rc.ErrorCode = ((int)ResponseCodes.OtherException).ToString();
                rc.ErrorMsg = "terminal does not exist";
                this.ResponseWrite(rc);
                return;
            }

            string mac = pm.GetAttributeValueByName("MAC");
            if (string.IsNullOrWhiteSpace(mac))
            {
                rc.ErrorCode = ((int)ResponseCodes.OtherException).ToString();
                rc.ErrorMsg = "terminal did not report the mac address";
                this.ResponseWrite(rc);
                return;
            }

            string ip = pm.GetAttributeValueByName("ip");
            string localIp = pm.GetAttributeValueByName("player_local_ip");
            if (string.IsNullOrWhiteSpace(ip) && string.IsNullOrWhiteSpace(localIp))
            {
                rc.ErrorCode = ((int)ResponseCodes.OtherException).ToString();
                rc.ErrorMsg = "terminal did not report the ip address, or the network is too complex to obtain the ip address";
                this.ResponseWrite(rc);
                return;
            }

            // The terminal's own local address takes precedence over "ip" when both were reported.
            if (!string.IsNullOrWhiteSpace(localIp))
            {
                ip = localIp;
            }

            string deviceIp = string.Format("{0}${1}${2}${3}", mac, terminalId, pm.Name, ip);

            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var req = MessageHelper.Pack(801, deviceIp);
                s.SendTimeout = s.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                IPEndPoint svrIp = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                s.Connect(svrIp);
                TCPSafeOperator.Send(s, req);

                bool isCont = true;
                bool bSucceeded = false;
                // Same framing as DoSocket. Ack and 303 continue the loop, while a
                // ReqTerReal_PlayVideo frame sets bSucceeded and ends it.
                while (isCont)
                {
                    isCont = false;
                    req = TCPSafeOperator.Receive(s, 4);
                    int cmd = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(req, 0));
                    req = TCPSafeOperator.Receive(s, 4);
                    int len = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(req, 0));
                    req = null;
                    if (0 < len)
                    {
                        req = TCPSafeOperator.Receive(s, len);
                    }

                    switch (cmd)
                    {
                        case (int)MQTTType.Connect:
                            break;
                        case (int)MQTTType.ConnectionAck:
                            break;
                        case (int)MQTTType.PingReq:
                            break;
                        case (int)MQTTType.PingResp:
                            break;
                        case (int)MQTTType.Ack:
                        case 303:
                            isCont = true;
                            break;
                        case (int)SocketCommand.ReqTerReal_PlayVideo:
                            bSucceeded = true;
                            break;
                        case (int)MQTTType.Disconnect:
                            break;
                    }
                }

                s.Send(MessageHelper.Pack(MQTTType.Disconnect));
                // Success is reported once the exchange finishes without an exception, whichever
                // frame ended it.
                rc.ErrorCode = "" + (int)ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_DoStartup ==> " + ex.ToString());
                rc.ErrorCode = "" + (int)ResponseCodes.OtherException;
                rc.ErrorMsg = "operation was failed";
            }
            finally
            {
                // Both directions are shut down only when the socket actually connected, and it is
                // closed in every case.
                if (s.Connected)
                    s.Shutdown(SocketShutdown.Both);
                s.Close();
            }
            this.ResponseWrite(rc);
        }

    }
}
