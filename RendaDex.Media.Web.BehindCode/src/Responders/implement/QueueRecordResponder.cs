/*
 * Handles queue-record requests by reading an action parameter, matching it in lowercase and
 * dispatching to one of four handlers. Each handler fills a ResponseModel and writes it once
 * through the inherited ResponseWrite. In that model, First is the success flag, Second the main
 * result and Fourth the error text, or extra data on success. Any exception, including a null
 * service from a failed "as" cast, is caught and returned as First = false with the exception
 * message.
 */
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System;
using System.Linq;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// queuerecord 记录表 接收数据响应类
    /// </summary>
    public class QueueRecordResponder : BaseResponder, IResponder
    
    {
        /// <summary>
        /// 接收请求的别名
        /// </summary>
        public string ID { get { return "queuerecord"; } }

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
             // An action that matches no case falls through the switch, so nothing is written by
             // this responder.
             case "getwaitpersioncount":
                    GetWaitPersionCount(request, response);
                    break;
             case "taketicket":
                    TakeTicket(request, response);
                    break;
            case "getrecordbywin":
                GetRecordByWin(request, response);
                break;
            case "getrecordhisbywin":
                GetRecordHisByWin(request, response);
                break;
            }
        }

    private void GetWaitPersionCount(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            string typeID = request.Params["typeID"];

            // 创建 serviceQueueRecordService
            QueueRecordService service = ServiceManager.GetByType(typeof(QueueRecordService)) as QueueRecordService;

            // 设置返回对象
            rm.First = true;
            // Second holds the wait count for the given typeID, which is passed through without
            // validation.
            rm.Second = service.GetWaitPersionCount(typeID);
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        ResponseWrite(rm, false);
    }

        private void TakeTicket(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                string typeID = request.Params["typeID"];
                string idCardNo = request.Params["idCardNo"];//身份证号

                string cardName = request.Params["cardName"];//卡名称

                // 创建 serviceQueueRecordService
                QueueRecordService service = ServiceManager.GetByType(typeof(QueueRecordService)) as QueueRecordService;

                // The window service is needed only to report which windows serve this typeID.
                QueueWinService queueWinService = ServiceManager.GetByType(typeof(QueueWinService)) as QueueWinService;

                // 设置返回对象
                rm.First = true;
                // If a later call throws, Second may already hold the ticket while First ends up
                // false.
                rm.Second =service.TakeTicket(typeID, idCardNo, cardName);
                // The count is read after TakeTicket has run, so it is the figure after this
                // ticket was issued.
                rm.Third = service.GetWaitPersionCount(typeID);

                var nums = queueWinService.GetWaitWinNumberByTypeID(typeID);
                // Window numbers such as 3 and 5 become "3,5"; with an empty list, Fourth stays
                // unset.
                if (nums.Count > 0)
                {
                    rm.Fourth = string.Join(",", nums);
                }
            }
            catch (Exception ex)
            {
                // Fourth doubles as the window list on success and the error message on failure,
                // so clients must check First before reading it.
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm, false);
        }

    private void GetRecordByWin(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            string winnumber = request.Params["winnumber"];
            // A missing or whitespace-only window number returns early with its own write, so the
            // write at the end of the method is skipped.
            if (string.IsNullOrWhiteSpace(winnumber))
            {
                rm.First = false;
                rm.Fourth = "窗口号不能为空";
                ResponseWrite(rm, false);
                return;
            }
            // 创建 serviceQueueRecordService
            QueueRecordService service = ServiceManager.GetByType(typeof(QueueRecordService)) as QueueRecordService;

            // 设置返回对象
            rm.First = true;
            rm.Second = service.GetRecordByWinNumber(winnumber);
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        // Unlike the count and ticket handlers, the record lookups pass true to ResponseWrite,
        // including when they fail.
        ResponseWrite(rm, true);
    }
    private void GetRecordHisByWin(HttpRequest request, HttpResponse response)
    {
        ResponseModel rm = new ResponseModel();
        try
        {
            string winnumber = request.Params["winnumber"];
            // This uses the same early-return validation as GetRecordByWin but queries history
            // records instead.
            if (string.IsNullOrWhiteSpace(winnumber))
            {
                rm.First = false;
                rm.Fourth = "窗口号不能为空";
                ResponseWrite(rm, false);
                return;
            }
            // 创建 serviceQueueRecordService
            QueueRecordService service = ServiceManager.GetByType(typeof(QueueRecordService)) as QueueRecordService;

            // 设置返回对象
            rm.First = true;
            rm.Second = service.GetRecordHisByWinNumber(winnumber);
        }
        catch (Exception ex)
        {
            rm.First = false;
            rm.Fourth = ex.Message;
        }
        ResponseWrite(rm, true);
    }
}
}
