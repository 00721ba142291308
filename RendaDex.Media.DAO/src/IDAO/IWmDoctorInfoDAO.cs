/*
 * Declares doctor record access on a connection the caller supplies. It covers add and update,
 * paged searches, lookups of a doctor's image and video resource, and lookups of wards and
 * departments by code or for a UserModel.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmDoctorInfoDAO
    {
        string AddDoctor(WmDoctorInfoModel model, DbConnection sconn, UserModel userModel);
        bool DeleteWmDeptInfo(List<string> WmWardIds, DbConnection sconn);
        /// <summary>
        /// GetDoctor filters by ward code, department code and doctor type. GetAllDoctor filters by
        /// ward id and department id instead. Both page with start and limit and return a count
        /// through out.
        /// </summary>
        IList<WmDoctorInfoModel> GetDoctor(DbConnection sconn, int start, int limit, out int count, string wardCode, string doctorName, string doctorCode, string deptCode, string doctorType, UserModel user);
        IList<WmDoctorInfoModel> GetAllDoctor(DbConnection sconn, int start, int limit, out int count, string wardId, string doctorName, string doctorCode, string deptID, UserModel user);
        string GetDoctorByPath(DbConnection sconn, string id);
        string GetDoctorInfoByVideoRescourceId(string id, DbConnection sconn);
        string GetDoctorInfoImagePath(string id, DbConnection sconn);
        WmResourceModel GetDoctorInfoVideoByState(string id, DbConnection sconn);
        /// <summary>
        /// GetwmdictionaryByType and Select page with start and limit but return no total count.
        /// </summary>
        IList<WmDoctorInfoModel> GetwmdictionaryByType(DbConnection sconn, int start, int limit, string type);
        IList<WmDoctorInfoModel> Select(DbConnection sconn, int start, int limit, string wardId);
        string SelectDeptByDeptCode(string DeptCode, DbConnection sconn);
        List<WmDeptModel> SelectDeptByDoctor(DbConnection sconn, UserModel user);
        string SelectDoctorInfoByDoctorCode(string doctorCode, string deptCode, DbConnection sconn);
        List<WmWardModel> SelectWardByDoctor(DbConnection sconn, UserModel user);
        string SelectWardByWardCode(string wardCode, DbConnection sconn);
        WmResourceModel SelectWmResourceByDoctorInfo(string id, DbConnection sconn);
        bool UpdateDoctor(WmDoctorInfoModel model, DbConnection sconn);
    }
}
