// Stand-in (see Db.cs): HWG common code: the log, the settings (table hwg_configs) and the
// queue states.
using System;
using System.Collections.Generic;
using System.Linq;
using WIT120.HWG.Model;

namespace WIT120.HWG.Server.Common.Enums
{
    /// <summary>The StateID of a queue row.</summary>
    public enum QueueState
    {
        Registered = 0,
        Waiting = 1,
        Passed = 2,
        Done = 3,
        Calling = 5
    }
}

namespace WIT120.HWG.Server.Common
{
    public static class Log
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("HWG");
        public static void Debug(string message) { logger.Debug(message); }
    }

    /// <summary>Settings the screens read: shifts.</summary>
    public static class Config
    {
        /// <summary>Setting 0300001 of the department (else the hospital's): 0 when the screens
        /// show one shift only.</summary>
        public static int GetIsEnabledShift(string departmentID)
        {
            Configs c = new ConfigsDal().GetDepOrHospitalConfig("0300001", departmentID);
            int v;
            return c != null && int.TryParse(c.ParamValue, out v) ? v : 1;
        }

        /// <summary>The shift now: 1 before noon, else 2.</summary>
        public static string GetShiftNo(string departmentID)
        {
            return DateTime.Now.Hour < 12 ? "1" : "2";
        }
    }

    public class ConfigsDal
    {
        private const string Select = "select `ID`, `Module`, `InputStr`, `ParamCode`, `ParamName`, `ParamValue`, `StopFlag`, `DepartmentID`, `DepartmentName` from `hwg_configs` ";

        /// <summary>One row a module (its first setting names it).</summary>
        public List<Configs> GetConfigTypeList()
        {
            return Db.Query<Configs>(Select + "where ifnull(`DepartmentID`, '') = '' order by `Module`, `ParamCode`")
                .GroupBy(c => c.Module).Select(g => g.First()).ToList();
        }

        public List<Configs> GetConfigByModuleId(string module)
        {
            return Db.Query<Configs>(Select + "where `Module` = @p0 and ifnull(`DepartmentID`, '') = '' order by `ParamCode`", module);
        }

        public bool UpdateConfig(string id, string paramValue, string stopFlag)
        {
            return Db.Execute("update `hwg_configs` set `ParamValue` = @p1, `StopFlag` = @p2 where `ID` = @p0", id, paramValue, stopFlag) > 0;
        }

        /// <summary>The departments' own values of a setting.</summary>
        public List<Configs> GetDepConfigByParamCode(string paramCode)
        {
            return Db.Query<Configs>(Select + "where `ParamCode` = @p0 and ifnull(`DepartmentID`, '') <> '' order by `DepartmentName`", paramCode);
        }

        /// <summary>The whole hospital's setting.</summary>
        public Configs GetByParamCode(string paramCode)
        {
            return Db.Query<Configs>(Select + "where `ParamCode` = @p0 and ifnull(`DepartmentID`, '') = ''", paramCode).FirstOrDefault();
        }

        public Configs oGetConfigByParamCode(string paramCode)
        {
            return GetByParamCode(paramCode);
        }

        public Configs GetDepOrHospitalConfig(string paramCode, string departmentID)
        {
            Configs c = string.IsNullOrEmpty(departmentID) ? null : GetDepConfigByParamCode(paramCode).FirstOrDefault(x => x.DepartmentID == departmentID);
            return c ?? GetByParamCode(paramCode);
        }

        public bool InsertDepConfig(Configs c)
        {
            return Db.Execute("insert into `hwg_configs` (`ID`, `Module`, `InputStr`, `ParamCode`, `ParamName`, `ParamValue`, `StopFlag`, `DepartmentID`, `DepartmentName`) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                c.ID ?? Db.NewID(), c.Module, c.InputStr, c.ParamCode, c.ParamName, c.ParamValue, c.StopFlag, c.DepartmentID, c.DepartmentName) > 0;
        }

        /// <summary>Deletes a department's setting (never the hospital's).</summary>
        public bool DelDepConfig(string id)
        {
            return Db.Execute("delete from `hwg_configs` where `ID` = @p0 and ifnull(`DepartmentID`, '') <> ''", id) > 0;
        }
    }
}
