/*
 * Serves hospital information to player terminals at two levels. GetHospitalInfoCateList lists the
 * categories for a terminal, and GetHospitalInfoItemList lists the items of one category given its
 * ID. Each call opens its own connection and delegates to IWmPlayerHospitalDAO, passing Adress and
 * WebPort through unchanged, and the connection is disposed on return.
 */
using RendaDex.Media.IDAO;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 播放器接口逻辑类
    /// </summary>
    public class WmPlayerHospitalService : BaseService
    {
        #region 内部变量
        /// <summary>
        /// 医院资料接口 DAO
        /// </summary>
        private IWmPlayerHospitalDAO WmPlayerHospitalDAO;
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化医院资料接口服务
        /// </summary>
        public WmPlayerHospitalService()
        {
            // Direct cast, so a wrong type from GetDAO throws InvalidCastException at
            // construction.
            WmPlayerHospitalDAO = (IWmPlayerHospitalDAO)GetDAO("WmPlayerHospitalDAO");
        }
        #endregion

        #region 业务逻辑处理


        /// <summary>
        /// 获取当前医院资料类型列表
        /// </summary>
        /// <param name="DeviceId">终端ID</param>
        /// <returns>医院资料列表</returns>
        public InterfaceInfoCates GetHospitalInfoCateList(string DeviceId, string Adress, int WebPort)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return WmPlayerHospitalDAO.GetHospitalInfoCateList(DeviceId, Adress, WebPort, connection);
            }
        }


        /// <summary>
        /// 获取当前医院资料内容列表
        /// </summary>
        /// <param name="DeviceId">终端ID</param>
        /// <returns>医院资料列表</returns>
        public InterfaceInfoItems GetHospitalInfoItemList(string cateId, string DeviceId, string Adress, int WebPort)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                // cateId selects the category, and the terminal ID goes along for the DAO's
                // filtering.
                return WmPlayerHospitalDAO.GetHospitalInfoItemList(cateId, DeviceId, Adress, WebPort, connection);
            }
        }
        #endregion
    }
}
