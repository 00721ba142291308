/*
 * Serves the queueservertype endpoint. Process reads the action parameter and hands the request to
 * one handler. Each handler gets QueueServerTypeService, and for some actions
 * QueueServerGroupService, from ServiceManager, runs one query or change, and writes a
 * ResponseModel. In that model, First is the success flag, Second the data, Third a total where
 * paging applies and Fourth the exception message. LoadTree is the only multi-step path:
 * GetChildren builds the group hierarchy from a flat list, and GetServerTypeChildren then hangs
 * server types under it as leaf nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RendaDex.Media.Model.Web;

using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Models;
using Queue.Helper;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public  class QueueServerTypeResponder:BaseResponder,IResponder
    {
        public string ID { get { return "queueservertype"; } }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // The action is lowercased before matching, so "FindPage" and "findpage" reach the
            // same handler. An action that matches no case falls through, and this method writes
            // no response for it.
            var action = request.Params.Get("action").ToLower();

            switch (action)
            {
                case "findpage":
                    FindPage(request, response);
                    break;
                case "findcombo":
                    FindCombo(request, response);
                    break;
                case "findall":
                    FindAll(request, response);
                    break;
                case "loadtree":
                    LoadTree(request, response);
                    break;
                case "getbywinid":
                    GetByWinID(request, response);
                    break;
                case "getbytypeid":
                    GetByTypeID(request, response);
                    break;
                case "delete":
                    Delete(request, response);
                    break;
                case "save":
                    Save(request, response);
                    break;
            }
        }

        private void FindAll(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();
           
            try
            {
                var service = ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService;
                var objs = service.FindAll();
        
                result.First = true;
                result.Second = objs;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            // ResponseWrite sits outside the try, so the same single write happens for success and
            // failure; the other handlers follow this pattern.
            ResponseWrite(result, false);
        }

        private void LoadTree(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                var groupService = ServiceManager.GetByType(typeof(QueueServerGroupService)) as QueueServerGroupService;
                var groupList = groupService.FindAll();
                var typeSerivce = ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService;
                var typeList = typeSerivce.FindAll();
                // This root has an empty Id because top-level groups are the ones whose ParentID
                // is the empty string, which is what GetChildren is first called with.
                var node = new GroupTreeNodeModel
                {
                    Text = "/",
                    Id = "",
                    ParentId = "",
                };
                if (groupList != null)
                {
                    // After this call, the tree holds the full group hierarchy but no server types
                    // yet.
                    node.Children = GetChildren(string.Empty, groupList);
                }
                if (typeList != null && typeList.Count > 0)
                {
                    var list = new List<GroupTreeNodeModel>();
                    // Here only top-level groups receive their types; deeper groups are filled by
                    // GetServerTypeChildren. For example, group A (empty ParentID), group B
                    // (ParentID A) and type T (GroupID B) give / > A > B > T, with T attached
                    // during the recursive call for A. A type whose GroupID matches no group,
                    // including an empty GroupID, is placed nowhere.
                    foreach (var item in node.Children)
                    {
                        var sublist = typeList.Where(o => o.GroupID == item.Id).ToList();
                        foreach (var o in sublist)
                        {
                            var model = new GroupTreeNodeModel
                            {
                                Id = o.TypeID,
                                ParentId = item.Id,
                                Text = o.TypeName,
                                Leaf = true
                            };
                            // Type leaves are appended after the subgroup nodes GetChildren
                            // already put there, so within a group the subgroups come first and
                            // the types after them.
                            item.Children.Add(model);
                        }
                        list.Add(item);
                        GetServerTypeChildren(typeList, item,ref list);
                    }
                    // The list holds the same top-level group objects that node.Children held, now
                    // with their types attached.
                    node.Children = list;
                }
                result.First = true;
                result.Second = node;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        }

        /// <summary>
        /// Returns a node for every group whose ParentID equals nodeId, each carrying its own
        /// subtree built by recursion. The whole hierarchy therefore comes from one flat list. A
        /// group is left out if it cannot be reached from the empty-string root through its
        /// ParentID chain.
        /// </summary>
        private List<GroupTreeNodeModel> GetChildren(string nodeId, List<queueservergroup> Sourcelist)
        {
            var rList = new List<GroupTreeNodeModel>();
            var tList = Sourcelist.Where(g => g.ParentID == nodeId).ToList();
            GroupTreeNodeModel node;
            foreach (var data in tList)
            {
                node = new GroupTreeNodeModel();
                node.Id = data.ID;
                node.ParentId = data.ParentID;
                node.Text = data.GroupName;
                node.Leaf = false;
                rList.Add(node);
                node.Children = GetChildren(node.Id, Sourcelist);
            }
            return rList;
        }

        /// <summary>
        /// Goes depth first through node's children. For each child it attaches the types whose
        /// GroupID equals that child's Id, then recurses into the child, so types reach groups at
        /// every depth below the top level.
        /// </summary>
        private void GetServerTypeChildren(List<queueservertype> serverTypeList, GroupTreeNodeModel node,ref List<GroupTreeNodeModel> list )
        {
            foreach (var item in node.Children)
            {
                var sublist = serverTypeList.Where(o => o.GroupID == item.Id).ToList();
                foreach (var o in sublist)
                {
                    var model = new GroupTreeNodeModel
                    {
                        Id = o.TypeID,
                        ParentId = item.Id,
                        Text = o.TypeName,
                        Leaf = true
                    };
                    item.Children.Add(model);
                }
                
                GetServerTypeChildren(serverTypeList,item,ref list);
            }
        }

        private void FindPage(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                // page defaults to 0 and limit defaults to 1 when absent. A non-numeric value
                // makes Convert.ToInt32 throw, and the message comes back in Fourth.
                var typeName = request.Params.Get("typeName");
                var groupID=request.Params.Get("groupID");
                var pageIndex = string.Empty;
                var pageNumber = 0;
                pageIndex = request.Params.Get("page");
                if (!string.IsNullOrEmpty(pageIndex))
                    pageNumber = Convert.ToInt32(pageIndex);

                var pageSize = 1;
                pageIndex = request.Params.Get("limit");
                if (!string.IsNullOrEmpty(pageIndex))
                    pageSize = Convert.ToInt32(pageIndex);

                var service = ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService;
                var groupService = ServiceManager.GetByType(typeof(QueueServerGroupService)) as QueueServerGroupService;
                SearchModel<queueservertype> model=null;
                // With a groupID, the search covers that group plus every ID FindAllChildren
                // returns for it; for example, children g2 and g3 of g1 give the list g2, g3, g1.
                // Without a groupID, the list is still fetched but unused, and only typeName
                // filters.
                List<string> groupIDs = groupService.FindAllChildren(groupID);
                if (!string.IsNullOrEmpty(groupID))
                {
                    groupIDs.Add(groupID);
                    model = service.FindPage(pageNumber, pageSize, typeName,groupIDs);
                }
                else
                {
                    model = service.FindPage(pageNumber, pageSize, typeName);
                }
                result.First = true;
                // Second carries the rows of the requested page; Third carries the total count
                // across all pages.
                result.Second = model.Objs;
                result.Third = model.Total;
            }
            catch(Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result,false);
        }

        private void FindCombo(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                var typeName = request.Params.Get("typeName");
              
                var service = ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService;
                SearchModel<queueservertype> model = null;
                model = service.FindCombo(typeName);
                result.First = true;
                // Each type is reduced to a value/name pair of TypeID and TypeName, and those are
                // the only fields the caller receives.
                result.Second = model.Objs.Select(o => new { value =o.TypeID, name = o.TypeName });
                result.Third = model.Total;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        }

        private void GetByWinID(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                var winID = request.Params.Get("winID");

                var service = ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService;
                var objs = service.GetByWinID(winID);
                result.First = true;
                result.Second = objs;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        }


        private void GetByTypeID(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                var typeID = request.Params.Get("typeID");

                var service = ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService;
                var obj = service.GetByTypeID(typeID);
                result.First = true;
                result.Second = obj;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        }
        private void Delete(HttpRequest request, HttpResponse response)
        {
            var ids = request.Params.Get("ids");

            var result = new ResponseModel();
            
            try
            {
                // ids must be a JSON array of type ID strings, such as ["t1","t2"]. Text that does
                // not parse throws, and the message is reported through Fourth.
                var models = JsonHelper.DeserializeObject<List<string>>(ids);
                var service = ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService;
                service.DeleteBytypeIDs(models);
                result.First = true;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        }

        private void Save(HttpRequest request, HttpResponse response)
        {
            var result = new ResponseModel();

            try
            {
                var data = request.Params.Get("data");
                var model = JsonHelper.DeserializeObject<queueservertype>(data);
                var service = ServiceManager.GetByType(typeof(QueueServerTypeService)) as QueueServerTypeService;
                // Duplicate type names are rejected before saving. This branch writes its own
                // response and returns from inside the try, so the final ResponseWrite is skipped
                // and only one response goes out.
                if (service.ExistTypeName(model))
                {
                    result.First = false;
                    result.Fourth = "TypeName is exist";
                    ResponseWrite(result, false);
                    return;
                }
                service.Save(model);
                result.First = true;
            }
            catch (Exception e)
            {
                result.First = false;
                result.Fourth = e.Message;
            }
            ResponseWrite(result, false);
        }
    }
}
