// Stand-in for the hospital guidance system's interface library for the hospital's WeChat account
// (HWGCallService.asmx); the work is done by the HWG stand-in (WIT120.HWG.Server.BLL, see its Db.cs).
using Newtonsoft.Json.Linq;
using System.Linq;
using WIT120.HWG.Server.BLL;

namespace NORTATRO.HWG.Interface
{
    public class WeChatInterface
    {
        /// <summary>{"PatiInfoID","PatiInfoName"}: the patient's queues and how many wait before him.</summary>
        public void GetQueueByPatiInfoidAndPatiInfoName(string json, out string result)
        {
            result = HwgInterface.Run(() =>
            {
                JObject o = HwgInterface.Items(json).First();
                return HwgInterface.PatientQueues(HwgInterface.Str(o, "PatiInfoID"), HwgInterface.Str(o, "PatiInfoName"));
            });
        }
    }
}
