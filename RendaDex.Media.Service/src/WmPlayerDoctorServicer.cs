/*
 * Serves doctor data to player terminals: the department list for a terminal, a paged doctor list
 * and one doctor's details. Each method opens its own connection, leaves the whole query to
 * IWmPlayerDoctorDAO and disposes the connection on return. No state or transaction spans calls.
 * Adress and WebPort are passed to the DAO unchanged.
 */
using RendaDex.Media.Model.DB.WM.Player;
using RendaDex.Media.IDAO;
using System.Data.Common;
using System.Data;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 对外服务器接口逻辑
    /// </summary>
    public class WmPlayerDoctorServicer : BaseService
    {

        #region 内部变量
        /// <summary>
        /// 医生接口DAO
        /// </summary>
        private IWmPlayerDoctorDAO WmPlayerDoctorDAO;
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化医生接口服务
        /// </summary>
        public WmPlayerDoctorServicer()
        {
            // Direct cast, so the constructor throws InvalidCastException if GetDAO returns
            // another type.
            WmPlayerDoctorDAO = (IWmPlayerDoctorDAO)GetDAO("WmPlayerDoctorDAO");
        }
        #endregion

        #region 共用部分

        /// <summary>
        /// 查询医生当前主板的科室列表
        /// </summary>
        /// <param name="DeviceId">终端ID</param>
        /// <returns>科室列表</returns>
        public InterfaceDepts GetDeptList(string DeviceId)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // The terminal ID is the only filter; the DAO builds the InterfaceDepts result.
                return WmPlayerDoctorDAO.GetDeptList(DeviceId, connection);
            }
        }



        /// <summary>
        /// 查询医生列表
        /// </summary>
        /// <param name="deptId">科室Id</param>
        /// <param name="DeviceId">终端Id</param>
        /// <param name="curPage">当前页</param>
        /// <param name="pageSize">每页行数</param>
        /// <returns>医生列表</returns>
        public InterfaceDoctorInfos GetDoctorList(string deptId, string DeviceId, string curPage, string pageSize, string Adress, int WebPort, string path)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // curPage and pageSize stay strings here; any parsing or range handling is left to
                // the DAO.
                return WmPlayerDoctorDAO.GetDoctorList(deptId, DeviceId, curPage, pageSize, Adress, WebPort, connection);
            }
        }



        /// <summary>
        /// 获取医生详情
        /// </summary>
        /// <param name="doctorCode">医生编码</param>
        /// <param name="wardId">病区Id</param>
        ///  <param name="deptId">科室Id</param>
        /// <param name="DeviceId">终端Id</param>
        /// <returns>医生详情</returns>
        public InterfaceDoctor GetDoctor(string doctorCode, string deptId, string wardId, string DeviceId, string Adress, int WebPort, string path)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // The doctor is looked up by code together with the department, ward and terminal,
                // in this method's parameter order.
                return WmPlayerDoctorDAO.GetDoctor(doctorCode, deptId, wardId, DeviceId, Adress, WebPort, connection);
            }
        }

        #endregion
    }
}
