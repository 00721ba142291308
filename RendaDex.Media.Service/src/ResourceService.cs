/*
 * Creates, updates, deletes and looks up resource records, keyed by a numeric id or by path,
 * through the one IResourceDAO fetched in the constructor. Each method opens its own connection.
 * Writes run inside a RepeatableRead transaction that is committed after the DAO call returns, and
 * they return the DAO's affected-row count. Reads run without a transaction, and Save chooses
 * between insert and update by looking the id up first.
 */
using System.Linq;
using System.Collections.Generic;
using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;
using System.Web;
using System.Data.Common;
using System.Data;

namespace RendaDex.Media.Service
{
    public class ResourceService : BaseService
    {
        private IResourceDAO rdao;
        public ResourceService()
            : base()
        {
            rdao = GetDAO("ResourceDAO") as IResourceDAO;
        }

        /// <summary>
        /// Returns the rows affected by whichever of Insert or Update ran.
        /// </summary>
        public int Save(ResourceModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();

                int effectRowCount = 0;

                // The existence check runs before the transaction begins, so it is not part of it;
                // a null result leads to an insert, anything else to an update.
                ResourceModel rm = rdao.Find(model.Id, conn);
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    if (rm == null)
                        effectRowCount = rdao.Insert(model, conn);
                    else
                        effectRowCount = rdao.Update(model, conn);

                    trans.Commit();
                    return effectRowCount;
                }
            }
        }

        public int Insert(ResourceModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int effectRowCount = rdao.Insert(model, conn);

                    trans.Commit();
                    return effectRowCount;
                }
            }
        }

        public int Update(ResourceModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int effectRowCount = rdao.Update(model, conn);
                    trans.Commit();
                    return effectRowCount;
                }
            }
        }

        /// <summary>
        /// The whole list is handed to the DAO in one call within one transaction, and the returned
        /// count is whatever that call reports.
        /// </summary>
        public int Update(List<ResourceModel> modes)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int effectRowCount = rdao.Update(modes, conn);
                    trans.Commit();
                    return effectRowCount;
                }
            }
        }

        /// <summary>
        /// The Delete overloads differ only in how rows are picked: one id here, a path in the
        /// next, a list of ids after that; all follow the same transaction pattern.
        /// </summary>
        public int Delete(long id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int effectRowCount = rdao.Delete(id, conn);
                    trans.Commit();
                    return effectRowCount;
                }
            }
        }

        public int Delete(string path)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int effectRowCount = rdao.Delete(path, conn);
                    trans.Commit();
                    return effectRowCount;
                }
            }
        }

        public int Delete(List<long> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int effectRowCount = rdao.Delete(ids, conn);
                    trans.Commit();
                    return effectRowCount;
                }
            }
        }

        public List<ResourceModel> FindAll()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                return rdao.FindAll(conn);
            }
        }

        /// <summary>
        /// Both Find overloads pass straight to the DAO on an open connection; the result may be
        /// null, which is how Save and GetFilesByIds treat it.
        /// </summary>
        public ResourceModel Find(long id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                return rdao.Find(id, conn);
            }
        }

        public ResourceModel Find(string path)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                return rdao.Find(path, conn);
            }
        }

        /// <summary>
        /// The folder name is passed unchanged to the DAO's FindAllByfolderPath.
        /// </summary>
        public List<ResourceModel> FindByFolderName(string folderName)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                return rdao.FindAllByfolderPath(folderName, conn);
            }
        }

        /// <summary>
        /// UpdateState sets a numeric state on one resource chosen by id or by path and returns the
        /// rows affected.
        /// </summary>
        public int UpdateState(long id, int state)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int rowCount = rdao.UpdateState(id, state, conn);
                    trans.Commit();
                    return rowCount;
                }
            }
        }

        public int UpdateState(string path, int state)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int rowCount = rdao.UpdateState(path, state, conn);
                    trans.Commit();
                    return rowCount;
                }
            }
        }

        /// <summary>
        /// The paths of the resources of these ids (ids without a record are left out).
        /// </summary>
        public List<string> GetFilesByIds(List<long> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                List<string> files = new List<string>();
                // Lookups run one by one on the same connection, so the output keeps the order of
                // ids and repeats a path when an id repeats. For example, ids [5, 9, 5] with no
                // record for 9 give [path of 5, path of 5].
                foreach (long id in ids)
                {
                    ResourceModel model = rdao.Find(id, conn);
                    if (model != null) files.Add(model.Path);
                }
                return files;
            }
        }

        /// <summary>
        /// 回收站中目录下的资源：ids为true时其id，否则其路径（小写）
        /// </summary>
        public List<string> GetRecycleBinFiles(string directory, bool ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                // Each recycled record becomes either its id as text or its path lower-cased with
                // the current culture. For example, with ids false the path "/Media/A.MP4" becomes
                // "/media/a.mp4".
                return rdao.FindRecycled(directory, conn).Select(r => ids ? r.Id.ToString() : r.Path.ToLower()).ToList();
            }
        }

        /// <summary>
        /// like path开头的folder个数
        /// </summary>
        /// <param name="likePath"></param>
        /// <returns></returns>
        public int GetCount(string likePath)
        {
            // The pattern is handed to the DAO unchanged, and whatever matching it applies is the
            // DAO's.
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                return rdao.GetCount(likePath, conn);
            }
        }
    }
}
