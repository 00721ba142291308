/*
 * Declares a single query that lists WmNlogModel rows for a given state.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmNlogDAO
    {
        List<WmNlogModel> GetWmNlog(string state, DbConnection conn);
    }
}
