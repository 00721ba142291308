using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The recycle bin of resources and programs: entries are added when an object is removed,
    /// read page by page, deleted when the object is restored (undo) or deleted for good.
    /// </summary>
    public class RecycleBinService : BaseService
    {
        private IRecycleBinDAO rbdao;

        public RecycleBinService()
            : base()
        {
            rbdao = GetDAO("RecycleBinDAO") as IRecycleBinDAO;
        }

        public bool Add(List<RecycleBinModel> models)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (RecycleBinModel model in models)
                        rbdao.Add(model, conn);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// A page of entries; start or limit below 0 gives all entries of the filter, whose values
        /// are the parameters parms.
        /// </summary>
        public IList<RecycleBinModel> PageFind(int start, int limit, string sort, string dir, string filter, ref int total, params DbParameter[] parms)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                total = rbdao.Count(filter, conn, parms);
                return rbdao.PageFind(start, limit, sort, dir, filter, conn, parms);
            }
        }

        public bool Delete(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    int count = rbdao.Delete(ids, conn);
                    trans.Commit();
                    return count > 0;
                }
            }
        }

        /// <summary>
        /// The resource ids and program ids the entries stand for.
        /// </summary>
        public void GetDelIds(List<string> ids, ref List<long> resourceIds, ref List<string> progIds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                foreach (RecycleBinModel model in rbdao.FindByIds(ids, conn))
                {
                    if (model.ObjIdNumber.HasValue)
                        resourceIds.Add(model.ObjIdNumber.Value);
                    else if (!string.IsNullOrEmpty(model.ObjIdStr))
                        progIds.Add(model.ObjIdStr);
                }
            }
        }
    }
}
