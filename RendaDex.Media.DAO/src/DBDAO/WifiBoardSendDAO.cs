/*
 * Keeps the queue of program sends waiting for boards, the history of sends made, and data
 * contexts with their board bindings and the database views they read. A send leaves the queue
 * through MoveToHis, which writes the history row before deleting the queued one. Data contexts
 * get their auto ids back from the database, so they can then be bound to boards by mac. Paged
 * reads count and page with one filter and take the offset and then the row count.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Programs waiting to go to boards (table wifiboardsend) and what went (wifiboardsendhis).
    /// </summary>
    public class WifiBoardSendDAO : BaseDAO, IWifiBoardSendDAO
    {
        private static readonly string[] Columns = { "cmdid", "mac", "name", "createtime", "sendtime", "programid", "programname", "synchronizecontents", "thumbnail", "refreshside", "pattern" };
        private static readonly string[] HisColumns = { "cmdid", "mac", "name", "programid", "programname", "synchronizecontents", "snapshot", "sendtime", "updatetime", "sender", "state", "refreshside", "remark" };

        public int Add(DbConnection con, IList<WifiBoardSend> model)
        {
            // Inserts each send with its own statement and sums the Insert results.
            return model.Sum(m => Insert(con, "wifiboardsend", m, Columns));
        }

        public int Delete(DbConnection con, string mac)
        {
            return Execute(con, "delete from `wifiboardsend` where `mac` = @mac", P("@mac", mac));
        }

        public WifiBoardSend Get(DbConnection con, int id)
        {
            return QueryOne<WifiBoardSend>(con, "select * from `wifiboardsend` where `id` = @id", P("@id", id));
        }

        /// <summary>
        /// The board's sends made between the times, newest first.
        /// </summary>
        public IList<WifiBoardSend> Get(DbConnection con, string mac, DateTime starttime, DateTime endtime, int start, int limit, out int total)
        {
            // Both ends of the range are inclusive; the count and the page share where and parms,
            // so total matches.
            const string where = " where `mac` = @mac and `createtime` >= @st and `createtime` <= @et";
            DbParameter[] parms = { P("@mac", mac), P("@st", starttime), P("@et", endtime) };
            total = Count(con, "select count(1) from `wifiboardsend`" + where, parms);
            return Query<WifiBoardSend>(con, "select * from `wifiboardsend`" + where + " order by `createtime` desc limit " + start + "," + limit, parms);
        }

        /// <summary>
        /// What went to boards between the times, newest first; mac (empty: every board) matches a
        /// board's mac or part of its name.
        /// </summary>
        public IList<WifiBoardSendHis> GetHis(DbConnection con, string mac, DateTime starttime, DateTime endtime, int start, int limit, out int total)
        {
            // An empty mac drops the board test, though @mac and @like are still bound. With mac
            // 3F, a row matches when its mac is 3F or its name contains 3F.
            string where = " where `updatetime` >= @st and `updatetime` <= @et" + (string.IsNullOrEmpty(mac) ? string.Empty : " and (`mac` = @mac or `name` like @like)");
            DbParameter[] parms = { P("@st", starttime), P("@et", endtime), P("@mac", mac), P("@like", "%" + mac + "%") };
            total = Count(con, "select count(1) from `wifiboardsendhis`" + where, parms);
            return Query<WifiBoardSendHis>(con, "select * from `wifiboardsendhis`" + where + " order by `updatetime` desc limit " + start + "," + limit, parms);
        }

        public WifiBoardSendHis GetRecentHis(DbConnection con, string mac, DateTime starttime, DateTime endtime, int start, int limit)
        {
            int total;
            // The first row of the requested page, so with start 0 it is the latest in the window,
            // and null when the window is empty; the total is discarded.
            return GetHis(con, mac, starttime, endtime, start, limit, out total).FirstOrDefault();
        }

        public object GetScala(DbConnection con, string mac)
        {
            // Shows whether the board has a queued send; with limit 1 and no order, which of
            // several ids comes back is not fixed.
            return Scalar(con, "select `id` from `wifiboardsend` where `mac` = @mac limit 1", P("@mac", mac));
        }

        /// <summary>
        /// Keeps his and drops the board's send of that program.
        /// </summary>
        public void MoveToHis(DbConnection con, WifiBoardSendHis his)
        {
            // The history row goes in first, so a failing insert leaves the queued send in place;
            // the delete then removes every queued send of this board and program.
            Insert(con, "wifiboardsendhis", his, HisColumns);
            Execute(con, "delete from `wifiboardsend` where `mac` = @mac and `programid` = @programid", P("@mac", his.mac), P("@programid", his.programid));
        }

        public int Update(DbConnection con, WifiBoardSend model)
        {
            return Update(con, "wifiboardsend", model, "id", Columns);
        }
    }

    /// <summary>
    /// Data contexts of board programs (table wifiboarddatacontext), bound to boards by mac
    /// (table wifiboarddatacontextbind); the views they read and the views' column comments.
    /// </summary>
    public class WifiBoardDataContextDAO : BaseDAO, IWifiboardDataContextDAO
    {
        private const string Select = "select * from `wifiboarddatacontext`";

        public int Add(DbConnection con, List<WifiBoardDataContext> data)
        {
            foreach (WifiBoardDataContext d in data)
            {
                // A context without a modify time gets now; a time already set is kept, whereas
                // Update always stamps now.
                if (d.modifytime == null) d.modifytime = DateTime.Now;
                Insert(con, "wifiboarddatacontext", d, "name", "catalog", "content", "modifytime");
                // last_insert_id() on the same connection, right after each insert, gives that
                // row's auto id; it is written back so the caller can bind the context to boards.
                d.id = Convert.ToInt32(Scalar(con, "select last_insert_id()"));
            }
            // The list's length, not a count of the rows inserted.
            return data.Count;
        }

        public int BindDatacontextToBoard(DbConnection con, string mac, WifiBoardDataContext data)
        {
            // replace into swaps out a row that clashes on a unique key instead of adding another.
            return Execute(con, "replace into `wifiboarddatacontextbind` (`mac`, `datacontextid`) values (@mac, @id)", P("@mac", mac), P("@id", data.id));
        }

        public void CreateOrReplaceVIEW(DbConnection con, string sql, string name)
        {
            // Backticks in name are doubled so the name stays one quoted identifier; sql is
            // appended exactly as passed in.
            Execute(con, "create or replace view `" + name.Replace("`", "``") + "` as " + sql);
        }

        public int Delete(DbConnection con, WifiBoardDataContext m)
        {
            // The bindings go first, so none are left pointing at a removed context.
            Execute(con, "delete from `wifiboarddatacontextbind` where `datacontextid` = @id", P("@id", m.id));
            return Execute(con, "delete from `wifiboarddatacontext` where `id` = @id", P("@id", m.id));
        }

        public void DropView(DbConnection con, string name)
        {
            Execute(con, "drop view if exists `" + name.Replace("`", "``") + "`");
        }

        public WifiBoardDataContext Get(DbConnection con, long id)
        {
            return QueryOne<WifiBoardDataContext>(con, Select + " where `id` = @id", P("@id", id));
        }

        public IList<WifiBoardDataContext> Get(DbConnection con, string mac)
        {
            return Query<WifiBoardDataContext>(con, "select d.* from `wifiboarddatacontext` d join `wifiboarddatacontextbind` b on b.`datacontextid` = d.`id` where b.`mac` = @mac", P("@mac", mac));
        }

        public IList<WifiBoardDataContext> GetAll(DbConnection con)
        {
            return Query<WifiBoardDataContext>(con, Select + " order by `id`");
        }

        /// <summary>
        /// The columns of the database's views, which data contexts read.
        /// </summary>
        public IList<Information_Schema> GetColumns(DbConnection con)
        {
            // Joins columns to views so that only view columns come back, limited to the current
            // schema by database(), in view order and then column order.
            return Query<Information_Schema>(con, "select c.TABLE_NAME, c.COLUMN_NAME, c.COLUMN_COMMENT from information_schema.columns c join information_schema.views v on v.TABLE_SCHEMA = c.TABLE_SCHEMA and v.TABLE_NAME = c.TABLE_NAME where c.TABLE_SCHEMA = database() order by c.TABLE_NAME, c.ORDINAL_POSITION");
        }

        public IList<wifiboardviewcomment> GetComment(DbConnection con, string source)
        {
            return Query<wifiboardviewcomment>(con, "select * from `wifiboardviewcomment` where `source` = @source", P("@source", source));
        }

        public int RemoveBind(DbConnection con, string mac)
        {
            return Execute(con, "delete from `wifiboarddatacontextbind` where `mac` = @mac", P("@mac", mac));
        }

        public int Rename(DbConnection con, WifiBoardDataContext m)
        {
            return Execute(con, "update `wifiboarddatacontext` set `name` = @name where `id` = @id", P("@name", m.name), P("@id", m.id));
        }

        public int Update(DbConnection con, WifiBoardDataContext data)
        {
            return Execute(con, "update `wifiboarddatacontext` set `content` = @content, `modifytime` = @time where `id` = @id", P("@content", data.content), P("@time", DateTime.Now), P("@id", data.id));
        }
    }
}
