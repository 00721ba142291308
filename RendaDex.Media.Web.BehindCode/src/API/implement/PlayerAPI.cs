/*
 * Serves the "player" HTTP API. Process reads the command parameter from the current request and
 * dispatches it to a handler, and every handler fills a ResponseCode and passes it to
 * ResponseWrite. Read handlers query the user, group, player and tree services and build trees of
 * groups and terminals. Control commands open a TCP connection to the configured server, send one
 * packed message and read length-prefixed frames until a final frame arrives. A screenshot is
 * decoded and parked in the ASP.NET cache under a new GUID, so getimage only succeeds after a
 * screenshot call and within that cache entry's lifetime.
 */
namespace RendaDex.Media.Web.BehindCode.API.implement
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Web;
    using RendaDex.Media.Constant;
    using System.Web.Caching;
    using RendaDex.Media.Model;
    using RendaDex.Media.Model.API;
    using RendaDex.Media.Model.DB;
    using RendaDex.Media.Model.NetWork;
    using RendaDex.Media.Model.Other;
    using RendaDex.Media.Model.Web;
    using RendaDex.Media.NetWork;
    using RendaDex.Media.Serialization;
    using RendaDex.Media.Service;
    using RendaDex.Media.Web.BehindCode.API;
    using RendaDex.Media.Web.BehindCode.Models;
    using RendaDex.Media.Web.BehindCode.Responders;
    using RendaDex.Media.Web.BehindCode.Utility;
    using PlayerTreeModel = RendaDex.Media.Model.API.PlayerTreeModel;

    /// <summary>
    /// 终端接口
    /// </summary>
    public class PlayerAPI : BaseAPI, IAPI
    {
        /// <summary>
        /// 终端
        /// </summary>
        private delegate bool PlayerFilter(PlayerTreeModel player);

        /// <summary>
        /// 标识
        /// </summary>
        public string ID
        {
            get
            {
                // Constant key, the same for every instance.
                return "player";
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        public void Process()
        {
            // Request and response both come from the ambient HttpContext, so Process and the
            // handlers that use HttpContext.Current only work on a thread that is serving an HTTP
            // request.
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // The command is matched exactly and case-sensitively. A request without a command
            // gives null, which matches no case and falls to default.
            switch (request.Params.Get("command"))
            {
                case "getplayertree":
                    this.GetPlayerTree(request, response);
                    break;
                case "getuserterminaltree":
                    this.GetTerminalTree(request, response);
                    break;
                case "getterminalinfo":
                    this.GetTerminalInfo(request, response);
                    break;
                case "getterminalattribute":
                    this.GetTerminalAttribute(request, response);
                    break;
                case "getterminalcurrentprogram":
                    this.GetTerminalCurrentProgram(request, response);
                    break;
                case "getterminalonline":
                    this.GetTerminalOnline(request, response);
                    break;
                case "getallterminalonline":
                    this.GetAllTerminalOnline(request, response);
                    break;
                case "setswitchscreentime":
                    this.SetSwitchScreenTime(request, response);
                    break;
                case "setupdowntime":
                    this.SetUpDownTime(request, response);
                    break;
                case "setreboottime":
                    this.SetRebootTime(request, response);
                    break;
                case "setterminalattribute":
                    this.SetTerminalAttribute(request, response);
                    break;

                // These terminal commands all go through DoSocket and differ only in the transit
                // type number they pass. Startup is the exception: DoStartup sends a different
                // message built from stored attributes.
                case "reboot":
                    this.DoSocket(406, request, response);
                    break;
                case "shutdown":
                    this.DoSocket(407, request, response);
                    break;
                case "startup":
                    this.DoStartup(request, response);
                    break;
                case "play":
                    this.DoSocket(304, request, response);
                    break;
                case "stop":
                    this.DoSocket(303, request, response);
                    break;
                case "pause":
                    this.DoSocket(305, request, response);
                    break;
                case "getvolume":
                    this.DoSocket(502, request, response);
                    break;
                case "setvolume":
                    this.DoSocket(501, request, response);
                    break;
                // The screenshot only caches the image and returns its key. The client then
                // fetches the picture with a separate getimage call.
                case "screenshot":
                    this.DoSocket(101, request, response);
                    break;
                case "getimage":
                    this.GetImage(request, response);
                    break;

                // Any unknown or absent command ends here and no handler runs.
                default:
                    this.CommandNotExist();
                    break;
            }
        }

        /// <summary>
        /// 获得图片
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void GetImage(HttpRequest request, HttpResponse response)
        {
            // imageId must be the GUID string that a screenshot response returned as its Data.
            var imageName = request.Params.Get("imageId");
            // Cache.Remove fetches the entry and deletes it in one step, so each screenshot can be
            // downloaded only once. A second request, an expired or evicted entry, or a value that
            // is not an Image all end in a 404 with an empty body.
            var image = HttpContext.Current.Cache.Remove(imageName) as Image;

            if (null == image)
            {
                response.StatusCode = 404;
                return;
            }

            using (var memoryStream = new MemoryStream())
            {
                // Re-encoding through a Bitmap copy makes the output PNG whatever format the
                // terminal sent. The copy is disposed after its bytes are written.
                var temp = new Bitmap(image);
                temp.Save(memoryStream, ImageFormat.Png);
                // Under HTTP semantics, "private" tells shared caches and proxies not to store the
                // image, so only the requesting client may keep it.
                response.CacheControl = "private";
                response.ContentType = "image/png";
                // ToArray returns exactly Length bytes, so the whole PNG is written in a single
                // call.
                response.OutputStream.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);

                temp.Dispose();
            }
        }

        /// <summary>
        /// 获得终端树
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void GetPlayerTree(HttpRequest request, HttpResponse response)
        {
            // The ErrorCode stays at its constructed value unless every step inside the try
            // succeeds. Only then are "0" and the root model set.
            var rc = new ResponseCode();

            // This filter accepts every player. It is handed down through BuildTree and
            // GetPlayerAndTree and applied to each player node before it is added.
            var filter = new PlayerFilter(p => true);

            var rootModel = new PlayerTreeModel()
            {
                Id = "root",
                Name = "/",
            };
            try
            {
                // The permitted groups are all groups from UserService plus a synthetic entry with
                // Id "defaultGroup". BuildTree looks for that entry at the top level to decide
                // whether to append a node for players fetched with an empty group id.
                var userGroups = new List<GroupModel>();
                var service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                userGroups = service.FindAllGroup();
                userGroups.Add(new GroupModel() { Id = "defaultGroup" });
                //获得在线终端列表
                var onlineSet = MediaServerTool.GetOnlinePlayers();
                // An empty node id starts the walk at the top of the group hierarchy, and it is
                // the only call that can add the default node.
                rootModel.Children = this.BuildTree("", userGroups, filter, onlineSet);
                rc.ErrorCode = "0";
                rc.Data = rootModel;
            }
            catch
            {
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 构建树
        /// </summary>
        /// <param name="nodeId">节点</param>
        /// <param name="userGroups">用户组</param>
        /// <param name="filter">过滤器</param>
        /// <param name="onlineSet">在线终端</param>
        /// <returns>终端树集合</returns>
        private List<PlayerTreeModel> BuildTree(string nodeId, List<GroupModel> userGroups, PlayerFilter filter, List<string> onlineSet)
        {
            // Walks the child groups of nodeId. A child listed in userGroups becomes a node
            // holding its complete content from GetPlayerAndTree. A child that is not listed is
            // dropped, but its descendants are searched recursively and any listed ones are lifted
            // to this level. Example: if A contains B and only B is listed, the result at this
            // level is [B] with B's players and subgroups, and A does not appear.
            var groupService = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

            var treeNode = new List<PlayerTreeModel>();

            var playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;

            var list = groupService.GetChildrenByParentId(nodeId);

            foreach (var item in list)
            {
                // Membership is a linear scan by Id, so the cost is the number of child groups
                // times the number of permitted groups at every level.
                var has = false;
                foreach (var model in userGroups)
                {
                    if (model.Id == item.Id)
                    {
                        has = true;
                        break;
                    }
                }

                if (has)
                {
                    var subNode = new PlayerTreeModel()
                    {
                        Id = item.Id,
                        Name = item.Name,
                        IsPlayer = false
                    };
                    subNode.Children = this.GetPlayerAndTree(item.Id, filter, onlineSet);
                    treeNode.Add(subNode);
                    // Skips the recursive search for a listed group, because GetPlayerAndTree
                    // already includes all of its descendants whether or not they are listed.
                    continue;
                }

                // Children of an unlisted group are merged flat into this level instead of being
                // nested under a node for that group.
                var subTree = this.BuildTree(item.Id, userGroups, filter, onlineSet);
                if (subTree.Count > 0)
                {
                    treeNode.AddRange(subTree);
                }
            }

            // Only the top-level call appends the default node, and it comes after all group
            // nodes.
            if (nodeId == "")
            {
                var has = false;
                foreach (var model in userGroups)
                {
                    if (model.Id == "defaultGroup")
                    {
                        has = true;
                        break;
                    }
                }

                if (has)
                {
                    var defaultParent = new PlayerTreeModel()
                    {
                        Id = "defaultGroup",
                        Name = this.Translate("default"),
                        IsPlayer = false
                    };

                    // Players are fetched with an empty group id, the same value that marks the
                    // top of the group hierarchy.
                    var list2 = playerService.GetPlayerListByGroupId("");
                    var treelist2 = new List<PlayerTreeModel>();
                    foreach (var item in list2)
                    {
                        var playerNode = new PlayerTreeModel()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            DeviceId = item.DeviceId,
                            CreateTime = item.CreateTime,
                            IsPlayer = true,
                            IsOnline = onlineSet.Contains(item.DeviceId)
                        };

                        if (filter(playerNode)) treelist2.Add(playerNode);
                    }

                    defaultParent.Children = treelist2;
                    treeNode.Add(defaultParent);
                }
            }

            return treeNode;
        }

        /// <summary>
        /// 获取终端和子树结构集合
        /// </summary>
        /// <param name="nodeId">节点</param>
        /// <param name="filter">过滤器</param>
        /// <param name="onlineSet">在线终端</param>
        /// <returns>终端和子树结构集合</returns>
        private List<PlayerTreeModel> GetPlayerAndTree(string nodeId, PlayerFilter filter, List<string> onlineSet)
        {
            // Returns everything under nodeId without checking permissions: first the filtered
            // players of the group, then one non-player node per child group, each filled by a
            // recursive call. Recursion ends at groups with no child groups, so players always
            // come before subgroups in every list.
            var treeNode = new List<PlayerTreeModel>();

            var playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
            var groupService = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            var list = playerService.GetPlayerListByGroupId(nodeId);
            foreach (var item in list)
            {
                var node = new PlayerTreeModel()
                {
                    Id = item.Id,
                    DeviceId = item.DeviceId,
                    Name = item.Name,
                    CreateTime = item.CreateTime,
                    IsPlayer = true,
                    IsOnline = onlineSet.Contains(item.DeviceId)
                };

                if (filter(node)) treeNode.Add(node);
            }

            var list2 = groupService.GetChildrenByParentId(nodeId);
            foreach (var item in list2)
            {
                var subNode = new PlayerTreeModel()
                {
                    Id = item.Id,
                    Name = item.Name,
                    IsPlayer = false
                };

                // The child node's Id is the group's Id, so the recursive call lists that group's
                // own players and subgroups.
                subNode.Children = this.GetPlayerAndTree(subNode.Id, filter, onlineSet);

                treeNode.Add(subNode);
            }

            return treeNode;
        }

        /// <summary>
        /// 获得终端树
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void GetTerminalTree(HttpRequest request, HttpResponse response)
        {
            // Unlike getplayertree, this tree is limited to what the given account may see, and
            // the state parameter is passed to both the group and the player queries.
            var rc = new ResponseCode();

            var account = request.Params.Get("account");
            var password = request.Params.Get("password");
            var state = request.Params.Get("state");

            // Missing credentials and failed validation both answer with ErrorCode "-1" and differ
            // only in ErrorMsg.
            if (string.IsNullOrWhiteSpace(account) || string.IsNullOrWhiteSpace(password))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "account and password can not be null";

                this.ResponseWrite(rc);
                return;
            }

            var loginService = ServiceManager.GetByType(typeof(LoginService)) as LoginService;
            UserModel validated = null;
            // Accounts defined in SystemUserConfiguration are validated there and take precedence
            // over the database, so LoginService only sees other accounts. A configured account's
            // display name is run through Translate.
            if (SystemUserConfiguration.HasAccount(account))
            {
                validated = SystemUserConfiguration.Validate(account, password);
                if (null != validated)
                {
                    validated.Name = this.Translate(validated.Name);
                }
            }
            else
            {
                validated = loginService.Validate(account, password);
            }

            if (null == validated)
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "error in account or password";

                this.ResponseWrite(rc);
            }
            else
            {
                var stateService = new PlayerTreeService();
                // Each group entry carries its own OnlineCount and TotalCount, which are copied
                // onto the tree nodes below.
                var groups = stateService.GetAllGroupTree(state);

                var rootGroup = new GroupStatModel()
                {
                    Id = "root",
                    Name = "/",
                };
                // The synthetic root entry supplies the Id and Name of the tree's top node.
                groups.Add(rootGroup);

                try
                {
                    var userGroups = new List<GroupModel>();

                    var service = ServiceManager.GetByType(typeof(UserService)) as UserService;

                    if (null != validated)
                    {
                        var treeRoot = new ExtPlayerTreeNodeModel()
                        {
                            Id = rootGroup.Id,
                            Text = rootGroup.Name
                        };

                        // A configured account gets every group, built from the top of the
                        // hierarchy downward.
                        if (SystemUserConfiguration.HasAccount(validated.Account))
                        {
                            //
                            // 当账户是服务端配置的用户名密码时，则可浏览所有层级和终端
                            //
                            treeRoot.Children = this.GetGroupChildren("", groups, treeRoot);
                        }
                        else
                        {
                            //
                            // 当账户是从数据库获得时，则判断权限，只有被授权的才可以查看和操作
                            //
                            userGroups = service.FindGroup(validated.Id);
                            // Groups already present somewhere in the tree are skipped.
                            // GetGroupChildren also removes a top-level node whose id reappears as
                            // a descendant. Example: the permitted list is C (a child of P), then
                            // P. C is added at the top first. Building P's subtree creates C under
                            // P and removes the top-level C. If P comes first, C is found by
                            // IsTreeNodeExists and skipped, so no group appears twice.
                            foreach (var item in userGroups)
                            {
                                var isExisted = this.IsTreeNodeExists(item.Id, treeRoot);
                                if (!isExisted)
                                {
                                    var subTree = new ExtPlayerTreeNodeModel()
                                    {
                                        Id = groups.Where(t => t.Id == item.Id).FirstOrDefault().Id,
                                        Text = groups.Where(t => t.Id == item.Id).FirstOrDefault().Name,
                                        OnlineCount = groups.Where(t => t.Id == item.Id).FirstOrDefault().OnlineCount,
                                        TotalCount = groups.Where(t => t.Id == item.Id).FirstOrDefault().TotalCount
                                    };

                                    subTree.Children = this.GetGroupChildren(subTree.Id, groups, treeRoot);

                                    treeRoot.Children.Add(subTree);
                                }
                            }
                        }

                        // needPlayer defaults to true when it is absent or not a boolean.
                        // bool.TryParse ignores case and surrounding spaces, so only a value such
                        // as "false" or "False" leaves players out.
                        bool isNeedPlayer = true;
                        if (!bool.TryParse(request.Params.Get("needPlayer"), out isNeedPlayer)) isNeedPlayer = true;
                        if (isNeedPlayer)
                        {
                            // All node ids in the tree, including "root", are joined into a comma
                            // list and split back into a list for a single player query. Example:
                            // root with children A (holding A1) and B gives "root,A,A1,B".
                            var groupHasRole = this.GetGroupIds(treeRoot);
                            var groupIds = new List<string>(groupHasRole.Split(new char[] { ',' }));
                            var playerList = stateService.FindByGroupIds(groupIds, state, "");

                            // Players must be attached before ComputeTreeNodes runs, because the
                            // counts are accumulated from the player leaves.
                            this.LoadPlayers(treeRoot, playerList);
                        }

                        // Aggregation runs whether or not players were loaded. Without leaves,
                        // each node gets only its children's counts added.
                        this.ComputeTreeNodes(treeRoot);
                        rc.ErrorCode = "0";
                        rc.Data = treeRoot;
                    }
                }
                catch (Exception exp)
                {
                    nlog.Error("PlayerAPI_GetTerminalTree ==> " + exp.Message);
                    rc.ErrorCode = "-1";
                    rc.ErrorMsg = "operation was failed";
                }

                this.ResponseWrite(rc);
            }
        }

        /// <summary>
        /// 获得组的ids
        /// </summary>
        /// <param name="treeNode">节点</param>
        /// <returns>组的ids字符串</returns>
        private string GetGroupIds(ExtPlayerTreeNodeModel treeNode)
        {
            // Pre-order, depth-first concatenation: a node without children contributes just its
            // own id, with no trailing comma.
            var groupIds = treeNode.Id;

            foreach (var model in treeNode.Children)
            {
                var subStr = this.GetGroupIds(model);

                groupIds = groupIds + "," + subStr;
            }

            return groupIds;
        }

        /// <summary>
        /// 检查树节点是否在id列表中
        /// </summary>
        /// <param name="id">节点id</param>
        /// <param name="treeNode">树节点</param>
        /// <returns>是否在id列表中</returns>
        private bool IsTreeNodeExists(string id, ExtPlayerTreeNodeModel treeNode)
        {
            // Depth-first search that stops at the first match. The cost grows with the size of
            // the tree built so far.
            if (treeNode.Id == id)
            {
                return true;
            }

            foreach (var item in treeNode.Children)
            {
                var isExisted = this.IsTreeNodeExists(id, item);
                if (isExisted) return isExisted;
            }

            return false;
        }

        /// <summary>
        /// 获取组子节点集合
        /// </summary>
        /// <param name="parentId">父节点id</param>
        /// <param name="groups">组状态信息</param>
        /// <param name="treeRoot">树根节点</param>
        /// <returns>组子节点集合</returns>
        private List<ExtPlayerTreeNodeModel> GetGroupChildren(string parentId, IList<GroupStatModel> groups, ExtPlayerTreeNodeModel treeRoot)
        {
            // Children of parentId are ordered by Code and built recursively, so the returned
            // subtree is complete down to the leaf groups.
            var treeNodeList = new List<ExtPlayerTreeNodeModel>();

            var queryVar = groups.Where(t => t.ParentId == parentId).OrderBy(t => t.Code).ToList();
            for (var i = 0; i < queryVar.Count; i++)
            {
                var treeNode = new ExtPlayerTreeNodeModel()
                {
                    Id = queryVar[i].Id,
                    Name = queryVar[i].Name,
                    Text = queryVar[i].Name,
                    TotalCount = queryVar[i].TotalCount,
                    OnlineCount = queryVar[i].OnlineCount,
                };
                treeNode.Children = this.GetGroupChildren(treeNode.Id, groups, treeRoot);

                // If a node with the same id already sits directly under treeRoot, it is removed,
                // so the group moves into this nested position. The break right after Remove ends
                // the enumeration, which prevents the exception List throws when an enumeration
                // continues after the list changed.
                foreach (var item in treeRoot.Children)
                {
                    if (item.Id == treeNode.Id)
                    {
                        treeRoot.Children.Remove(item);
                        break;
                    }
                }

                treeNodeList.Add(treeNode);
            }

            return treeNodeList;
        }

        /// <summary>
        /// 计算树节点信息
        /// </summary>
        /// <param name="node">树节点</param>
        private void ComputeTreeNodes(ExtPlayerTreeNodeModel node)
        {
            // Post-order walk. Each player leaf adds 1 to its parent's TotalCount, and 1 to
            // OnlineCount when it is online. Each group child is computed first, and then its
            // totals are added to its parent's. Sums are added onto whatever the node already
            // holds. Example: a group with two leaves, one online, gains Total +2 and Online +1.
            foreach (var item in node.Children)
            {
                if (item.Leaf)
                {
                    if (item.Online) node.OnlineCount += 1;
                    node.TotalCount += 1;

                    continue;
                }

                this.ComputeTreeNodes(item);
                node.TotalCount += item.TotalCount;
                node.OnlineCount += item.OnlineCount;
            }
        }

        /// <summary>
        /// Attaches as leaves the players whose GroupId equals this node's Id, then recurses into
        /// every child. The leaves just added are visited too, and playerList is queried with their
        /// player Id. Attributes are fetched once per attached player, so the number of service
        /// calls grows with the number of players.
        /// </summary>
        private void LoadPlayers(ExtPlayerTreeNodeModel node, IList<RendaDex.Media.Model.Other.PlayerTreeModel> playerList)
        {
            var query = playerList.Where(t => t.GroupId == node.Id).ToList();
            var service = new PlayerService();
            foreach (var item in query)
            {
                var treeNode = new ExtPlayerTreeNodeModel();
                treeNode.Attributes = service.GetPlayerAttribute(item.Id);
                // Public properties of the list item are copied first. The assignments below then
                // set Id, DeviceId, Text and the remaining fields explicitly, so their values win
                // over anything the copy wrote.
                this.BaseAttibuteToSub(item, treeNode);
                treeNode.Id = item.Id;
                treeNode.DeviceId = item.DeviceId;
                treeNode.Text = item.Name;
                treeNode.Variation = item.Variation;
                treeNode.Leaf = true;
                // Only State 1 counts as online; every other value is shown as offline.
                treeNode.Online = item.State == 1;
                treeNode.Platform = item.Platform;

                node.Children.Add(treeNode);
            }

            foreach (var item in node.Children)
            {
                this.LoadPlayers(item, playerList);
            }
        }

        /// <summary>
        /// 基类属性对象克隆到子类属性对象
        /// </summary>
        /// <param name="baseObject">基类对象</param>
        /// <param name="subObject">子类对象</param>
        private void BaseAttibuteToSub(object baseObject, object subObject)
        {
            // Copies values only when baseObject's exact runtime type is a base class of
            // subObject's type. Otherwise it returns without doing anything, including when both
            // objects have the same type, because only base types are compared. Each public
            // property of the base type is read and then written by name on the subclass through
            // reflection, so a property without a setter would make the SetProperty call throw.
            Type baseObjectType = baseObject.GetType();
            Type subObjectType = subObject.GetType();

            bool isValidParameter = false;
            // The search starts at the direct base type and climbs to object, which has no base
            // and ends the loop.
            var parent = subObjectType.BaseType;
            while (parent != null)
            {
                if (parent == baseObjectType)
                {
                    isValidParameter = true;
                    break;
                }

                parent = parent.BaseType;
            }

            if (!isValidParameter) return;

            PropertyInfo[] baseProperties = baseObjectType.GetProperties();
            foreach (PropertyInfo property in baseProperties)
            {
                object objValue = baseObjectType.InvokeMember(property.Name, BindingFlags.GetProperty, null, baseObject, null);

                subObjectType.InvokeMember(property.Name, BindingFlags.SetProperty, null, subObject, new object[] { objValue });
            }
        }

        /// <summary>
        /// 获得终端信息
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void GetTerminalInfo(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            // The terminalId value is treated as a device id. A missing record still answers
            // ErrorCode "0" with ErrorMsg "no data". Only an exception produces "-1", and it is
            // logged with its full stack trace.
            var did = request.Params.Get("terminalId");

            if (string.IsNullOrWhiteSpace(did))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId can not be null";

                this.ResponseWrite(rc);
                return;
            }

            try
            {
                var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                rc.ErrorCode = "0";
                rc.Data = service.FindByDeviceId(did);
                if (rc.Data == null) rc.ErrorMsg = "no data";
            }
            catch (Exception exp)
            {
                nlog.Error("PlayerAPI_GetTerminalInfo ==> " + exp.ToString());
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 获得终端属性
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void GetTerminalAttribute(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            var did = request.Params.Get("terminalId");
            // The attribute is looked up by device id and attribute name together. Both are
            // required, and an empty result is "0" with "no data", as in the other lookups.
            var name = request.Params.Get("attrName");

            if (string.IsNullOrWhiteSpace(did) || string.IsNullOrWhiteSpace(name))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId and attrName can not be null";

                this.ResponseWrite(rc);
                return;
            }

            try
            {
                var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                rc.ErrorCode = "0";
                rc.Data = service.FindAttributeByDidAndName(did, name);
                if (rc.Data == null) rc.ErrorMsg = "no data";
            }
            catch (Exception exp)
            {
                nlog.Error("PlayerAPI_GetTerminalAttribute ==> " + exp.ToString());
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 获得终端正在播放的节目
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void GetTerminalCurrentProgram(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            // Uses the same validation and "no data" convention as GetTerminalInfo, but returns
            // the program the device is currently playing.
            var did = request.Params.Get("terminalId");

            if (string.IsNullOrWhiteSpace(did))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId can not be null";

                this.ResponseWrite(rc);
                return;
            }

            try
            {
                var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                rc.ErrorCode = "0";
                rc.Data = service.FindPlayingProgramByDeviceId(did);
                if (rc.Data == null) rc.ErrorMsg = "no data";
            }
            catch (Exception exp)
            {
                nlog.Error("PlayerAPI_GetTerminalCurrentProgram ==> " + exp.ToString());
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 获得终端在线信息
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void GetTerminalOnline(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            // Reports the online information for the single device given as terminalId, with the
            // same validation and result convention.
            var did = request.Params.Get("terminalId");

            if (string.IsNullOrWhiteSpace(did))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId can not be null";

                this.ResponseWrite(rc);
                return;
            }

            try
            {
                var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                rc.ErrorCode = "0";
                rc.Data = service.GetTerminalOnline(did);
                if (rc.Data == null) rc.ErrorMsg = "no data";
            }
            catch (Exception exp)
            {
                nlog.Error("PlayerAPI_GetTerminalOnline ==> " + exp.ToString());
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 获得全部终端在线信息
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void GetAllTerminalOnline(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            try
            {
                // Takes no parameters. This handler constructs PlayerService directly, while the
                // others obtain it from ServiceManager.
                var service = new PlayerService();
                rc.ErrorCode = "0";
                rc.Data = service.GetAllTerminalOnline();
                if (rc.Data == null) rc.ErrorMsg = "no data";
            }
            catch (Exception exp)
            {
                nlog.Error("PlayerAPI_GetAllTerminalOnline ==> " + exp.ToString());
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 设置终端切换屏幕时间
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void SetSwitchScreenTime(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            var deviceId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId can not be null";

                this.ResponseWrite(rc);
                return;
            }

            //接收值
            var risoff = request.Params.Get("data");
            if (string.IsNullOrWhiteSpace(risoff))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "data can not be null";

                this.ResponseWrite(rc);
                return;
            }

            try
            {
                // data must be a JSON array of strings. Malformed JSON throws during
                // deserialization and is answered with "operation was failed".
                var resultValue = JsonHelper.DeserializeObject<List<string>>(risoff);
                var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                bool result = service.UpdateSwitchTime(deviceId, resultValue);

                // The saved change and the notification are reported separately. If notifying
                // fails, ErrorCode stays "0" and only ErrorMsg is set, because the update has
                // already been stored.
                if (result)
                {
                    rc.ErrorCode = "0";

                    //通知终端修改重新获取全部数据
                    try
                    {
                        MediaServerTool.NotifyPlayerInformationChanged(deviceId);
                    }
                    catch
                    {
                        rc.ErrorMsg = "notify terminal was failed";
                    }
                }
                else
                {
                    rc.ErrorCode = "-1";
                    rc.ErrorMsg = "operation was failed";
                }
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_SetSwitchScreenTime ==> " + ex);
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 设置终端定时开关机时间
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void SetUpDownTime(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            var deviceId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId can not be null";

                this.ResponseWrite(rc);
                return;
            }

            //新值
            var value = request.Params.Get("data");
            if (string.IsNullOrWhiteSpace(value))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "data can not be null";

                this.ResponseWrite(rc);
                return;
            }

            try
            {
                bool result = false;
                var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;

                // The exact, case-sensitive literal "reset" calls ResetUpTime instead of parsing
                // JSON. Any other value must be a JSON string array.
                if (value == "reset")
                {
                    result = service.ResetUpTime(deviceId);
                }
                else
                {
                    var resultValue = JsonHelper.DeserializeObject<List<string>>(value);
                    result = service.UpdateUpTime(deviceId, resultValue);
                }

                // As in SetSwitchScreenTime, a failed notification after a successful update still
                // answers "0" with a message.
                if (result)
                {
                    rc.ErrorCode = "0";

                    //通知终端修改重新获取全部数据
                    try
                    {
                        MediaServerTool.NotifyPlayerInformationChanged(deviceId);
                    }
                    catch
                    {
                        rc.ErrorMsg = "notify terminal was failed";
                    }
                }
                else
                {
                    rc.ErrorCode = "-1";
                    rc.ErrorMsg = "operation was failed";
                }
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_SetUpDownTime ==> " + ex);
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 设置终端重启时间
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void SetRebootTime(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            var deviceId = request.Params.Get("terminalId");
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId can not be null";

                this.ResponseWrite(rc);
                return;
            }

            //新值
            var value = request.Params.Get("data");
            if (string.IsNullOrWhiteSpace(value))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "data can not be null";

                this.ResponseWrite(rc);
                return;
            }

            try
            {
                bool result = false;
                var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;

                // The same "reset" literal selects ResetRebootTime. Otherwise the JSON string
                // array is passed to UpdateRebootTime.
                if (value == "reset")
                {
                    result = service.ResetRebootTime(deviceId);
                }
                else
                {
                    var resultValue = JsonHelper.DeserializeObject<List<string>>(value);
                    result = service.UpdateRebootTime(deviceId, resultValue);
                }

                if (result)
                {
                    rc.ErrorCode = "0";

                    //通知终端修改重新获取全部数据
                    try
                    {
                        MediaServerTool.NotifyPlayerInformationChanged(deviceId);
                    }
                    catch
                    {
                        rc.ErrorMsg = "notify terminal was failed";
                    }
                }
                else
                {
                    rc.ErrorCode = "-1";
                    rc.ErrorMsg = "operation was failed";
                }
            }
            catch (Exception ex)
            {
                nlog.Error("PlayerAPI_SetUpDownTime ==> " + ex);
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 设置单个终端属性
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void SetTerminalAttribute(HttpRequest request, HttpResponse response)
        {
            var rc = new ResponseCode();

            var did = request.Params.Get("terminalId");
            var name = request.Params.Get("attrName");
            // value is not validated, so a null or empty value is passed through unchanged. Only
            // terminalId and attrName are required.
            var value = request.Params.Get("value");

            if (string.IsNullOrWhiteSpace(did) || string.IsNullOrWhiteSpace(name))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId and attrName can not be null";

                this.ResponseWrite(rc);
                return;
            }

            try
            {
                var service = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                var allowModified = false;
                // Resolves the device id and attribute name to a player id. The out flag reporting
                // whether modification is allowed is passed on to SetTerminalAttribute unchanged.
                var playerId = service.GetPlayerId(did, name, out allowModified);
                // This early return writes the response itself and returns before the final
                // ResponseWrite, so each request is answered exactly once.
                if (string.IsNullOrWhiteSpace(playerId))
                {
                    rc.ErrorCode = "-1";
                    rc.ErrorMsg = this.Translate("terminaldoesntexist");
                    this.ResponseWrite(rc);
                    return;
                }

                var ret = service.SetTerminalAttribute(allowModified, playerId, name, value);
                rc.ErrorCode = ret ? "0" : "-1";

                if (!ret)
                    rc.ErrorMsg = this.Translate("updatefailed");
            }
            catch (Exception exp)
            {
                nlog.Error("PlayerAPI_SetTerminalAttribute ==> " + exp.ToString());
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 通过tcp与终端交互
        /// </summary>
        /// <param name="transitType">传递类型</param>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void DoSocket(int transitType, HttpRequest request, HttpResponse response)
        {
            // ErrorCode starts at "0", so transit types that no case of the final switch handles
            // answer success once the exchange completes without an exception.
            var rc = new ResponseCode();

            rc.ErrorCode = "0";

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var deviceId = request.Params.Get("deviceId");
            // This handler reads deviceId, while the other handlers read terminalId. A missing
            // value answers code 800.
            if (string.IsNullOrEmpty(deviceId))
            {
                rc.ErrorCode = "800";
                rc.ErrorMsg = "deviceId can not be null ";
                this.ResponseWrite(rc);
                return;
            }
            try
            {
                var reqModel = new TransitRequestModel();
                reqModel.To = deviceId;
                reqModel.TransitType = transitType;
                // The request expires after 60 seconds, with Flag 0 and empty Content unless the
                // transit type adds content below.
                reqModel.ExpiredSeconds = 60;
                reqModel.Flag = 0;
                reqModel.Content = string.Empty;

                switch (transitType)
                {
                    //截图
                    case 101:
                        break;

                    //调节左右信号源的音量
                    case 501:
                        // Builds "left|right" from two parameters. Example: left=30 and right=40
                        // give "30|40". A missing parameter contributes an empty string, because
                        // concatenating null yields nothing.
                        reqModel.Content = request.Params.Get("left") + "|" + request.Params.Get("right");
                        break;

                    default:
                        break;
                }

                var buffer = MessageHelper.Pack((int)MessageType.TransitRequest, reqModel);
                // WebConfiguration.Timeout is in seconds and is converted to milliseconds for both
                // the send and the receive timeout.
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                // Adress must be a literal IP address. IPAddress.Parse throws on a host name, and
                // the catch answers 801.
                var ep = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ep);
                TCPSafeOperator.Send(socket, buffer);
                var keep = true;
                TransitResponseModel resp = null;
                // Each frame is a 4-byte big-endian type, a 4-byte big-endian length and that many
                // payload bytes. The loop reads another frame only after the types marked as
                // connecting or QueryDeviceList. Any other type, including an unlisted one, ends
                // it after one frame.
                while (keep)//接收数据，保持连接
                {
                    keep = false;
                    buffer = TCPSafeOperator.Receive(socket, 4);
                    // NetworkToHostOrder converts the big-endian header. Example: bytes 00 00 00
                    // 10 read by BitConverter on a little-endian host give 0x10000000, which
                    // becomes 16 after conversion.
                    var hostOrder = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
                    buffer = TCPSafeOperator.Receive(socket, 4);
                    var bufferLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
                    buffer = null;
                    // A zero or negative length leaves buffer null, so no payload read is
                    // attempted.
                    if (0 < bufferLen)
                    {
                        buffer = TCPSafeOperator.Receive(socket, bufferLen);
                    }

                    switch (hostOrder)
                    {
                        case 0:
                        case 2:
                        case 3:
                        case 4://success,failed,offline,notsupport
                            break;
                        case 5://连接中
                        case (int)MessageType.QueryDeviceList:
                            keep = true;
                            break;
                        case (int)MessageType.TransitResponse:
                            // resp is set only by a TransitResponse frame. If the loop ends on any
                            // other frame, resp stays null.
                            resp = MessageHelper.Unpack<TransitResponseModel>(buffer);
                            break;
                    }
                }

                // The disconnect message is sent after the reply has been read, before the result
                // is interpreted.
                socket.Send(MessageHelper.Pack((int)MessageType.ClientDisconnect));

                // Flag 1 in the response maps to "0", and anything else maps to "802". The volume
                // cases also return the response Content as Data. A screenshot hands the whole
                // response to DoScreenShot, which fills rc itself.
                switch (transitType)
                {
                    case 101:
                        this.DoScreenShot(resp, request, response, rc);
                        break;

                    case 204://press menu
                    case 205://press enter
                    case (int)MessageType.Shutdown:
                    case (int)MessageType.Restart:
                    case (int)MessageType.Stop:
                    case (int)MessageType.Play:
                    case (int)MessageType.Pause:
                        rc.ErrorCode = resp.Flag == 1 ?  "0" : "802";
                        rc.ErrorMsg = resp.Flag == 1 ? "" : "message transit failed"; 
                        break;
                    case 212://sound increase
                    case (int)MessageType.GetVolume:
                    case (int)MessageType.SetVolume:
                        rc.ErrorCode = resp.Flag == 1 ? "0" : "802";
                        rc.ErrorMsg = resp.Flag == 1 ? "" : "message transit failed"; 
                        rc.Data = resp.Content;
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Connection, send, receive and unpacking errors all end here with code 801.
                nlog.Error(ex);
                rc.ErrorCode = "801";
                rc.ErrorMsg = "message transit exception"; 
            }
            finally
            {
                // The socket is closed on every path that entered the try.
                socket.Close();
            }


            this.ResponseWrite(rc);
        }

        /// <summary>
        /// Decodes the returned bytes as an image and caches it under a fresh GUID, which becomes
        /// rc.Data. The client passes that GUID as imageId to getimage. Empty data answers 804, and
        /// a decode failure answers 803.
        /// </summary>
        private void DoScreenShot(TransitResponseModel resp, HttpRequest request, HttpResponse response, ResponseCode rc)
        { 
            try
            {
                if (resp.Data == null || resp.Data.Length == 0)
                {
                    rc.ErrorCode = "804";
                    rc.ErrorMsg = "no image data";
                    return;
                }

                // Image.FromStream requires its source stream to stay open for the life of the
                // Image, so ms is not disposed here.
                var ms = new MemoryStream(resp.Data);
                var image = Image.FromStream(ms);
                var imageName = Guid.NewGuid().ToString();
                // The entry expires two minutes after being added, with no sliding renewal. Low
                // priority lets the cache evict it earlier under memory pressure, which leaves
                // getimage with a 404.
                HttpContext.Current.Cache.Add(imageName, image, null, DateTime.Now.AddMinutes(2), Cache.NoSlidingExpiration, CacheItemPriority.Low, null);

                rc.Data = imageName;
                rc.ErrorCode = "0";
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rc.ErrorCode = "803";
                rc.ErrorMsg = "image save exception"; 
            }
 
        }

        /// <summary>
        /// 开机
        /// </summary>
        /// <param name="request">http请求</param>
        /// <param name="response">http响应</param>
        private void DoStartup(HttpRequest request, HttpResponse response)
        {
            // Wakes a terminal by sending the server a Startup message built from the terminal's
            // stored MAC and IP attributes, not a transit request to the device.
            var rc = new ResponseCode();

            var deviceId = request.Params.Get("terminalId");

            if (string.IsNullOrWhiteSpace(deviceId))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminalId can not be null";

                this.ResponseWrite(rc);
                return;
            }

            // The service is resolved by its name string here, unlike the type-based lookups in
            // the other handlers.
            var service = ServiceManager.GetByName("PlayerService") as PlayerService;
            var model = service.FindByDeviceId(deviceId);

            if (model == null)
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminal does not exist";
                this.ResponseWrite(rc);
                return;
            }

            // The MAC attribute is required. Without it the request answers "-1" before any
            // connection is opened.
            var mac = model.GetAttributeValueByName("MAC");
            if (string.IsNullOrWhiteSpace(mac))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminal did not report the mac address";
                this.ResponseWrite(rc);
                return;
            }

            // At least one of the two IP attributes must be present.
            var ip = model.GetAttributeValueByName("ip");
            var pip = model.GetAttributeValueByName("player_local_ip");
            if (string.IsNullOrWhiteSpace(ip) && string.IsNullOrWhiteSpace(pip))
            {
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "terminal did not report the ip address, or the network is too complex to obtain the ip address";
                this.ResponseWrite(rc);
                return;
            }

            // player_local_ip takes precedence over ip when both are present. Example: ip "a" and
            // player_local_ip "b" send "b".
            if (!string.IsNullOrWhiteSpace(pip))
            {
                ip = pip;
            }

            // The fields are joined with '$' in a fixed order. Example: MAC "m", device "d1", name
            // "Hall" and ip "b" give "m$d1$Hall$b".
            var content = string.Format("{0}${1}${2}${3}", mac, deviceId, model.Name, ip);

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var buffer = MessageHelper.Pack((int)MessageType.Startup, content);
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                var ep = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ep);
                TCPSafeOperator.Send(socket, buffer);

                // Uses the same frame loop as DoSocket, but the StartupResponse payload is read
                // and discarded.
                var keep = true;
                while (keep)
                {
                    keep = false;
                    buffer = TCPSafeOperator.Receive(socket, 4);
                    var hostOrder = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
                    buffer = TCPSafeOperator.Receive(socket, 4);
                    var bufferLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
                    buffer = null;
                    if (0 < bufferLen)
                    {
                        buffer = TCPSafeOperator.Receive(socket, bufferLen);
                    }

                    switch (hostOrder)
                    {
                        case 0:
                        case 2:
                        case 3:
                        case 4://success,failed,offline,notsupport
                            break;
                        case 5://连接中
                        case (int)MessageType.QueryDeviceList:
                            keep = true;
                            break;
                        case (int)MessageType.StartupResponse:
                            break;
                    }
                }

                socket.Send(MessageHelper.Pack((int)MessageType.ClientDisconnect));
                // Success is reported once the loop ends without an exception, whichever frame
                // type ended it.
                rc.ErrorCode = "0";
            }
            catch (Exception exp)
            {
                nlog.Error("PlayerAPI_DoStartup ==> " + exp.ToString());
                rc.ErrorCode = "-1";
                rc.ErrorMsg = "operation was failed";
            }
            finally
            {
                // Shutdown is called only on a connected socket, because it throws on one that
                // never connected.
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }

                socket.Close();
            }

            this.ResponseWrite(rc);
        }

        /// <summary>
        /// 通过tcp与终端交互  提供外部接口使用
        /// </summary>
        /// <param name="deviceId">终端id</param>
        /// <param name="transitType">传递类型</param>
        /// <param name="content">内容</param>
        /// <returns>是否成功</returns>
        public bool SendDoSocket(string deviceId, int transitType, string content = "")
        {
            // Public counterpart of DoSocket for other callers. It runs the same exchange and
            // returns true only when the TransitResponse Content parses as the boolean true, in
            // any letter case. Every other outcome returns false: a missing response or content,
            // text that is not a boolean, or any exception.
            bool isSuccess = false;
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var created = deviceId;
            try
            {
                var reqModel = new TransitRequestModel();
                reqModel.To = created;
                reqModel.TransitType = transitType;
                reqModel.ExpiredSeconds = 60;
                // Blank content is not assigned, so Content keeps whatever TransitRequestModel
                // initializes it to. Unlike DoSocket, Flag is not set here.
                if (!string.IsNullOrWhiteSpace(content))
                {
                    reqModel.Content = content;
                }

                var buffer = MessageHelper.Pack((int)MessageType.TransitRequest, reqModel);
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout * 1000;
                var ep = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(ep);
                TCPSafeOperator.Send(socket, buffer);
                var keep = true;
                TransitResponseModel resp = null;
                while (keep)//接收数据，保持连接
                {
                    keep = false;
                    buffer = TCPSafeOperator.Receive(socket, 4);
                    var hostOrder = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
                    buffer = TCPSafeOperator.Receive(socket, 4);
                    var bufferLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
                    buffer = null;
                    if (0 < bufferLen)
                    {
                        buffer = TCPSafeOperator.Receive(socket, bufferLen);
                    }

                    switch (hostOrder)
                    {
                        case 0:
                        case 2:
                        case 3:
                        case 4://success,failed,offline,notsupport
                            break;
                        case 5://连接中
                        case (int)MessageType.QueryDeviceList:
                            keep = true;
                            break;
                        case (int)MessageType.TransitResponse:
                            resp = MessageHelper.Unpack<TransitResponseModel>(buffer);
                            break;
                    }
                }

                // bool.TryParse leaves isSuccess false when Content is null or not "true"/"false".
                bool.TryParse(resp.Content, out isSuccess);

                socket.Send(MessageHelper.Pack((int)MessageType.ClientDisconnect));
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            finally
            {
                // Closing in finally releases the socket whether the exchange succeeded or threw.
                socket.Close();
            }

            return isSuccess;
        }
    }
}
