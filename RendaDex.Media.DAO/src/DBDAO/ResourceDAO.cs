/*
 * Reads and writes resource rows by numeric id or by path, including prefix searches for a
 * folder's contents and for the part of them held in the recycle bin. Insert and Update share one
 * list of writable columns.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Media resources (table resource), one row per file of the library, addressed by its number
    /// id or by its path under the web root (e.g. /opt/resources/admin/a.jpg).
    /// </summary>
    public class ResourceDAO : BaseDAO, IResourceDAO
    {
        /// <summary>
        /// Id is not in this list: Insert puts it in front, and Update uses it as the key.
        /// </summary>
        private static readonly string[] Columns = { "Name", "Path", "Size", "Extension", "Category", "Hash", "ModifyTime", "ModifyUser", "Duration", "State" };

        public int Delete(long id, DbConnection conn)
        {
            return Execute(conn, "delete from `resource` where `Id` = @id", P("@id", id));
        }

        public int Delete(string path, DbConnection conn)
        {
            return Execute(conn, "delete from `resource` where `Path` = @path", P("@path", path));
        }

        public int Delete(List<long> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // The numeric ids are turned into strings for InList.
            return Execute(conn, "delete from `resource` where `Id` in (" + InList(ids.Select(i => i.ToString()), parms) + ")", parms.ToArray());
        }

        public ResourceModel Find(long id, DbConnection conn)
        {
            return QueryOne<ResourceModel>(conn, "select * from `resource` where `Id` = @id", P("@id", id));
        }

        public ResourceModel Find(string path, DbConnection conn)
        {
            return QueryOne<ResourceModel>(conn, "select * from `resource` where `Path` = @path", P("@path", path));
        }

        public List<ResourceModel> FindAll(DbConnection conn)
        {
            return Query<ResourceModel>(conn, "select * from `resource` order by `Path`");
        }

        public List<ResourceModel> FindAllByfolderPath(string folderName, DbConnection conn)
        {
            // The folder is given without a trailing slash and '/%' is added. So
            // "/opt/resources/admin" finds "/opt/resources/admin/a.jpg" and files in deeper
            // folders, but not a row whose path is the folder itself.
            return Query<ResourceModel>(conn, "select * from `resource` where `Path` like concat(@folder, '/%') order by `Path`", P("@folder", folderName));
        }

        /// <summary>
        /// The resources under the folder that the recycle bin holds.
        /// </summary>
        public List<ResourceModel> FindRecycled(string folderName, DbConnection conn)
        {
            // The inner join keeps only resources that have a recycle bin entry pointing at their
            // Id.
            return Query<ResourceModel>(conn, "select r.* from `resource` r join `recyclebin` rb on rb.`ObjIdNumber` = r.`Id` where r.`Path` like concat(@folder, '/%')", P("@folder", folderName));
        }

        public int GetCount(string likePath, DbConnection conn)
        {
            // Unlike the folder queries, no slash is added here, so "/opt/res" also counts paths
            // that begin "/opt/resources".
            return Count(conn, "select count(1) from `resource` where `Path` like concat(@path, '%')", P("@path", likePath));
        }

        public int Insert(ResourceModel model, DbConnection conn)
        {
            // Id is written from the model, so the caller must set it; no id is generated here.
            return Insert(conn, "resource", model, new[] { "Id" }.Concat(Columns).ToArray());
        }

        public int Update(ResourceModel model, DbConnection conn)
        {
            return Update(conn, "resource", model, "Id", Columns);
        }

        public int Update(List<ResourceModel> models, DbConnection conn)
        {
            // Runs one update per model and returns the sum of their results.
            return models.Sum(m => Update(m, conn));
        }

        public int UpdateState(long id, int state, DbConnection conn)
        {
            return Execute(conn, "update `resource` set `State` = @state where `Id` = @id", P("@state", state), P("@id", id));
        }

        public int UpdateState(string path, int state, DbConnection conn)
        {
            return Execute(conn, "update `resource` set `State` = @state where `Path` = @path", P("@state", state), P("@path", path));
        }
    }
}
