/*
 * Keeps data sources in MySQL. GetCount and GetPage take the same filter text and parameters, so a
 * caller can count the matches once and then page through them. The page query also reads @start
 * and @limit from those parameters.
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
    /// Data sources (table datasource). A page query's filter is the caller's where text over the
    /// columns, with its parameters (which also carry @start and @limit).
    /// </summary>
    public class DatasourceDAO : BaseDAO, IDatasourceDAO
    {
        private static readonly string[] Columns = { "Name", "Src", "Remarks", "Type", "Status", "Time" };

        public string Add(DatasourceModel model, DbConnection connection)
        {
            // A caller-given id is kept; only a missing one is generated.
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(connection, "datasource", model, new[] { "Id" }.Concat(Columns).ToArray());
            return model.Id;
        }

        /// <summary>
        /// Writes the name, source, remarks and type; the state and time stay.
        /// </summary>
        public void Modify(DatasourceModel model, DbConnection connection)
        {
            // Status and Time are not written, so an edit does not change them.
            Update(connection, "datasource", model, "Id", "Name", "Src", "Remarks", "Type");
        }

        public void Delete(string id, DbConnection connection)
        {
            Execute(connection, "delete from `datasource` where `Id` = @id", P("@id", id));
        }

        public void Delete(List<string> ids, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            Execute(connection, "delete from `datasource` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public DatasourceModel FindById(string id, DbConnection connection)
        {
            return QueryOne<DatasourceModel>(connection, "select * from `datasource` where `Id` = @id", P("@id", id));
        }

        public int GetCount(DbConnection connection, string filter, DbParameter[] parameters)
        {
            return Count(connection, "select count(1) from `datasource`" + Where(filter), parameters);
        }

        public IList<DatasourceModel> GetPage(int start, int limit, string sort, string direction, string filter, DbParameter[] parameters, DbConnection connection)
        {
            // Sorting goes through PageHelper.OrderBy with Name as the fallback column. parameters
            // must hold @start and @limit; e.g. 20 and 10 return rows 21 to 30.
            return Query<DatasourceModel>(connection, "select * from `datasource`" + Where(filter) + PageHelper.OrderBy(sort, direction, "Name") + " limit @start, @limit", parameters);
        }

        public IList<DatasourceModel> List(DbConnection connection)
        {
            // All data sources, ordered by name, without paging.
            return Query<DatasourceModel>(connection, "select * from `datasource` order by `Name`");
        }
    }
}
