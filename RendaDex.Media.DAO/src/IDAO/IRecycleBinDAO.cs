/*
 * Declares recycle bin data access on a DbConnection the caller passes in.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IRecycleBinDAO
    {
        void Add(RecycleBinModel model, DbConnection conn);
        int Delete(List<string> ids, DbConnection conn);
        List<RecycleBinModel> FindByIds(List<string> ids, DbConnection conn);
        /// <summary>
        /// Takes the same filter and parameters as Count, so a page and its total come from one set
        /// of arguments.
        /// </summary>
        IList<RecycleBinModel> PageFind(int start, int limit, string sort, string dir, string filter, DbConnection conn, params DbParameter[] parms);
        int Count(string filter, DbConnection conn, params DbParameter[] parms);
    }
}
