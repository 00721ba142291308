/*
 * Checks a login id and password against the stored user record and records login events through
 * the base class's action log. Validate uses one connection for a single lookup by login id and
 * applies every acceptance rule in memory.
 */
using System;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using System.Data;
using System.Data.Common;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 登录服务类
    /// </summary>
    public class LoginService : BaseService
    {
        /// <summary>
        /// 用户dao
        /// </summary>
        private IUserDAO userDAO;

        /// <summary>
        /// 初始化一个登录服务类<see cref="LoginService"/>类的新实例。
        /// </summary>
        public LoginService()
        {
            userDAO = (IUserDAO)GetDAO("UserDAO");
        }


        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="loginID">登录标示</param>
        /// <param name="password">密码</param>
        /// <returns>验证结果</returns>
        public UserModel Validate(String loginID, String password)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                // An unknown login id yields null here and falls through to the null return below.
                UserModel userModel = userDAO.FindByLoginId(loginID, connection);

                // All four conditions must hold. The password must equal the stored value exactly,
                // State must be the string "1", and ExpiredTime must be on or after today's
                // midnight, so a user whose expiry is today can still log in today. Any failure
                // returns null without a reason.
                if (userModel != null 
                    && userModel.Password == password 
                    && userModel.State=="1" 
                    && userModel.ExpiredTime>=DateTime.Now.Date)
                {
                    return userModel;
                }

                return null;
            }
        }
        /// <summary>
        /// 記錄登錄日誌
        /// </summary>
        /// <param name="model">操作日誌模型</param>
        /// <returns>添加主键</returns>
        public string AddLoginLog(LoginLogModel model)
        {
            // Login logs go through the generic action-log path in BaseService, and the key it
            // returns is passed back unchanged.
            return base.AddActionLog(model);
        }
    }
}
