/*
 * Declares storage of data sources: add, change, and delete one or many, find by id, count or page
 * them with a caller-built filter and its parameters, or list them all.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IDatasourceDAO
    {
        string Add(DatasourceModel model, DbConnection connection);
        void Modify(DatasourceModel model, DbConnection connection);
        void Delete(string id, DbConnection connection);
        void Delete(List<string> ids, DbConnection connection);
        DatasourceModel FindById(string id, DbConnection connection);
        int GetCount(DbConnection connection, string filter, DbParameter[] parameters);
        IList<DatasourceModel> GetPage(int start, int limit, string sort, string direction, string filter, DbParameter[] parameters, DbConnection connection);
        IList<DatasourceModel> List(DbConnection connection);
    }
}
