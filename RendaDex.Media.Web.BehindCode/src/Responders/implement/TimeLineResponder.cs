/*
 * Handles the timeline and program-editing requests identified by the ID "timeline". Process reads
 * the "action" parameter, checks the permission, then sends the request to one of three handlers.
 * Each handler gets TimeLineService from ServiceManager, does the work, and writes a ResponseModel
 * back through ResponseWrite. First carries the success flag, and Second carries a message or the
 * saved time part.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model;
using RendaDex.Media.Service;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 节目编辑、时间轴IEHandler,调用TimeLineService， proess里可以切换方法和处理不同参数
    /// </summary>
    public class TimeLineResponder : BaseResponder, IResponder
    {
        #region IResponder 成员
        /// <summary>
        /// Key this responder is matched by; it returns the fixed string "timeline".
        /// </summary>
        public string ID
        {
            get
            {
                return "timeline";
            }
        }
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            // An action that is missing or not one of the three cases falls through the switch, so
            // no handler runs and this method writes no response.
            string action = request.Params.Get("action");
            switch (action)
            {
                // Every action is gated by the same CheckPermission(CommonPermission, true) call,
                // and the handler runs only when it returns true.
                case "addTimepart":
                    if(CheckPermission(CommonPermission, true))
                        AddTimePart(request, response);
                    break;
                case "deleteTimepart":
                    if (CheckPermission(CommonPermission, true))
                        DeleteTimePart(request, response);
                    break;
                case "saveProgramLine":
                    if (CheckPermission(CommonPermission, true))
                        SaveProgramLine(request, response);
                    break;
            }
        }
        #endregion
        #region method
        /// <summary>
        /// 保存时间轴操作
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void SaveProgramLine(HttpRequest request, HttpResponse response)
        {
            // The result stays false when the "data" JSON deserializes to null, so the client
            // receives First = false with no message.
            bool result = false;
            ProgramLineModel line = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<ProgramLineModel>(request["data"]);
            if (line != null)
            {
                // Strips one trailing comma from each list string, so "1,3,5," becomes "1,3,5";
                // only a single comma is removed, so "1,," becomes "1,".
                if (line.Weeks.EndsWith(","))
                {
                    line.Weeks = line.Weeks.Remove(line.Weeks.Length - 1);
                }
                if (line.PlayerIds.EndsWith(","))
                {
                    line.PlayerIds = line.PlayerIds.Remove(line.PlayerIds.Length - 1);
                }
                if (line.DeviceIds.EndsWith(","))
                {
                    line.DeviceIds = line.DeviceIds.Remove(line.DeviceIds.Length - 1);
                }
                TimeLineService service = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                result = service.ModifyProgramLine(line);
            }
            
            // Only First is set here, and this method has no try/catch, so an exception from
            // parsing or the service does not produce a ResponseModel.
            ResponseModel rep = new ResponseModel();
            rep.First = result;
            ResponseWrite(rep);
        }
        /// <summary>
        /// 删除时间段
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void DeleteTimePart(HttpRequest request, HttpResponse response){
            ResponseModel rep = new ResponseModel();
            // Starts as false so that the exception path in catch still reports failure.
            rep.First = false;
            try
            {
                bool result = false;
                string id = request["id"];
                // A blank or whitespace id skips the service call, and the reply is then First =
                // false together with Second = "success".
                if (!string.IsNullOrWhiteSpace(id))
                {
                    TimeLineService service = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                    result = service.DeleteTimePart(id);
                }
                rep.First = result;
                rep.Second = "success";
            }
            catch
            {
                rep.Second = Translate("the system is abnormal");
            }
            finally
            {
                // The finally block makes sure exactly one response is written, whether the code
                // succeeded or threw.
                ResponseWrite(rep);
            }
        }
        /// <summary>
        /// 增加一个时间段
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        void AddTimePart(HttpRequest request, HttpResponse response) {
            ResponseModel rep = new ResponseModel();
            rep.First = false;
            try
            {
                bool result = false;
                TimePartModel model = RendaDex.Media.Serialization.JsonHelper.DeserializeObject<TimePartModel>(request["data"]);
                if (model != null)
                {
                    TimeLineService service = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
                    bool nameIsExists = false;
                    // Loads every time part on the same line so the new name can be checked for
                    // uniqueness within that line only.
                    List<TimePartModel> nowModelList = service.LoadAllTimePartByLine(model.LineId);
                    foreach (var item in nowModelList)
                    {
                        // Skipping an item with the same ID lets an existing part be saved again
                        // under its own name. The Equals comparison is case-sensitive, so
                        // "Morning" and "morning" do not collide.
                        if (item.Name.Equals(model.Name) && item.ID != model.ID)
                        {
                            nameIsExists = true;
                            break;
                        }
                    }
                    if (nameIsExists)
                    {
                        rep.First = false;
                        rep.Second = Translate("the name already exists");
                    }
                    else
                    {
                        // Normalizes the begin time to 24-hour form, for example "8:30" becomes
                        // "08:30:00" and "2:05 PM" becomes "14:05:00". Input DateTime.Parse cannot
                        // read throws and ends in the catch below.
                        DateTime tmp = DateTime.Parse(model.Begintime);
                        model.Begintime = tmp.ToString("HH:mm:ss");
                        string id = service.AddTimePart(model);
                        // The service returns the new ID, and an empty or whitespace ID counts as
                        // failure.
                        result = !string.IsNullOrWhiteSpace(id);
                        model.ID = id;
                        rep.First = result;
                        // Sends the whole model back with its assigned ID so the client can use
                        // the saved part.
                        rep.Second = model;
                    }
                }
            }
            catch
            {
                rep.Second = Translate("the system is abnormal");
            }
            finally
            {
                ResponseWrite(rep);
            }
        }
        #endregion
    }
}
