/*
 * Answers group-tree requests from the page. Process reads the "action" and "groupId" parameters
 * and dispatches to loading tree children, or to adding, deleting or modifying a group. Each
 * handler gets GroupService from ServiceManager and fills a ResponseModel, in which First holds
 * success, Second the payload and Fourth an error message. It then passes that model to
 * ResponseWrite. A successful add, delete or modify also records a "groupLog" action log entry
 * with the session user's account, name and client IP address.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.File;
using RendaDex.Media.Web.BehindCode.Models;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Constant;
using RendaDex.Media.Net.Manager;
using RendaDex.Media.Serialization;
using RendaDex.Media.Queue.Helper.Proxy;
using RendaDex.Media.Model.WebService;
using RendaDex.Media.Serialization.Formatters.Soap;
using System.Text.RegularExpressions;
using RendaDex.Media.Service;
using Ext4;


namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// Handles end user initiated actions for the ComputerManage page.
    /// </summary>
    public class GroupManageResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID  
        {
            get { return "GroupResponder"; }
        }

        public void Process()
        {
            HttpRequest request = System.Web.HttpContext.Current.Request;
            HttpResponse response = System.Web.HttpContext.Current.Response;
            string action = request.Params.Get("action");
            string nodeId = request.Params.Get("groupId");

            // An action that matches none of the cases falls through and writes no response at
            // all.
            switch (action)
            {

                case "loadTree":
                    LoadTree(nodeId);
                    break;
                case "addGroup":
                    AddGroup(request, response);
                    break;
                case "deleteGroup":
                    DeleteGroup(request, response);
                    break;
                case "modifyGroup":
                    Modify(request, response);
                    break;
            }
        }

        #endregion
        //加载节点
        private void LoadTree(string nodeId)
        {
            ResponseModel model = new ResponseModel();
            model.First = true;
            model.Second = GetChildren(nodeId);
            ResponseWrite(model, false);

        }

        private List<GroupTreeNodeModel> GetChildren(string nodeId)
        {     
            List<GroupTreeNodeModel> models = new List<GroupTreeNodeModel>();

            GroupService groupService = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

            // The client sends "root" for the tree's top node, and it becomes an empty string so
            // the service is asked for groups under the empty parent id.
            if ("root".Equals(nodeId))
            {
                nodeId = string.Empty;
            }

            //已包含
            List<GroupModel> childrenGroups = groupService.GetChildrenByParentId(nodeId);
            // Each group becomes an unchecked tree node, with Text and Name both set to the group
            // name.
            foreach (GroupModel g in childrenGroups)
            {
                GroupTreeNodeModel item = new GroupTreeNodeModel();
                item.Id = g.Id;
                item.ParentId = g.ParentId;
                item.Text = g.Name;
                item.Checked = false;
                item.Code = g.Code;
                item.Name = g.Name;
                item.Desc = g.Desc;
                item.Remark = g.Remark;

                models.Add(item);
            }

            return models;
        }

        //添加群组
        private void AddGroup(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");

            ResponseModel model = new ResponseModel();

            try
            {

                GroupModel group = JsonHelper.DeserializeObject<GroupModel>(data);
                // A parent of "root" is stored as null, which places the new group at the top
                // level.
                if ("root".Equals(group.ParentId))
                {
                    group.ParentId = null;
                }

                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;


                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                string id = "";

                // Accounts known to SystemUserConfiguration add the group with no user attached.
                // Every other user's own Id is also passed to service.Add.
                if (SystemUserConfiguration.HasAccount(user.Account))
                    id = service.Add(group);
                else
                    id = service.Add(group, user.Id);


                // The group is read back by the id the service returned, so the response carries
                // what FindByID gives. If the lookup finds nothing, Fourth reports that id as not
                // existing.
                group = service.FindByID(id);
                if (group != null)
                {
                    model.First = (true);
                    model.Second=(group);
                    service.AddActionLog(new ActionLogModel() { Actions = Translate("Add Group") + ": " + group.Name, Ip = RendaDex.Media.Web.BehindCode.Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "groupLog", Account = user.Account, UserName = user.Name });

                }
                else
                {
                    model.First = (false);
                    model.Fourth=(id + " not exists");

                }

            }
            catch (Exception ex)
            {
                // Any exception, including a malformed JSON body, answers with First false and the
                // exception message in Fourth.
                model.First = (false);
                model.Fourth=(ex.Message);
            }

            ResponseWrite(model, false);
        }

        //删除组
        private void DeleteGroup(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");


            ResponseModel model = new ResponseModel();
            // First starts as false, so an exception swallowed below still returns a failure
            // result.
            model.First=(false);
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

                // The name is read before deleting so that the log entry can name the group.
                string gname = service.FindByID(id).Name;
                bool b = DeleteGroup(id);
                model.First=(b);
                if (b)
                {
                    service.AddActionLog(new ActionLogModel() { Actions = Translate("Delete Group") + ": " + gname, Ip = RendaDex.Media.Web.BehindCode.Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "groupLog", Account = user.Account, UserName = user.Name });
                }

            }
            catch
            {
            }

            ResponseWrite(model, false);

        }

        //删除组
        private bool DeleteGroup(string id)
        {
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

                // Children are deleted first, recursing through every level, so a parent is
                // deleted only after its subtree has been processed. For example, with A over B
                // over C, the deletions run as C, then B, then A. The value returned reflects only
                // service.Delete for this id.
                int tempCount = service.GetChildrenCount(id);

                if (tempCount > 0)
                {
                    List<GroupModel> childrenGroups = service.GetChildrenByParentId(id);

                    foreach (GroupModel childGroup in childrenGroups)
                    {
                        DeleteGroup(childGroup.Id);
                    }
                }

                return service.Delete(id);
            }
            catch
            {
                // Any exception during counting, lookup or deletion makes this method return
                // false.
                return false;
            }

        }

        //修改群组
        private void Modify(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            // This deserialization sits outside the try, so a bad body throws out of Process
            // instead of producing a failure model.
            GroupModel group = JsonHelper.DeserializeObject<GroupModel>(data);
            // An empty parent id is stored as null, the same value AddGroup uses for top-level
            // groups.
            group.ParentId = "".Equals(group.ParentId) ? null : group.ParentId;

            GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            ResponseModel model = new ResponseModel();
            model.First=(false);
            try
            {
                bool b = service.Modify(group);
                model.First = (b);
                if (b)
                {
                    service.AddActionLog(new ActionLogModel() { Actions = Translate("Modify Group") + ": " + group.Name, Ip = RendaDex.Media.Web.BehindCode.Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "groupLog", Account = user.Account, UserName = user.Name });
                }


            }
            catch
            {
            }


            ResponseWrite(model, false);

        }



    }

}
