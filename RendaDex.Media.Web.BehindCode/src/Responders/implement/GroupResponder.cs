/*
 * Handles group-management requests. Process reads the "action" parameter, checks the permission
 * for that action, and then loads the group tree or adds, deletes (recursively) or modifies a
 * group. Every handler fills a ResponseModel, using First for success, Second for the payload and
 * Fourth for an error message, and sends it through ResponseWrite. The tree and add paths treat
 * accounts known to SystemUserConfiguration differently: they see or create groups with no
 * restriction, while other users are limited to the groups granted to them. The current user comes
 * from the "USER" session entry, and a successful add, delete or modify writes a "groupLog" action
 * log.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Web.BehindCode.Models;
using NLog;
using RendaDex.Media.Web.BehindCode.Utility;


namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class GroupResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Identifier that this responder reports through IResponder.
        /// </summary>
        public string ID
        {
            get
            {
                return "group";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");
            // A missing or unknown action falls through to default, and nothing is written to the
            // response.
            switch (action)
            {
                case "loadTree":
                    // Each action runs only when CheckPermission returns true for its key. Loading
                    // the tree uses the shared CommonPermission, while the write actions use
                    // group-specific keys.
                    if (CheckPermission(CommonPermission, true))
                        LoadTree(request, response);
                    break;
                case "add":
                    if (CheckPermission("GroupManagement_AddGroup", true))
                        Add(request, response);
                    break;
                case "delete":
                    if (CheckPermission("GroupManagement_DeleteGroup", true))
                        Delete(request, response);
                    break;
                case "modify":
                    if (CheckPermission("GroupManagement_ModifyGroup", true))
                        Modify(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 加载组树
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void LoadTree(HttpRequest request, HttpResponse response)
        {
            // First is set to true before any lookup. If no user is resolved, the client still
            // gets success with a childless root.
            var result = new ResponseModel();
            result.First = true;
            List<GroupModel> ownGroups = new List<GroupModel>(); //权限群组
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            UserService userService = ServiceManager.GetByType(typeof(UserService)) as UserService;
            if (user == null)
            {
                //移动终端认证
                string userId = request.Params.Get("userId");
                // If neither the session nor a userId parameter gives a user, user stays null and
                // the root is returned without children.
                if (!string.IsNullOrEmpty(userId))
                {
                    user = userService.FindById(userId);
                }
            }
            // The root node is synthetic: it has Name "/" and an empty Id and ParentId. Its
            // children are requested with an empty parent id.
            GroupTreeNodeModel root = new GroupTreeNodeModel();
            root.Name = "/";
            root.Id = "";
            root.ParentId = "";

            if (user != null)
            {
                //对超级用户（pgmadm、webadm）的区分
                if (SystemUserConfiguration.HasAccount(user.Account))
                {
                    root.Children = GetChildren(String.Empty, true, null);
                }
                else
                {
                    // An ordinary user's granted groups are loaded once and passed down the whole
                    // recursion, so GetChildren never queries permissions again.
                    ownGroups = userService.FindGroup(user.Id);//查找权限
                    root.Children = GetChildren(String.Empty, false, ownGroups);
                }
            }
            result.Second = root;
            ResponseWrite(result);
        }
        /// <summary>
        /// 获取组树下所有节点组的JSON字符,形如[{"id:"1","parentId":"0","name":"北京","desc":"",remark:""},{"id:"2","parentId":"0","name":"天津","desc":"",remark:""}]
        /// </summary>
        /// <param name="nodeId">父组ID</param>
        /// <returns></returns>
        private List<GroupTreeNodeModel> GetChildren(string nodeId, bool ownAll, List<GroupModel> ownGroups)
        {

            // Builds the tree depth-first with one GetChildrenByParentId query per visited group.
            // When ownAll is false, a group that is not granted is left out, but its descendants
            // are still searched and any granted ones are lifted to this level. Once a granted
            // group is found, the recursion switches ownAll to true, so its whole subtree is
            // included. Example: A (not granted) > B (granted) > C (not granted) returns [B] at
            // the top, with C under B.
            List<GroupTreeNodeModel> children = new List<GroupTreeNodeModel>();
            GroupService groupService = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            //获取指定父节点下的所有子节点
            List<GroupModel> childs = groupService.GetChildrenByParentId(nodeId);

            foreach (GroupModel child in childs)
            {
                if (!ownAll) //非超级用户
                {
                    bool have = false;

                    // Linear scan that matches on Id only. The cost is the number of children
                    // times the number of granted groups at each level.
                    foreach (GroupModel ownGroup in ownGroups)
                    {
                        if (child.Id == ownGroup.Id)
                        {
                            have = true;
                            break;
                        }
                    }

                    if (have)//如果被授权
                    {
                        //添加此节点
                        GroupTreeNodeModel node = new GroupTreeNodeModel();
                        node.Id = child.Id;
                        node.ParentId = child.ParentId;
                        node.Code = child.Code;
                        node.Name = child.Name;
                        node.Desc = child.Desc;
                        node.Remark = child.Remark;
                        // The node is added before its Children are filled. This works because the
                        // list holds the node reference, which the recursive call then completes.
                        children.Add(node);

                        //递归
                        node.Children = GetChildren(node.Id, true, ownGroups);
                    }
                    else //没有授权
                    {
                        //不添加此节点，并递归
                        List<GroupTreeNodeModel> childList = GetChildren(child.Id, false, ownGroups);
                        // Empty results from a subtree with no grants add nothing, so the branches
                        // that are not granted disappear completely.
                        if (childList.Count > 0)
                            children.AddRange(childList);
                    }
                }
                else //超级用户
                {
                    //添加此节点
                    GroupTreeNodeModel node = new GroupTreeNodeModel();
                    node.Id = child.Id;
                    node.ParentId = child.ParentId;
                    node.Code = child.Code;
                    node.Name = child.Name;
                    node.Desc = child.Desc;
                    node.Remark = child.Remark;
                    children.Add(node);

                    //递归
                    node.Children = GetChildren(node.Id, true, ownGroups);
                }
            }
            return children;
        }

        /// <summary>
        /// 增加群组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Add(HttpRequest request, HttpResponse response)
        {
            // "data" is a JSON-serialized GroupModel. A deserialization or service failure lands
            // in the catch, which returns the exception message in Fourth.
            var data = request.Params.Get("data");
            var result = new ResponseModel();
            try
            {
                GroupModel group = JsonHelper.DeserializeObject<GroupModel>(data);
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

                //不存在才添加
                if (!service.IsExist(group.ParentId, group.Name))
                {
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    String groupId = "";

                    //如果是超级用户(如：pgmadm，webadm)
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        // System accounts call Add(group). Other users call Add(group, user.Id),
                        // which passes the creator's id along with the group.
                        groupId = service.Add(group);
                    }
                    else //普通用户
                    {
                        groupId = service.Add(group, user.Id);
                    }

                    //将Id反馈到客户端
                    group = service.FindByID(groupId);
                    if (null != group)
                    {
                        result.First = true;
                        result.Second = group;
                        //写入操作日志
                        service.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("Add Group") + ": " + group.Name,
                            Ip = Utility.ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "groupLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                    else
                    {
                        result.First = false;
                        result.Fourth = groupId + " not exists";
                    }
                }
                else //已存在
                {
                    result.First = false;
                    result.Fourth = "The same group of sub group name cannot be the same";
                }
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }
        /// <summary>
        /// 删除群组
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void Delete(HttpRequest request, HttpResponse response)
        {
            var id = request.Params.Get("id");
            var result = new ResponseModel();
            // First is preset to false. Any exception is swallowed by the empty catch, so the
            // client sees failure with no message.
            result.First = false;
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // The name is read before deletion because the record is gone afterwards and the
                // log entry needs it. An unknown id throws here, and the request fails.
                String groupName = service.FindByID(id).Name;

                //删除所有的子组
                bool resultFlage = Delete(id);
                result.First = resultFlage;
                if (resultFlage)
                {
                    //写入操作日志
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = Translate("Delete Group") + ": " + groupName,
                        Ip = Utility.ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "groupLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }
            catch
            {
            }
            ResponseWrite(result);
        }

        /// <summary>
        /// 删除群组(递归删除)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool Delete(string id)
        {
            // Deletes post-order: every descendant is removed before its parent. Results of the
            // child deletions are ignored, and only the parent's service.Delete result is
            // returned. Any exception in this call or deeper makes it return false.
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                int childCount = service.GetChildrenCount(id);
                // The child count is checked first so that leaf groups skip fetching an empty
                // child list.
                if (childCount > 0)
                {
                    List<GroupModel> childs = service.GetChildrenByParentId(id);
                    foreach (GroupModel child in childs)
                    {
                        Delete(child.Id);
                    }
                }
                return service.Delete(id);

            }
            catch
            {
                return false;
            }

        }

        private void Modify(HttpRequest request, HttpResponse response)
        {
            var data = request.Params.Get("data");
            var result = new ResponseModel();
            try
            {
                GroupModel group = JsonHelper.DeserializeObject<GroupModel>(data);
                // An empty ParentId is stored as null. The next lines map null back to "" for the
                // sibling check, so top-level groups are compared under an empty parent id.
                group.ParentId = group.ParentId == string.Empty ? null : group.ParentId;
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                // The posted name is compared with the stored one. The duplicate check runs only
                // on a rename, so saving a group with an unchanged name never collides with
                // itself. An unknown Id throws into the catch.
                bool isRename = service.FindByID(group.Id).Name != group.Name;//是否改名
                string parentId = group.ParentId == null ? "" : group.ParentId;
                //改名后不能跟兄弟组名称重复
                if (isRename && service.IsExist(parentId, group.Name))
                {

                    result.First = false;
                    result.Fourth = "The same group of sub group name cannot be the same";
                }
                else
                {
                    bool resultFlage = service.Modify(group);
                    //写回客户端
                    result.First = resultFlage;
                    if (resultFlage)
                    {
                        //写入操作日志
                        service.AddActionLog(new ActionLogModel()
                        {
                            Actions = Translate("Modify Group") + ": " + group.Name,
                            Ip = Utility.ClientTool.GetIpAddress(),
                            Time = DateTime.Now,
                            Type = "groupLog",
                            Account = user.Account,
                            UserName = user.Name
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            ResponseWrite(result);
        }
    }
}
