/*
 * GetModuleList returns the module page list for one player terminal. It opens a connection,
 * passes the device ID, Adress and WebPort to IWmPlayerModuleDAO, and disposes the connection when
 * the DAO returns.
 */
using RendaDex.Media.IDAO;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 对外服务器接口逻辑
    /// </summary>
    public class WmPlayerModuleService : BaseService
    {

        #region 内部变量
        /// <summary>
        /// 综合页面接口DAO
        /// </summary>
        private IWmPlayerModuleDAO WmPlayerModuleDAO;
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化综合页面接口服务
        /// </summary>
        public WmPlayerModuleService()
        {
            // Direct cast, so a wrong type from GetDAO throws InvalidCastException here.
            WmPlayerModuleDAO = (IWmPlayerModuleDAO)GetDAO("WmPlayerModuleDAO");
        }
        #endregion

        #region 共用部分

        /// <summary>
        /// 获取当前病区综合页面列表
        /// </summary>
        /// <param name="DeviceId">终端ID</param>
        /// <returns>综合页面列表</returns>
        public InterfaceModules GetModuleList(string DeviceId, string Adress, int WebPort)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                return WmPlayerModuleDAO.GetModuleList(DeviceId, Adress, WebPort, connection);
            }
        }

        #endregion
    }
}
