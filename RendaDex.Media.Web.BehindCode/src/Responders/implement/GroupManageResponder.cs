/*
 * Handles group tree requests: Process reads the action and groupId parameters, checks a
 * permission for each action, and dispatches to loading children, adding, deleting or modifying a
 * group. Each handler gets GroupService from ServiceManager and fills a ResponseModel, in which
 * First carries success, Second the payload and Fourth an error message, then sends it through
 * ResponseWrite. Successful writes also record a groupLog action log entry with the translated
 * action, the client IP, the time, and the session user's account and name.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Models;

using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class GroupManageResponder : BaseResponder, IResponder
    {
        #region IResponder Members

        public string ID
        {
            get { return "GroupResponder"; }
        }
       

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // Parameters come from Request.Params, so both query string and form values are
            // accepted; an action that matches no case writes no response at all.
            string action = request.Params.Get("action");
            string groupId = request.Params.Get("groupId");
            switch (action)
            {
                case "loadTree":
                    // Each handler runs only when CheckPermission returns true; loading uses
                    // CommonPermission, while every write action needs its own permission key.
                    if (CheckPermission(CommonPermission, true)) this.LoadTree(groupId);
                    break;
                case "addGroup":
                    if (CheckPermission("GroupManagement_AddGroup", true)) this.AddGroup(request, response);
                    break;
                case "deleteGroup":
                if (CheckPermission("GroupManagement_DeleteGroup", true)) this.DeleteGroup(request, response);
                    break;
                case "modifyGroup":
                if (CheckPermission("GroupManagement_ModifyGroup", true)) this.Modify(request, response);
                    break;
            }

           
        }

        #endregion

        #region Private function

        private void LoadTree(string nodeId)
        {
            ResponseModel result = new ResponseModel();
            // First is always true here; an empty list in Second means the node has no children.
            result.First = true;
            result.Second = this.GetChildren(nodeId);
            this.ResponseWrite(result);
        }

        /// <summary>
        /// 根据父级编码获取树下一级列表
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        private List<GroupTreeNodeModel> GetChildren(string nodeId)
        {
            List<GroupTreeNodeModel> children = new List<GroupTreeNodeModel>();
            GroupService service = ServiceManager.GetByType(
                typeof(GroupService)) as GroupService;
            // The client's "root" node id is sent to the service as an empty string to fetch
            // top-level groups; any other id is passed unchanged.
            if ("root".Equals(nodeId))
            {
                nodeId = string.Empty;
            }
            List<GroupModel> rows = service.GetChildrenByParentId(nodeId);
            foreach (GroupModel model in rows)
            {
                GroupTreeNodeModel child = new GroupTreeNodeModel();
                child.Id = model.Id;
                child.ParentId = model.ParentId;
                // Text, which the tree displays, and Name both hold the group name; Checked always
                // starts as false.
                child.Text = model.Name;
                child.Checked = false;

                child.Code = model.Code;
                child.Name = model.Name;
                child.Desc = model.Desc;
                child.Remark = model.Remark;
                children.Add(child);
            }
            return children;
        }

        private void AddGroup(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            ResponseModel result = new ResponseModel();
            try
            {
                GroupModel model = JsonHelper.DeserializeObject<GroupModel>(data);
                // A "root" parent becomes null on add, unlike GetChildren, which maps "root" to an
                // empty string when reading.
                if ("root".Equals(model.ParentId))
                {
                    model.ParentId = null;
                }
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                string id = "";
                // Accounts that SystemUserConfiguration.HasAccount reports use the Add overload
                // without a user id; all other accounts pass the session user's Id.
                if (Utility.SystemUserConfiguration.HasAccount(user.Account))
                    id = service.Add(model);
                else
                    id = service.Add(model, user.Id);
                // The new group is reloaded by the returned id so the response carries the stored
                // record. If no record is found, First is false and Fourth reads "<id> not
                // exists"; any exception thrown inside the try puts its message in Fourth instead.
                model = service.FindByID(id);
                if (null != model)
                {
                    result.First = true;
                    result.Second = model;
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = this.Translate("Add Group") + ": " + model.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "groupLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
                else
                {
                    result.First = false;
                    result.Fourth = id + " not exists";
                }
            }
            catch (Exception ex)
            {
                result.First = false;
                result.Fourth = ex.Message;
            }
            this.ResponseWrite(result);
        }

        private void DeleteGroup(HttpRequest request, HttpResponse response)
        {
            string id = request.Params.Get("id");
            ResponseModel result = new ResponseModel();
            result.First = false;
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                // The name is read before deletion because the log entry still needs it once the
                // record is gone. If FindByID yields null, reading Name throws, the empty catch
                // swallows it, and First stays false.
                string name = service.FindByID(id).Name;
                bool success = this.DeleteGroup(id);
                result.First = success;
                if (success)
                {
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = this.Translate("Delete Group") + ": " + name,
                        Ip = ClientTool.GetIpAddress(),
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
            this.ResponseWrite(result);
        }

        /// <summary>
        /// Deletes depth-first, removing every child subtree before the group itself; for a chain
        /// A→B→C it deletes C, then B, then A. The children's results are ignored, so only the top
        /// group's Delete result is returned, and any exception returns false.
        /// </summary>
        private bool DeleteGroup(string id)
        {
            try
            {
                GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
                int count = service.GetChildrenCount(id);
                if (count > 0)
                {
                    List<GroupModel> children = service.GetChildrenByParentId(id);
                    foreach (GroupModel child in children)
                    {
                        this.DeleteGroup(child.Id);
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
            // Deserialisation and the session lookup run before the try, so an exception there
            // leaves Modify without writing a ResponseModel.
            GroupModel mode =  JsonHelper.DeserializeObject<GroupModel>(data);
            // An empty ParentId becomes null; a "root" value is not translated here as it is in
            // AddGroup.
            mode.ParentId = "".Equals(mode.ParentId) ? null : mode.ParentId;
            GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            ResponseModel result = new ResponseModel();
            result.First = false;
            try
            {
                bool success = service.Modify(mode);
                result.First = success;
                if (success)
                {
                    service.AddActionLog(new ActionLogModel()
                    {
                        Actions = this.Translate("Modify Group") + ": " + mode.Name,
                        Ip = ClientTool.GetIpAddress(),
                        Time = DateTime.Now,
                        Type = "groupLog",
                        Account = user.Account,
                        UserName = user.Name
                    });
                }
            }catch
            {
                 
            }
            this.ResponseWrite(result);
             
        }
        #endregion
    }
}
