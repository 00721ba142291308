/*
 * Serves the area requests by picking a handler from the action parameter and writing one JSON
 * ResponseModel per request through ResponseWrite. Each handler gets AreaService from
 * ServiceManager and turns its results into the response: First carries success, Second the data
 * and Fourth an exception message. The tree actions wrap the service's tree under one synthetic
 * root node. The collect, find and save handlers work on the areas marked for collection. A
 * successful collection is also written to the action log with the session user and client IP.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using RendaDex.Media.Service;
using System.Drawing.Imaging;
using NLog;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Model.Constant;
using System.Drawing.Drawing2D;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class AreaResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "area";
            }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            // The action is matched exactly, with no trimming or lowercasing. A null or unknown
            // action matches no case, and nothing is written.
            string action = request.Params.Get("action");
            switch (action)
            {
                case "loadtree":
                    LoadTree(request, response);
                    break;
                case "loadcollectareatree":
                    LoadCollectedAreaTree(request, response);
                    break;
                case "add":
                    Add(request, response);
                    break;
                case "findcollected":
                    FindCollected(request, response);
                    break;
                case "findbyids":
                    FindByIds(request, response);
                    break;
                case "savecollectstate":
                    SaveCollectState(request, response);
                    break;
                case "hasrecord":
                    HasRecord(request, response);
                    break;
                case "collect":
                    Collect(request, response);
                    break;
            }

        }

        /// <summary>
        /// Starts area data collection through MediaServerTool and, only when that returns true,
        /// records a weatherLog action entry for the session user.
        /// </summary>
        private void Collect(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultModel = new ResponseModel();
            try
            {
                bool result = MediaServerTool.CollectArea();
                resultModel.First = result;
                if (result)
                {
                    AreaService areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    // The user comes from the USER session entry. Its account and name go into the
                    // log with the client IP and the current time.
                    areaService.AddActionLog(new ActionLogModel { Actions = Translate("start collect area data"), Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "weatherLog", Account = user.Account, UserName = user.Name });

                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from collection or from logging, reports failure with its
                // message in Fourth.
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }

            ResponseWrite(resultModel);
        }

        /// <summary>
        /// Sets First to the service's HasRecord answer. Here false means either no record or an
        /// error, and Fourth tells them apart.
        /// </summary>
        private void HasRecord(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                model.First = areaService.HasRecord();
                
            }
            catch (Exception ex)
            {
                model.First = false;
                model.Fourth = ex.Message;
            }
            ResponseWrite(model);
        }

        private void FindCollected(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultModel = new ResponseModel();
            try
            {
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                // Only areas whose collect flag is true are returned, as the list in Second.
                List<AreaModel> areas = areaService.FindByShouldCollect(true);

                resultModel.First = true;
                resultModel.Second = areas;
            }
            catch (Exception ex)
            {
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }
            ResponseWrite(resultModel);
        }

        private void FindByIds(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultModel = new ResponseModel();
            // data holds a JSON array of area id strings. Malformed JSON throws inside the try and
            // becomes a failure response.
            string ids = request.Params.Get("data");
            try
            {
                List<string> areaIds = JsonHelper.DeserializeObject<List<string>>(ids);
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                List<AreaModel> areas = areaService.FindById(areaIds);

                resultModel.First = true;
                resultModel.Second = areas;
            }
            catch (Exception ex)
            {
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }
            ResponseWrite(resultModel);
        }
        /// <summary>
        /// Returns the full area tree under a synthetic root node with Id root, Text /, an empty
        /// ParentId and Level 0, so the client always gets one top node.
        /// </summary>
        private void LoadTree(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                ExtAreaTreeNodeModel root = new ExtAreaTreeNodeModel();
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                root.Children = areaService.BuildTree();
                root.Id = "root";
                root.Text = "/";
                root.ParentId = "";
                // The root is left unchecked here. LoadCollectedAreaTree sets no Checked value on
                // its root.
                root.Checked = false;
                root.Level = 0;
                model.Second = root;
                model.First = true;
            }
            catch (Exception ex)
            {

                model.Fourth = ex.Message;
                model.First = false;

            }

            ResponseWrite(model);
        }

        /// <summary>
        /// Uses the same root wrapping as LoadTree, but the children come from BuildCollectTree
        /// instead of BuildTree.
        /// </summary>
        private void LoadCollectedAreaTree(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            try
            {
                ExtAreaTreeNodeModel root = new ExtAreaTreeNodeModel();
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                root.Children = areaService.BuildCollectTree();
                root.Id = "root";
                root.Text = "/";
                root.ParentId = "";
                root.Level = 0;
                model.Second = root;
                model.First = true;
            }
            catch (Exception ex)
            {
                model.Fourth = ex.Message;
                model.First = false;
            }

            ResponseWrite(model);
        }



        /// <summary>
        /// Deserializes an AreaModel from data and hands it to Build.
        /// </summary>
        private void Add(HttpRequest request, HttpResponse response)
        {
            string jsonArea = request.Params.Get("data");
            ResponseModel responseMode = new ResponseModel();
            try
            {
                AreaModel area = JsonHelper.DeserializeObject<AreaModel>(jsonArea);
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;

                // Unlike the other handlers, this one reports success in Fifth and leaves First
                // unset, so clients of the add action must read Fifth.
                responseMode.Fifth = areaService.Build(area);
            }
            catch (Exception ex)
            {
                responseMode.Fifth = false;
                responseMode.Fourth = ex.Message;
            }
            ResponseWrite(responseMode);
        }


        /// <summary>
        /// Clears the collect flag on the given ids and, on success, logs the display names of
        /// those areas as one comma-joined list.
        /// </summary>
        private void UnCollect(HttpRequest request, HttpResponse response)
        {
            ResponseModel model = new ResponseModel();
            string areaIdsJson = request.Params.Get("data");
            // This deserialization sits outside the try, so malformed JSON throws out of the
            // handler rather than becoming a failure response.
            List<string> areaIds = JsonHelper.DeserializeObject<List<string>>(areaIdsJson);
            try
            {
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                bool result = areaService.SetCollect(areaIds, false);
                model.First = result;
                if (result)
                {
                    StringBuilder stringBuilder = new StringBuilder();

                    foreach (var area in areaService.FindById(areaIds))
                    {
                        stringBuilder.AppendFormat("{0},", area.DisplayName);
                    }
                    // Cuts the trailing comma. Example: areas A and B build "A,B," and become
                    // "A,B". With no areas found the builder is empty, Remove throws and the catch
                    // reports failure.
                    stringBuilder.Remove(stringBuilder.Length - 1, 1);
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    areaService.AddActionLog(new ActionLogModel { Actions = Translate("UnCollect") + ": " + stringBuilder, Ip = ClientTool.GetIpAddress(), Time = DateTime.Now, Type = "weatherLog", Account = user.Account, UserName = user.Name });

                }
            }
            catch
            {
                // This catch keeps no message, so Fourth stays empty on failure.
                model.First = false;

            }
            ResponseWrite(model);
        }

        /// <summary>
        /// Passes the ids in checkedIds, a JSON array of strings, to SaveCollectState and returns
        /// its boolean in First.
        /// </summary>
        private void SaveCollectState(HttpRequest request, HttpResponse response)
        {
            ResponseModel resultModel = new ResponseModel();
            string checkedIdsJson = request.Params.Get("checkedIds");
            string newCheckedIdsJson = request.Params.Get("newCheckedIds");
            // checkedIds is deserialized outside the try, so malformed JSON throws out of the
            // handler instead of producing a failure response.
            List<string> checkedIds = JsonHelper.DeserializeObject<List<string>>(checkedIdsJson);
            try
            {
                var areaService = ServiceManager.GetByType(typeof(AreaService)) as AreaService;
                bool result = areaService.SaveCollectState(checkedIds);
                resultModel.First = result;
            }
            catch (Exception ex)
            {
                resultModel.First = false;
                resultModel.Fourth = ex.Message;
            }
            ResponseWrite(resultModel);
        }
    }
}
