/*
 * Serves the "queueservergroup" requests. Process reads the action parameter, lowercases it and
 * passes the current request to one private handler. Each handler resolves QueueServerGroupService
 * from ServiceManager, does one read or write, and fills a ResponseModel: First is the success
 * flag, Second the payload and Fourth the error message. The result is always written through
 * ResponseWrite. LoadTree turns the flat group list into a nested tree under a made-up root. Add
 * and Modify check that the name is unique among siblings before saving, and record the session
 * user's name with the save.
 */
using Newtonsoft.Json;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Models;
using Queue.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// queueservergroup叫号服务器组表 接收数据响应类
    /// </summary>
    public class QueueServerGroupResponder : BaseResponder, IResponder
    
    {
        /// <summary>
        /// 接收请求的别名
        /// </summary>
        public string ID { get { return "queueservergroup"; } }

        /// <summary>
        /// 处理处理方法
        /// 实际上会在其中判断action 动态调用方法
        /// </summary>
        public void Process()
    {
        //获得请求对象 response 对象
        HttpRequest request = HttpContext.Current.Request;
        HttpResponse response = HttpContext.Current.Response;

        //获得参数 action
        string action = request.Params["action"].ToLower();

        //判断action
        switch (action)
        {
            // Matching ignores case because the action was lowercased first. An action with no
            // case here writes nothing to the response.
            case "loadtree":
                LoadTree(request, response);
                break;
            case "findall":
                FindAll(request, response);
                break;
            case "getbyid":
                GetByID(request, response);
                break;
            case "delete":
                Delete(request, response);
                break;
            case "add":
                Add(request, response);
                break;
            case "modify":
                Modify(request, response);
                break;
            }
        }


        /// <summary>
        /// Returns the whole hierarchy in one response. The root node is named "/" with empty Id
        /// and ParentId, and its children are the groups whose ParentID is the empty string.
        /// Example: groups A and C with empty ParentID and B with ParentID equal to A's ID give
        /// root children A and C, with B nested under A.
        /// </summary>
        private void LoadTree(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                // 创建serviceQueueServerGroup
                QueueServerGroupService service = ServiceManager.GetByType(typeof(QueueServerGroupService)) as QueueServerGroupService;

                //获取数据库所有数据
                List<queueservergroup> allGroup = service.FindAll();

                //创建对象
                GroupTreeNodeModel groupTreeNodeModel = new GroupTreeNodeModel();

                groupTreeNodeModel.Name = "/";
                groupTreeNodeModel.Id = "";
                groupTreeNodeModel.ParentId = "";

                // When FindAll returns null, the root keeps the default Children of
                // GroupTreeNodeModel, so the client still receives a root node.
                if (allGroup != null)
                {
                    groupTreeNodeModel.Children = GetChildren(string.Empty, allGroup);
                }

                // 设置返回对
                rm.First = true;
                rm.Second = groupTreeNodeModel;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }

            // Called after the try/catch, so a response goes out on both success and failure.
            ResponseWrite(rm,false);

        }

        /// <summary>
        /// 递归查找子节点
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="Sourcelist"></param>
        /// <returns></returns>
        List<GroupTreeNodeModel> GetChildren(string nodeId, List<queueservergroup> Sourcelist)
        {
            //创建保存节点的 list
            List<GroupTreeNodeModel> Destinationlist = new List<GroupTreeNodeModel>();

            //查询节点下的子节点
            List<queueservergroup> ChildGroup = Sourcelist.Where(g => g.ParentID == nodeId).ToList();

            // Each call filters the full source list again, so every tree level costs one pass
            // over all groups. A group whose ParentID never leads back to the empty root,
            // including one with a null ParentID, does not appear in the tree.
            foreach (var node in ChildGroup)
            {
                GroupTreeNodeModel _Node = new GroupTreeNodeModel();
                _Node.Id = node.ID;
                _Node.ParentId = node.ParentID;
                _Node.Name = node.GroupName;
                _Node.Remark = node.Remark;
                Destinationlist.Add(_Node);
                // The node is already in the list when its children are filled. The list holds the
                // node reference, so this order does not change the result.
                _Node.Children = GetChildren(_Node.Id, Sourcelist);
            }
            //返回 节点
            return Destinationlist;
        }

    /// <summary>
    /// 返回所有组
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void FindAll(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            // 创建serviceQueueServerGroup
            QueueServerGroupService service = ServiceManager.GetByType(typeof(QueueServerGroupService)) as QueueServerGroupService;

            //获取数据库所有数据
            List<queueservergroup> allGroup = service.FindAll();

            // 设置返回对
            rm.First = true;
            // The flat rows are returned as the service gives them, unlike LoadTree, which nests
            // them.
            rm.Second = allGroup;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }

        ResponseWrite(rm,false);
    }

    /// <summary>
    /// Reads the parameter named exactly ID. Whatever GetByID returns is sent as Second with First
    /// set to true.
    /// </summary>
    private void GetByID(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            // 获取id
            string id = request.Params["ID"];

            // 创建serviceQueueServerGroup
            QueueServerGroupService service = ServiceManager.GetByType(typeof(QueueServerGroupService)) as QueueServerGroupService;

            queueservergroup Data = service.GetByID(id);

            // 设置返回对
            rm.First = true;
            rm.Second = Data;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }

        ResponseWrite(rm,false);
    }

    /// <summary>
    /// 删除节点
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void Delete(HttpRequest request, HttpResponse response)
    {
        // The ID is read before the try. The delete counts as successful whenever DeleteByID does
        // not throw.
        string ID = request.Params["ID"];
        ResponseModel rm = new ResponseModel();

        try
        {
            // 创建serviceQueueServerGroup
            QueueServerGroupService service = ServiceManager.GetByType(typeof(QueueServerGroupService)) as QueueServerGroupService;

            //删除
            service.DeleteByID(ID);


            // 设置返回对
            rm.First = true;
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }

        ResponseWrite(rm,false);
    }

    /// <summary>
    /// 添加
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void Add(HttpRequest request, HttpResponse response)
    {
        string data = request.Params["data"];

        ResponseModel rm = new ResponseModel();
        try
        {
            // data must be JSON matching GroupModel. A parse failure lands in the catch and is
            // reported through Fourth.
            GroupModel groupModel = JsonHelper.DeserializeObject<GroupModel>(data);

            queueservergroup Model = new queueservergroup()
            {
                ID = groupModel.Id,
                ParentID = groupModel.ParentId,
                GroupName = groupModel.Name,
                Remark = groupModel.Remark
            };

            // 创建serviceQueueServerGroup
            QueueServerGroupService service = ServiceManager.GetByType(typeof(QueueServerGroupService)) as QueueServerGroupService;

            // Checked before Save so that two groups under the same parent cannot share a name.
            // The boolean returned by Save becomes the success flag.
            if (!service.ExistGroupName(Model))
            {
               // The saving user's name comes from the session entry USER cast to UserModel.
               rm.First = service.Save(Model, (HttpContext.Current.Session["USER"] as UserModel).Name);
            }
            else
            {
                rm.First = false;
                rm.Fourth = "The same group of sub group name cannot be the same";
            }
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        ResponseWrite(rm,false);
    }

    /// <summary>
    /// 修改
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private void Modify(HttpRequest request, HttpResponse response)
    {
        string data = request.Params["data"];

        ResponseModel rm = new ResponseModel();
        try
        {
            GroupModel groupModel = JsonHelper.DeserializeObject<GroupModel>(data);
            // 创建serviceQueueServerGroup
            QueueServerGroupService service = ServiceManager.GetByType(typeof(QueueServerGroupService)) as QueueServerGroupService;
            //更新对象

            var before = service.GetByID(groupModel.Id);

            // The uniqueness check runs only when the name actually changes, so resubmitting a
            // group under its current name does not collide with itself. If no group has this Id,
            // before is null, and the resulting exception is reported through the catch.
            var bname = before.GroupName != groupModel.Name;
            // A null ParentId becomes an empty string for the existence check only. Save below
            // still receives ParentId exactly as sent.
            var parent = groupModel.ParentId == null ? "" : groupModel.ParentId;
            if (bname && service.ExistGroupName(new queueservergroup() { ID = groupModel.Id, ParentID = parent, GroupName = groupModel.Name, Remark = groupModel.Remark }))
            {
                rm.First = false;
                rm.Fourth = "The same group of sub group name cannot be the same";
            }
            else
            {
                var modify = service.Save(new queueservergroup()
                {
                    ID = groupModel.Id,
                    ParentID = groupModel.ParentId,
                    GroupName = groupModel.Name,
                    Remark = groupModel.Remark
                }, (HttpContext.Current.Session["USER"] as UserModel).Name);

                // The boolean from Save is used directly as the flag; when it is false, Fourth is
                // left empty.
                rm.First = modify;
            }
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        ResponseWrite(rm,false);
    }
    }

}
