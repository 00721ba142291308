// Stand-in for the hospital guidance system's face recognition library (FaceService.asmx): a
// patient recognised at a face terminal is checked in; the work is done by the HWG stand-in
// (WIT120.HWG.Server.BLL, see its Db.cs).
using Newtonsoft.Json.Linq;
using System.Linq;
using WIT120.HWG.Server.BLL;

namespace NORTATRO.HWG.Face.BLL
{
    public class FaceCheckInBLL
    {
        /// <summary>{"PatiInfoID","DepartmentCode"}: the recognised patient's registered queues wait.</summary>
        public void CheckIn(string json, out string result)
        {
            result = HwgInterface.Run(() =>
            {
                JObject o = HwgInterface.Items(json).First();
                return HwgInterface.CheckIn(HwgInterface.Str(o, "PatiInfoID"), HwgInterface.Str(o, "DepartmentCode"));
            });
        }
    }
}
