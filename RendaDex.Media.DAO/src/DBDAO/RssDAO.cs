using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// RSS sources (table rss): a name and its value, the address of the feed. Rows are found by
    /// name; RssID is the table's own number.
    /// </summary>
    public class RssDAO : BaseDAO, IRssDAO
    {
        public void Add(RssModel model, DbConnection conn)
        {
            Insert(conn, "rss", model, "RssName", "RssValue", "UpdateTime");
        }

        public void Delete(string rssName, DbConnection conn)
        {
            Execute(conn, "delete from `rss` where `RssName` = @name", P("@name", rssName));
        }

        /// <summary>
        /// The value of the source of that name; null when there is none.
        /// </summary>
        public string FindByName(string rssName, DbConnection conn)
        {
            return Scalar(conn, "select `RssValue` from `rss` where `RssName` = @name limit 1", P("@name", rssName)) as string;
        }

        public List<RssModel> LoadAll(DbConnection conn)
        {
            return Query<RssModel>(conn, "select * from `rss` order by `RssID`");
        }

        public void UpdateRssValue(RssModel model, DbConnection conn)
        {
            Execute(conn, "update `rss` set `RssValue` = @value, `UpdateTime` = @time where `RssName` = @name",
                P("@value", model.RssValue), P("@time", model.UpdateTime), P("@name", model.RssName));
        }

        public bool selectByRssName(string rssName, DbConnection conn)
        {
            return Count(conn, "select count(1) from `rss` where `RssName` = @name", P("@name", rssName)) > 0;
        }
    }
}
