/*
 * Answers group-page requests by reading the "action" parameter and running one of four handlers:
 * load the group tree, add, delete or modify a group. Each handler fills a ResponseModel and sends
 * it with ResponseWrite, using First as the success flag, Second as the payload and Fourth as the
 * error text. Only requests whose session holds a UserModel are processed. GetChildren builds the
 * tree recursively from the root, whose parent id is the empty string. Accounts listed in
 * SystemUserConfiguration see every group, while other users see only the groups returned by
 * FindGroup and those groups' subtrees.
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
    /// Handles end user initiated actions for the ComputerGroup page.
    /// </summary>
    public class GroupResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        public string ID
        {
            get { return "group"; }
        }

        public void Process()
        {
            HttpRequest request = System.Web.HttpContext.Current.Request;
            HttpResponse response = System.Web.HttpContext.Current.Response;
            string action = request.Params.Get("action");
            // A request with no UserModel in the session gets no response body, and the same is
            // true of any action value the switch does not match.
            if (!(HttpContext.Current.Session["USER"] is UserModel))
                return;


            switch (action)
            {

                case "loadTree":
                    LoadTree(request, response);
                    break;
                case "add":
                    Add(request, response);
                    break;
                case "delete":
                    Delete(request, response);
                    break;
                case "modify":
                    Modify(request, response);
                    break;
            }
        }

        #endregion

        private void LoadTree(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            model.First=true;
            List<GroupModel> groupIds = new List<GroupModel>();

            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            // The userId request parameter is used only when the session holds no UserModel. If
            // neither source yields a user, the root node is sent with no Children.
            if (user == null)
            {
                string userId = request.Params.Get("userId");
                if (!string.IsNullOrEmpty(userId))
                {
                    user = service.FindById(userId);
                }
            }

            // The root "/" is a synthetic node with empty Id and ParentId, and its children are
            // fetched with the empty string as the parent id.
            GroupTreeNodeModel nodeModel = new GroupTreeNodeModel();
            nodeModel.Name = "/";
            nodeModel.Id = "";
            nodeModel.ParentId = "";

            //判断用户是否属于某个群组
            if (user != null)
            {
                // System accounts get the whole tree, so ownAll is true and ownGroups is null.
                // Other users are limited to the groups found for their id.
                if (SystemUserConfiguration.HasAccount( user.Account))
                {
                    nodeModel.Children = GetChildren(string.Empty, true, null);
                }
                else
                {
                    groupIds = service.FindGroup(user.Id);
                    nodeModel.Children = GetChildren(string.Empty, false, groupIds);
                }
              
            }

            model.Second=(nodeModel );


      
            ResponseWrite(model, false);
        }

        /// <summary>
        /// Returns the child nodes of nodeId. With ownAll set, every descendant is copied. Without
        /// it, an owned group is added together with its full subtree, while an unowned group is
        /// left out but searched, and any owned groups below it are raised to this level. For
        /// example, if the root holds A, A holds B, and the user owns only B, then B appears
        /// directly under "/" while keeping ParentId equal to A's id.
        /// </summary>
        private List<GroupTreeNodeModel> GetChildren(string nodeId, bool ownAll, List<GroupModel> ownGroups)
        {
            List<GroupTreeNodeModel> models = new List<GroupTreeNodeModel>();

            GroupService groupService = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

            //已包含
            List<GroupModel> childrenGroups = groupService.GetChildrenByParentId(nodeId); 
            foreach (GroupModel g in childrenGroups)
            {
                // The ownGroups list is iterated only in this branch, so the null passed for
                // system accounts is never read.
                if (!ownAll)
                {

                    // Ownership is found by a linear comparison of Ids, so the work grows with the
                    // number of owned groups times the number of groups visited.
                    bool contain = false;
                    //判断自己负责的节点
                    foreach (GroupModel gp in ownGroups)
                    {
                        if (g.Id == gp.Id)
                        {
                            contain = true;
                            break;
                        }
                    }
                    if (contain)
                    {
                        GroupTreeNodeModel item = new GroupTreeNodeModel();
                        item.Id = g.Id;
                        item.ParentId = g.ParentId;
                        item.Code = g.Code;
                        item.Name = g.Name;
                        item.Desc = g.Desc;
                        item.Remark = g.Remark;

                        models.Add(item);
                        // Owning a group grants its entire subtree, so the recursion switches to
                        // ownAll true.
                        item.Children = GetChildren(item.Id, true, ownGroups);
                    }
                    else
                    {
                        // The group itself is hidden, but its owned descendants are lifted into
                        // the current list.
                        List<GroupTreeNodeModel> m = GetChildren(g.Id, false, ownGroups);
                        if (m.Count > 0)
                            models.AddRange(m);
                    }

                }
                else
                {
                    GroupTreeNodeModel item = new GroupTreeNodeModel();
                    item.Id = g.Id;
                    item.ParentId = g.ParentId;
                    item.Code = g.Code;
                    item.Name = g.Name;
                    item.Desc = g.Desc;
                    item.Remark = g.Remark;

                    models.Add(item);
                    item.Children = GetChildren(item.Id, true, ownGroups);
                }

            }

            return models;
        }

        /// <summary>
        /// Reads the group from the JSON in the "data" parameter. The group is refused if IsExist
        /// finds the same name under the same ParentId. Any exception, such as from malformed JSON,
        /// is reported as First false with the exception message.
        /// </summary>
        private void Add(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");

            ResponseModel model = new ResponseModel();

            try
            {

                GroupModel group = JsonHelper.DeserializeObject<GroupModel>(data);
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                if (!service.IsExist(group.ParentId, group.Name))
                {
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    string id = "";
                    // System accounts add the group without a user id, while other users pass
                    // their own id to Add.
                    if (SystemUserConfiguration.HasAccount(user.Account))
                        id = service.Add(group);
                    else
                        id = service.Add(group, user.Id);

                    // The group is re-read by the returned id so that the response carries the
                    // stored record. If nothing is found, the response reports the id as not
                    // existing.
                    group = service.FindByID(id);
                    if (group != null)
                    {
                        model.First = (true);
                        model.Second = (group);
                        // The log entry combines a translated action label with the group name,
                        // the client IP, the current time and the acting user.
                        service.AddActionLog(new ActionLogModel() { Actions = Translate("Add Group") + ": " + group.Name, Ip = RendaDex.Media.Web.BehindCode.Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "groupLog", Account = user.Account, UserName = user.Name });
                    }
                    else
                    {
                        model.First = (false);
                        model.Fourth = (id + " not exists");
                    }
                }
                else
                {
                    model.First = (false);
                    model.Fourth = ("The same group of sub group name cannot be the same");
                }

            }
            catch (Exception ex)
            {
                model.First = (false);
                model.Fourth = (ex.Message);
            }

            ResponseWrite(model, false);
        }

        private void Delete(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel model = new ResponseModel();
            // First stays false unless the recursive delete reports success.
            model.First = (false);
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                
                // The name is read before deleting because the record is gone afterwards and the
                // log needs it. If the lookup throws, the empty catch leaves First false and no
                // log is written.
                string gname=service.FindByID(id).Name;
                bool b = Delete(id);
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

        /// <summary>
        /// Deletes depth-first, removing every child subtree before the group itself. The results
        /// of the child deletions are ignored, and only the result of the final service.Delete is
        /// returned. Any exception returns false, even if some descendants were already removed.
        /// </summary>
        private bool Delete(string id)
        {
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;

                // The child count is checked first, so a leaf group never fetches its child list.
                int count = service.GetChildrenCount(id);

                if (count > 0)
                {
                    List<GroupModel> childrenGroups = service.GetChildrenByParentId(id);

                    foreach (GroupModel childGroup in childrenGroups)
                    {
                        Delete(childGroup.Id);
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
            string data = request.Params.Get("data");
            ResponseModel model = new ResponseModel();

            try
            {
                GroupModel group = JsonHelper.DeserializeObject<GroupModel>(data);
                // An empty ParentId is stored as null for a top-level group.
                group.ParentId = group.ParentId == string.Empty ? null : group.ParentId;
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;

              


                bool isChangeName= service.FindByID(group.Id).Name != group.Name;
                // The duplicate check uses the empty string for a top-level group, which is the
                // same form Add and the tree use for the root.
                string parentid = group.ParentId == null ? "" : group.ParentId;
                // The duplicate check runs only when the name changes, so re-saving a group under
                // its current name does not collide with itself. For example, renaming "Lab" to
                // "Lab" skips IsExist, while renaming it to "Office" next to an existing sibling
                // "Office" is refused.
                if (isChangeName && service.IsExist(parentid, group.Name))
                {
                    model.First = (false);
                    model.Fourth = ("The same group of sub group name cannot be the same");

                }
                else
                {
                    // A log entry is written only when Modify returns true.
                    bool b = service.Modify(group);
                    model.First = (b);
                    if (b)
                    {
                        service.AddActionLog(new ActionLogModel() { Actions = Translate("Modify Group") + ": " + group.Name, Ip = RendaDex.Media.Web.BehindCode.Utility.ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "groupLog", Account = user.Account, UserName = user.Name });
                    }


                }
            }
            catch (Exception ex)
            {
                // Exceptions, including from an id with no stored group, are reported as First
                // false with the exception message.
                model.First = (false);
                model.Fourth = (ex.Message);
            }


            ResponseWrite(model, false);

        }



    }

}
