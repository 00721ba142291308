/*
 * Reads and writes the global queue configuration. Process dispatches on the lower-cased action:
 * LoadGlobal returns the stored entries, and SaveGlobal turns a fixed set of request parameters
 * into entries for QueueConfigService. Both answer with a ResponseModel whose First is the success
 * flag, with Fourth holding the exception message on failure.
 */
using RendaDex.Media.Service;
using Queue.Helper;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using Model.Web;
    using Service;
    using Utility;
    using Serialization;
    using RendaDex.Media.Model;

    /// <summary>
    /// 工程配置
    /// </summary>
    public class QueueConfigResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get
            {
                return "queueconfig";
            }
        }

        /// <summary>
        /// 处理
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "loadglobal":
                    LoadGlobal(request, response);
                    break;
                case "saveglobal":
                    SaveGlobal(request, response); break;
            }
        }

        
        /// <summary>
        /// 加载全局工程配置
        /// </summary>
        private void LoadGlobal(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                QueueConfigService service = ServiceManager.GetByType(typeof(QueueConfigService)) as QueueConfigService;
                // The entries come back in Second exactly as the service returns them.
                List<queueconfig> list = service.LoadGlobal();
                rm.First = true;
                rm.Second = list;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }

        /// <summary>
        /// 保存全局工程配置
        /// </summary>
        private void SaveGlobal(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                // Only these 13 parameter names are saved, matched exactly as written; any other
                // request parameter is ignored.
                List<string> props = new List<string>
                {
                    "authcode",
                    "syncAddress",
                    "physicalCall",
                    "virtualCall",
                    "needLogin",
                    "screenType",
                    "screenTypeData",
                    "serverConfigData",
                    "voiceType",
                    "voiceInterval",
                    "dingType",
                    "voiceFormat",
                    "voiceTimes"
                };
                List<queueconfig> configInfos = new List<queueconfig>();
                foreach (string p in props)
                {
                    string data = request.Params.Get(p);
                    queueconfig info = new queueconfig();
                    // Each save builds new rows with fresh IDs under the Global flag. SysName
                    // holds the parameter name and MoreInfo its value. A missing or empty
                    // parameter is stored as an empty string, e.g. an absent voiceTimes gives
                    // MoreInfo "".
                    info.ID = global::Queue.Helper.IDHelper.NewID().ToString();
                    info.Flag = "Global";
                    info.SysName = p;
                    info.MoreInfo = string.IsNullOrEmpty(data) ? "" : data;
                    configInfos.Add(info);
                }

                QueueConfigService service = ServiceManager.GetByType(typeof(QueueConfigService)) as QueueConfigService;
                bool flag = service.SaveGlobal(configInfos);

                // The service's boolean is reported directly, so a false return shows as failure
                // with no message in Fourth.
                rm.First = flag;
            }
            catch (Exception ex)
            {
                rm.First = false;
                rm.Fourth = ex.Message;
            }
            ResponseWrite(rm);
        }
    }
}
