// Stand-in for the hospital guidance system's server library of the calling terminals and queue
// interfaces (HWGCallService.asmx, HWGService.asmx); the work is done by the HWG stand-in
// (WIT120.HWG.Server.BLL, see its Db.cs).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using WIT120.HWG.Server.BLL;
using WIT120.HWG.Server.DAL;

namespace NORTATRO.HWG.Server.Common
{
    public static class Log
    {
        public static void Debug(string message) { WIT120.HWG.Server.Common.Log.Debug(message); }
    }

    public static class MSValidate
    {
        /// <summary>The supplier's remote validation: there is none to reach here, so it fails.</summary>
        public static void TestRemoteValidate()
        {
            throw new InvalidOperationException("remote validation is not available");
        }
    }
}

namespace NORTATRO.HWG.Server.BLL.CommonBLL
{
    /// <summary>The calling terminals: see HwgInterface.Call.</summary>
    public class CallInterfaceBLL
    {
        public void DoCall(string json, out string result) { result = HwgInterface.Run(() => HwgInterface.Call(json, null)); }

        /// <summary>The doctor of the call logs into its room, then calls the next patient.</summary>
        public void DoCallBing(string json, out string result)
        {
            result = HwgInterface.Run(() =>
            {
                JObject o = HwgInterface.Items(json).First();
                o["Action"] = "login";
                HwgInterface.Call(o.ToString(), null);
                o["Action"] = "call";
                return HwgInterface.Call(o.ToString(), null);
            });
        }
    }

    public class QueueDataInterfaceBLL
    {
        /// <summary>Patients queued by an outside system (QueueType in each, A when none).</summary>
        public void QueueData(string json, out string result) { result = HwgInterface.Run(() => HwgInterface.SaveQueue(json, "A")); }

        /// <summary>The queue of a department ({"DepartmentCode":..}) as the terminals show it.</summary>
        public void GetQueue(string json, out string result)
        {
            result = HwgInterface.Run(() =>
            {
                string dept = HwgInterface.DepartmentOf(HwgInterface.Str(HwgInterface.Items(json).First(), "DepartmentCode"));
                return QueueOf(dept, null);
            });
        }

        /// <summary>The queue of a department of one type (A, B, E, ...).</summary>
        public void GetQueueOfType(string json, string queueType, out string result)
        {
            result = HwgInterface.Run(() => QueueOf(HwgInterface.DepartmentOf(HwgInterface.Str(HwgInterface.Items(json).First(), "DepartmentCode")), queueType));
        }

        public void GetDepartments(out string result) { result = HwgInterface.Run(() => new DepartmentDAL().Get()); }

        private static object QueueOf(string departmentId, string queueType)
        {
            return HwgInterface.DepartmentQueue(departmentId, queueType);
        }
    }

    public class QueueDataInterfaceCheckIn
    {
        /// <summary>{"PatiInfoID","DepartmentID" (its code),"SerialNumber"}: the patient arrives.</summary>
        public void webCheckIn(string json, out string result)
        {
            result = HwgInterface.Run(() =>
            {
                JObject o = HwgInterface.Items(json).First();
                return HwgInterface.CheckIn(HwgInterface.Str(o, "PatiInfoID"), HwgInterface.Str(o, "DepartmentID"));
            });
        }
    }
}
