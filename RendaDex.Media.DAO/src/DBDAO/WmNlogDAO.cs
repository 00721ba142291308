using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The ward-media log records (table wmnlog).
    /// </summary>
    public class WmNlogDAO : BaseDAO, IWmNlogDAO
    {
        /// <summary>
        /// The newest 1000 records in the state (of any state when none is given), newest first.
        /// </summary>
        public List<WmNlogModel> GetWmNlog(string state, DbConnection conn)
        {
            return Query<WmNlogModel>(conn, "select * from `wmnlog` where @state is null or @state = '' or `State` = @state order by `Id` desc limit 1000", P("@state", state));
        }
    }
}
