using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using RendaDex.DBUtility;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The database structure version and its upgrade: the upgrade scripts run, in the order
    /// given, under a temporary database account that has every right on the database.
    /// </summary>
    public class DbUpgradeService : BaseService
    {
        private IDbUpgradeDAO dao;
        private string tempConnectionString;

        public DbUpgradeService()
        {
            dao = GetDAO("DbUpgradeDAO") as IDbUpgradeDAO;
        }

        public DbUpgradeModel GetCurrentDbVersion()
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                return dao.GetCurrentDbVersion(conn);
            }
        }

        /// <summary>
        /// Makes the temporary account, with a new password, for the scripts of this upgrade.
        /// </summary>
        public void CreateMysqlTempUserForUpgrade(UserModel user)
        {
            string password = Guid.NewGuid().ToString("N");
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                DbConnectionStringBuilder builder = DbHelper.Provider.Factory.CreateConnectionStringBuilder();
                builder.ConnectionString = DbHelper.ConnectionString;
                builder["user id"] = dao.CreateUser(password, conn);
                builder["password"] = password;
                tempConnectionString = builder.ConnectionString;
            }
        }

        /// <summary>
        /// Runs each script file as one batch under the temporary account; a failing script stops
        /// the upgrade with its error.
        /// </summary>
        public void DoDbUpgradeStruct(List<FileInfo> scripts)
        {
            using (DbConnection conn = DbHelper.Provider.Factory.CreateConnection())
            {
                conn.ConnectionString = tempConnectionString;
                conn.Open();
                foreach (FileInfo script in scripts)
                {
                    dao.ExecuteScript(File.ReadAllText(script.FullName), conn);
                }
            }
        }

        public void DropMysqlTempUserForUpgrade()
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                dao.DropUser(conn);
            }
            tempConnectionString = null;
        }
    }
}
