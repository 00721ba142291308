/*
 * Generates six-digit numeric device passwords from a cryptographic random source and stores,
 * enables and reads them through a password DAO. CreatePassword builds the digits before opening a
 * connection, then hands them to the DAO inside a RepeatableRead transaction. The paged query gets
 * its total count from a separate query before it reads the page.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Service
{
    public class PlayerPasswordService : BaseService
    {
        #region private fields
        private IPlayerPasswordDAO dao;
        #endregion

        #region constructor
        public PlayerPasswordService()
        {
            dao = GetDAO("PlayerPasswordDAO") as IPlayerPasswordDAO;
        }
        #endregion

        #region public functions
        public string CreatePassword(string deviceId)
        {
            string p = string.Empty;
            // The digits are generated outside the transaction; the value returned to the caller
            // is the DAO's result p, which this code does not require to equal password.
            string password = PasswodHelper.CreatePassword();
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {                    
                    p = dao.CreatePassword(deviceId, password, cn);
                    trans.Commit();
                    return p;
                }
            }
        }

        public PlayerPasswordModel FindByDeviceID(string deviceId)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return dao.FindByDeviceID(deviceId, cn);
            }
        }

        public List<PlayerPasswordModel> Find(List<string> deviceIdSet)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return dao.Find(deviceIdSet, cn);
            }
        }

        public List<PlayerPasswordResult> Find4Player(List<string> deviceIdSet)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return dao.Find4Player(deviceIdSet, cn);
            }
        }

        public List<PlayerPasswordResult> FindPasswordPage(string groupId, string filterString, int start, int limit, 
            DbParameter[] parameters, out int totalCount)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                // The count and the page are two queries on one connection without a transaction,
                // both with the same group, filter string and parameters.
                totalCount = dao.GetPasswordCount(groupId, filterString, parameters, cn);
                return dao.FindPasswordPage(groupId, filterString, start, limit, parameters, cn);
            }
        }

        public void EnablePassword(string deviceId)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {                    
                    dao.EnablePassword(deviceId, cn);
                    trans.Commit();
                }
            }
        }
        #endregion
    }

    public class PasswodHelper
    {
        /// <summary>
        /// Ten digits; the length of this string sets both the modulus and the rejection limit in
        /// GetRandomString.
        /// </summary>
        private const string DIC = "0123456789";

        public static string GetRandomString(int len)
        {
            string s = string.Empty;
            string t;
            byte[] buffer = new byte[1];
            // Largest multiple of the alphabet size not above 256: 256 - 256 % 10 = 250, so bytes
            // 0 to 249 map 25 each onto every digit and bytes 250 to 255 are discarded and drawn
            // again.
            int limit = 256 - 256 % DIC.Length;
            using (var crypto = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                // One byte is drawn per attempt and rejected draws add nothing, so the loop runs
                // until len digits are kept; a len of zero or less returns an empty string.
                while (s.Length < len)
                {
                    crypto.GetBytes(buffer);
                    if (buffer[0] >= limit)
                    {
                        continue;
                    }
                    // For example byte 137 gives 137 % 10 = 7, so "7" is appended.
                    t = DIC[buffer[0] % DIC.Length].ToString();
                    s += t;
                }
            }
            return s;
        }

        public static string CreatePassword()
        {
            return PasswodHelper.GetRandomString(6);
        }
    }
}
