/*
 * Configuration entries keyed by a tag key are read, deleted and written through the config DAO,
 * with each call on its own connection. SaveClientInfo treats the entries with the "clientinfo-"
 * prefix as a set that a new entry replaces. ReduceValueTimes treats an entry's value as a counter
 * and decrements it under a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    public class SysConfigService : BaseService
    {
        ISysConfigDAO sysConfigDAO;

        public SysConfigService()
        {
            this.sysConfigDAO = GetDAO("SysConfigDAO") as ISysConfigDAO;
        }

        /// <summary>
        /// 查找配置项
        /// </summary>
        public SysConfigModel FindByTagkey(string tagkey)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // The DAO's result is returned as is; ReduceValueTimes treats a null result from
                // the same DAO call as a missing key.
                return sysConfigDAO.FindByTagkey(tagkey, conn);
            }
        }

        /// <summary>
        /// 查找配置项
        /// </summary>
        public List<SysConfigModel> FindByStartLikeTagkey(string tagkey)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return sysConfigDAO.FindByStartLikeTagkey(tagkey, conn);
            }
        }

        /// <summary>
        /// 保存终端信息。
        /// </summary>
        public bool SaveClientInfo(SysConfigModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                var ciList = sysConfigDAO.FindByStartLikeTagkey("clientinfo-", conn);

                foreach (SysConfigModel item in ciList)
                {
                    // Both keys are lowercased before comparing, so an existing "clientinfo-A"
                    // blocks a model keyed "CLIENTINFO-a" and the method returns false without
                    // changing anything. A null TagKey on either side throws.
                    if (item.TagKey.ToLower() == model.TagKey.ToLower())
                    {
                        return false;
                    }
                }

                // Only when no key matched are all prefixed entries removed and the model added.
                // The delete and the add run without a transaction, and the method returns the
                // add's result.
                sysConfigDAO.DeleteByStartLikeTagkey("clientinfo-", conn);

                return sysConfigDAO.Add(model, conn);
            }
        }

        /// <summary>
        /// 删除指定的TagKey
        /// </summary>
        public bool Delete(string tagkey)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return sysConfigDAO.DeleteByTagkey(tagkey, conn);
            }
        }

        public bool DeleteByStartLikeTagkey(string tagkey)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                return sysConfigDAO.DeleteByStartLikeTagkey(tagkey, conn);
            }
        }

        /// <summary>
        /// 减一个值
        /// </summary>
        public bool ReduceValueTimes(string tagkey)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // Read and write run inside one RepeatableRead transaction; the read locks the
                    // row, so calls at once each take one off. A missing key rolls back and returns false.
                    SysConfigModel model = sysConfigDAO.FindByTagkey(tagkey, conn);

                    if (model == null)
                    {
                        transaction.Rollback();
                        return false;
                    }

                    int value = 0;
                    // A non-numeric or empty value parses as 0, because TryParse sets its out
                    // value to 0 on failure.
                    int.TryParse(model.Value, out value);

                    // The counter never goes below zero: "3" becomes "2", while "0" or "abc" is
                    // written back as "0" and the call still returns true.
                    if (value > 0)
                    {
                        value--;
                    }

                    model.Value = value.ToString();
                    // ModifyTime is refreshed on every update, even when the value was already 0.
                    model.ModifyTime = DateTime.Now;

                    if (!sysConfigDAO.UpdateByTagkey(model, conn))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    transaction.Commit();
                    return true;
                }
            }
        }
    }
}
