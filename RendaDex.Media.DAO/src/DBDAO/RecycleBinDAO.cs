/*
 * Keeps recycle bin entries and reads them with the name of what each one stands for. Reads start
 * from Select, which joins an entry to both the resource and the program table and wraps the
 * result as rb. A caller's filter and ordering therefore see Name beside the entry's own columns.
 * The count wraps the same query, so it agrees with the pages.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.CommonLibrary.Page;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The recycle bin (table recyclebin, alias rb in the callers' filters). Name is the name of the
    /// resource (ObjIdNumber) or of the program (ObjIdStr) the entry stands for.
    /// </summary>
    public class RecycleBinDAO : BaseDAO, IRecycleBinDAO
    {
        /// <summary>
        /// Left joins on both tables keep an entry whatever its kind; coalesce in Select takes the
        /// resource name first.
        /// </summary>
        private const string From = " from `recyclebin` rb left join `resource` r on r.`Id` = rb.`ObjIdNumber` left join `program` p on p.`Id` = rb.`ObjIdStr`";

        private const string Select = "select * from (select rb.*, coalesce(r.`Name`, p.`Name`) as `Name`" + From + ") rb";

        public void Add(RecycleBinModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            // The id is written back into the model before the insert, so the caller keeps the
            // stored key.
            Insert(conn, "recyclebin", model, "Id", "RecycleType", "ObjIdStr", "ObjIdNumber", "CreateTime", "CreateUserId", "ModifyTime", "ModifyUserId");
        }

        public int Delete(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Execute(conn, "delete from `recyclebin` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public List<RecycleBinModel> FindByIds(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Query<RecycleBinModel>(conn, Select + " where rb.`Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public IList<RecycleBinModel> PageFind(int start, int limit, string sort, string dir, string filter, DbConnection conn, params DbParameter[] parms)
        {
            string sql = Select + Where(filter) + PageHelper.OrderBy(sort, dir, "CreateTime");
            // A negative start or limit, such as -1, drops paging and returns every matching row.
            if (start < 0 || limit < 0)
                return Query<RecycleBinModel>(conn, sql, parms);
            // The paging parameters are appended after the caller's own parameters.
            return Query<RecycleBinModel>(conn, sql + " limit @pageStart, @pageLimit", parms.Concat(new[] { P("@pageStart", start), P("@pageLimit", limit) }).ToArray());
        }

        public int Count(string filter, DbConnection conn, params DbParameter[] parms)
        {
            return Count(conn, "select count(1) from (" + Select + Where(filter) + ") c", parms);
        }
    }
}
