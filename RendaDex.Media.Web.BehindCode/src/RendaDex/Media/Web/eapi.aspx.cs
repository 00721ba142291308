using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using NLog;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Responders;

namespace RendaDex.Media.Web
{
    /// <summary>
    /// The evaluation data that another server's queue sync (responder queuesync) reads from this
    /// one: apiId=evaluate, command getbusiness (business types) or getstaff (staff), given the
    /// queue's global authcode; the answer is {"data": [...]}, or {} for a wrong code.
    /// </summary>
    public partial class eapi : System.Web.UI.Page
    {
        private static Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string command = Request.Params.Get("command");
                var config = ServiceManager.GetByType(typeof(QueueConfigService)) as QueueConfigService;
                var authcode = config.LoadGlobalByName("authcode").FirstOrDefault();
                object data = null;
                if (Request.Params.Get("apiId") == "evaluate" && authcode != null && !string.IsNullOrEmpty(authcode.MoreInfo)
                    && string.Equals(authcode.MoreInfo, Request.Params.Get("authcode"), StringComparison.OrdinalIgnoreCase))
                {
                    var service = ServiceManager.GetByType(typeof(EvaluateStatisticService)) as EvaluateStatisticService;
                    if (command == "getbusiness") data = service.FindSearchBusinessType(new List<string>());
                    if (command == "getstaff") data = service.FindSearchStaff(new List<string>());
                }
                Response.ContentType = "application/json";
                Response.Write(data == null ? "{}" : JsonConvert.SerializeObject(new { data = data }));
                Response.End();
            }
            catch (ThreadAbortException)
            {
                // do nothing
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
            }
        }
    }
}
