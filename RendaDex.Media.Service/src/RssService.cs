/*
 * Keeps a table of named RSS values in the secondary database through one IRssDAO. A name is added
 * with no value; its value is read or updated by name; and rows can be listed, checked for
 * existence or deleted. Each method opens its own connection. Writes are wrapped in a
 * RepeatableRead transaction and return true once the DAO calls return without throwing, so the
 * write methods never return false.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RendaDex.Media.Model.SecondaryDB;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    public class RssService : BaseService
    {
        private IRssDAO rssDAO;
        public RssService() : base()
        {
            this.rssDAO = this.GetDAO("RssDAO") as IRssDAO;
        }

        /// <summary>
        /// 添加基本例举信息，只需输入Rss名
        /// </summary>
        /// <param name="RssName"></param>
        /// <returns></returns>
        public bool Add(string RssName)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Only RssName is set; every other field of the model keeps its default.
                    RssModel model = new RssModel();
                    model.RssName = RssName;
                    rssDAO.Add(model, conn);

                    trans.Commit();

                    return true;
                }
            }
        }

        /// <summary>
        /// 通过Rss名删除一条值
        /// </summary>
        /// <param name="RssName"></param>
        /// <returns></returns>
        public bool Delete(string RssName)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {

                    // The row is matched by name, not by id.
                    rssDAO.Delete(RssName, conn);

                    trans.Commit();

                    return true;
                }
            }
        }

        /// <summary>
        /// 通过名字soleRec指定的值查询是否已存在
        /// </summary>
        /// <param name="RssName"></param>
        /// <returns></returns>
        public bool selectByRssName(string RssName)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                // Returns the DAO's answer directly, without a transaction.
                return rssDAO.selectByRssName(RssName, conn);
            }
        }

        /// <summary>
        /// 获得Rss表里全部信息
        /// </summary>
        /// <returns></returns>
        public List<RssModel> LoadAll()
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();

                return rssDAO.LoadAll(conn);
            }
        }

        /// <summary>
        /// 通过Rss名能修改Rss当前值
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool UpdateRssValue(RssModel model)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    rssDAO.UpdateRssValue(model, conn);
                    trans.Commit();

                    return true;
                }
            }
        }


        /// <summary>
        /// 通过Rss名查询当前值
        /// </summary>
        /// <param name="RssName"></param>
        /// <returns></returns>
        public string FindByName(string RssName)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                // The current value comes back as a string from the DAO, and the DAO decides what
                // an unknown name yields.
                return rssDAO.FindByName(RssName, conn);
            }
        }

        /// <summary>
        /// 更新多条记录
        /// </summary>
        /// <param name="modelList"></param>
        /// <returns></returns>
        public bool UpdateRssValueList(List<RssModel> modelList)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // All updates share one transaction and a single commit after the loop; an
                    // empty list commits nothing and still returns true.
                    foreach (RssModel model in modelList)
                    {
                        rssDAO.UpdateRssValue(model, conn);
                    }
                    trans.Commit();

                    return true;
                }
            }
        }

    }
}
