/*
 * Doctor-information operations: paged and filtered doctor lists, and lookups of ids, paths and
 * resource records by id or code. It also returns the wards and departments tied to a user and
 * adds, updates and deletes doctor rows. Each method gets a connection, hands it to one DAO
 * resolved by name in the constructor, and disposes it when its using block ends. Update, add and
 * delete run in a RepeatableRead transaction and commit only when the DAO reports success. Only
 * UpdateDoctor catches exceptions, rolling back and rethrowing them.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// WM_DOCTORINFO
    /// </summary>
    public class WmDoctorInfoService : BaseService
    {
        /// <summary>
        /// Set once in the constructor. This DAO takes the connection as its first argument for the
        /// list and user queries and as its last for the add, update, delete and lookups by id or
        /// code.
        /// </summary>
        private IWmDoctorInfoDAO WmDoctorInfoDAO;
        public WmDoctorInfoService()
        {
            // The cast throws InvalidCastException if the object registered as WmDoctorInfoDAO
            // does not implement IWmDoctorInfoDAO.
            WmDoctorInfoDAO = (IWmDoctorInfoDAO)GetDAO("WmDoctorInfoDAO");
        }

        /// <summary>
        /// 分页查询WM_DOCTORINFO
        /// </summary>
        /// <param name="start">起始索引</param>
        /// <param name="limit">截取数量</param>
        /// <returns>List<WmDoctorInfoModel></returns>
        public IList<WmDoctorInfoModel> Select(int start, int limit, string wardId)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // start and limit select the page and wardId is passed through; this overload
                // gives no total count.
                return WmDoctorInfoDAO.Select(sconn, start, limit, wardId);
            }
        }

        /// <summary>
        /// 分页查询WM_DOCTORINFO
        /// </summary>
        /// <param name="start">起始索引</param>
        /// <param name="limit">截取数量</param>
        /// <returns>List<WmDoctorInfoModel></returns>
        public IList<WmDoctorInfoModel> GetAllDoctor(int start, int limit, out int count, string wardId, string doctorName, string doctorCode, string deptID, UserModel user)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Every filter and the user are passed through unchanged, and the total comes back
                // through count.
                return WmDoctorInfoDAO.GetAllDoctor(sconn, start, limit, out count, wardId, doctorName, doctorCode, deptID, user);
            }
        }

        /// <summary>
        /// A page of the doctors of the user's wards, narrowed by each filter given (doctorType too).
        /// pictureDir is where the screen keeps the photos; the rows carry their web paths.
        /// </summary>
        public IList<WmDoctorInfoModel> GetDoctor(int start, int limit, out int count, string wardCode, string doctorName, string doctorCode, string deptCode, string doctorType, string pictureDir, UserModel user)
        {
            using (DbConnection sconn = GetConnection())
            {
                // The connection from GetConnection is passed to the DAO as it is. doctorType and
                // user travel with the other filters, and count is set by the DAO.
                return WmDoctorInfoDAO.GetDoctor(sconn, start, limit, out count, wardCode, doctorName, doctorCode, deptCode, doctorType, user);
            }
        }

        /// <summary>
        /// 根据类型分页查询
        /// </summary>
        /// <param name="start">起始索引</param>
        /// <param name="limit">截取数量</param>
        /// <returns>List<WmDoctorInfoModel></returns>
        public IList<WmDoctorInfoModel> GetwmdictionaryByType(int start, int limit, string type)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // type is passed through unchanged together with the paging values.
                return WmDoctorInfoDAO.GetwmdictionaryByType(sconn, start, limit, type);
            }
        }

        /// <summary>
        /// 根据id查询医生路径
        /// </summary>
        /// <param name="id"></param>
        /// <returns>string</returns>
        public string GetDoctorByPath(string id)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Returns the DAO's string as it is for the given id.
                return WmDoctorInfoDAO.GetDoctorByPath(sconn, id);
            }
        }


        /// <summary>
        /// 更新WM_DOCTORINFO
        /// </summary>
        /// <param name="model">数据库Model实体</param>
        /// <returns>bool</returns>
        public bool UpdateDoctor(WmDoctorInfoModel model)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // The transaction is begun on the same connection the DAO call receives.
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        bool result = WmDoctorInfoDAO.UpdateDoctor(model, sconn);
                        // A false update rolls back and returns false, while an exception rolls
                        // back and is rethrown, so callers must handle both outcomes.
                        if (!result)
                        {
                            tran.Rollback();
                            return false;
                        }
                        tran.Commit();
                        return true;
                    }
                    catch (System.Exception ex)
                    {
                        tran.Rollback();
                        throw ex;
                    }
                }
            }
        }


        /// <summary>
        /// 仅新增WM_DOCTORINFO
        /// </summary>
        /// <param name="model">数据库Model实体</param>
        /// <param name="userModel"></param>
        /// <returns>string</returns>
        public string AddDoctor(WmDoctorInfoModel model,UserModel userModel)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The DAO returns a string, not a boolean. Any value that differs from the
                    // empty string commits and goes back to the caller; the empty string rolls
                    // back and an empty string is returned. Exceptions are not caught.
                    string isSuccess = WmDoctorInfoDAO.AddDoctor(model, sconn, userModel);
                    if (isSuccess != "")
                    {
                        tran.Commit();
                        return isSuccess;
                    }
                    else
                    {
                        tran.Rollback();
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// 批量删除WM_DOCTORINFO
        /// </summary>
        /// <param name="WmWardIds">ID 列表</param>
        /// <returns>删除成功与否</returns>
        public bool DeleteDoctor(List<string> WmWardIds)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                using (DbTransaction tran = sconn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The ids go to the DAO's DeleteWmDeptInfo. Its boolean alone decides commit
                    // or rollback, and exceptions propagate uncaught.
                    bool isSuccess = WmDoctorInfoDAO.DeleteWmDeptInfo(WmWardIds, sconn);
                    if (isSuccess)
                    {
                        tran.Commit();
                        return true;
                    }
                    else
                    {
                        tran.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// 根据医生编码查询医生资料视频的对象WmResourceModel
        /// </summary>
        /// <param name="id"></param>
        /// <returns>WmResourceModel</returns>
        public WmResourceModel SelectWmResourceByDoctorInfo(string id)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                 // Returns the DAO's resource record for the id as it is; no transaction, read
                 // only.
                 return WmDoctorInfoDAO.SelectWmResourceByDoctorInfo(id, sconn);
            }
        }

        /// <summary>
        /// 根据医生编码和StreamType为2的对象WmResourceModel
        /// </summary>
        /// <param name="id"></param>
        /// <returns>WmResourceModel</returns>
        public WmResourceModel GetDoctorInfoVideoByState(string id)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Same as SelectWmResourceByDoctorInfo in shape: id and connection go to the DAO,
                // and its record is returned as it is.
                return WmDoctorInfoDAO.GetDoctorInfoVideoByState(id, sconn);
            }
        }
        /// <summary>
        /// 根据医生查询图片路径
        /// </summary>
        /// <param name="id"></param>
        /// <returns>string</returns>
        public string GetDoctorInfoImagePath(string id)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // The DAO's string for the id is returned as it is.
                return WmDoctorInfoDAO.GetDoctorInfoImagePath(id, sconn);
            }
        }



        /// <summary>
        /// 根据视频id查询医生Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns>string</returns>
        public string GetDoctorInfoByVideoRescourceId(string id)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // The id passed in identifies a video resource, and the DAO's string result is
                // returned directly.
                return WmDoctorInfoDAO.GetDoctorInfoByVideoRescourceId(id, sconn);
            }
        }

        /// <summary>
        /// 根据医生编码查询医生Id
        /// </summary>
        /// <param name="doctorCode"></param>
        /// <param name="deptCode"></param>
        /// <returns>string</returns>
        public string SelectDoctorInfoByDoctorCode(string doctorCode, string deptCode)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Both doctorCode and deptCode go to the DAO, so the lookup depends on the pair,
                // not on doctorCode alone.
                return WmDoctorInfoDAO.SelectDoctorInfoByDoctorCode(doctorCode, deptCode, sconn);
            }
        }


        /// <summary>
        /// 根据病区编码查询病区Id
        /// </summary>
        /// <param name="wardCode"></param>
        /// <returns>string</returns>
        public string SelectWardByWardCode(string wardCode)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // The ward code is passed through and the DAO's string is returned.
                return WmDoctorInfoDAO.SelectWardByWardCode(wardCode, sconn);
            }
        }
        /// <summary>
        /// 根据科室编码查询科室Id
        /// </summary>
        /// <param name="DeptCode"></param>
        /// <returns>string</returns>
        public string SelectDeptByDeptCode(string DeptCode)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Same pattern as SelectWardByWardCode, with a department code.
                return WmDoctorInfoDAO.SelectDeptByDeptCode(DeptCode, sconn);
            }
        }

        /// <summary>
        /// 根据用户查询病区
        /// </summary>
        /// <param name="user"></param>
        /// <returns>病区列表</returns>
        public List<WmWardModel> SelectWardByDoctor(UserModel user)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // The user is passed with the connection as the first argument; the list comes
                // straight from the DAO.
                return WmDoctorInfoDAO.SelectWardByDoctor(sconn, user);
            }
        }

        /// <summary>
        /// 根据用户查询科室
        /// </summary>
        /// <param name="user"></param>
        /// <returns>科室列表</returns>
        public List<WmDeptModel> SelectDeptByDoctor(UserModel user)
        {
            using (DbConnection sconn = GetConnection())
            {
                if (sconn.State != ConnectionState.Open)
                {
                    sconn.Open();
                }
                // Mirrors SelectWardByDoctor, but the DAO returns department records.
                return WmDoctorInfoDAO.SelectDeptByDoctor(sconn, user);
            }
        }
    }
}
