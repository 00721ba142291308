/*
 * Stores e-ink boards keyed by mac, the groups that boards and programs are filed under, and
 * programs with their content. Boards arrive in two ways: ReplaceInto writes whole rows, while
 * Report touches only the columns a board reports, and ReportOrNew falls back to a full insert
 * when no row was updated. One group class serves two tables through the overridden Table name.
 * Paged reads run a count and then a page over the same filter, and limit takes the offset and
 * then the row count.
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
    /// Wifi (e-ink) boards (table wifiboard, one row a mac).
    /// </summary>
    public class WifiBoardDAO : BaseDAO, IWifiBoardDAO
    {
        /// <summary>
        /// These are also property names of WifiBoardModel: ReplaceInto reads each value by
        /// reflection under these exact names.
        /// </summary>
        private static readonly string[] Columns = { "mode", "name", "groupid", "mac", "battery", "width", "height", "epdsize", "planes", "sleeptime", "version", "model", "manufacturer", "temperature", "downloadstate", "lastreporttime" };
        /// <summary>
        /// The subset Report updates; mode, name, groupid and the display sizes are left as they
        /// are.
        /// </summary>
        private static readonly string[] ReportColumns = { "battery", "temperature", "version", "model", "manufacturer", "downloadstate", "lastreporttime" };

        public int Delete(DbConnection con, WifiBoardModel m)
        {
            return Execute(con, "delete from `wifiboard` where `mac` = @mac", P("@mac", m.mac));
        }

        public int Delete(DbConnection con, ICollection<string> macs)
        {
            var parms = new List<DbParameter>();
            return Execute(con, "delete from `wifiboard` where `mac` in (" + InList(macs, parms) + ")", parms.ToArray());
        }

        public IList<WifiBoardModel> GetAll(DbConnection con, out int total, int start, int limit, string[] macs)
        {
            var parms = new List<DbParameter>();
            // A null or empty macs means every board; the count and the page share one where and
            // one parameter list, so total matches the rows paged over.
            string where = macs == null || macs.Length == 0 ? string.Empty : " where `mac` in (" + InList(macs, parms) + ")";
            total = Count(con, "select count(1) from `wifiboard`" + where, parms.ToArray());
            return Query<WifiBoardModel>(con, "select * from `wifiboard`" + where + " order by `name` limit " + start + "," + limit, parms.ToArray());
        }

        public IList<WifiBoardModel> GetByGroupid(DbConnection con, int groupid, int start, int limit, out int total)
        {
            total = Count(con, "select count(1) from `wifiboard` where `groupid` = @g", P("@g", groupid));
            return Query<WifiBoardModel>(con, "select * from `wifiboard` where `groupid` = @g order by `name` limit " + start + "," + limit, P("@g", groupid));
        }

        public int MoveGroup(DbConnection con, string[] macs, int groupid)
        {
            var parms = new List<DbParameter> { P("@g", groupid) };
            return Execute(con, "update `wifiboard` set `groupid` = @g where `mac` in (" + InList(macs, parms) + ")", parms.ToArray());
        }

        public int Rename(DbConnection con, string name, string mac)
        {
            return Execute(con, "update `wifiboard` set `name` = @name where `mac` = @mac", P("@name", name), P("@mac", mac));
        }

        /// <summary>
        /// Writes each board whole, in place of the row of its mac.
        /// </summary>
        public int ReplaceInto(DbConnection con, WifiBoardModel[] model)
        {
            // Built once for all boards; each placeholder is @ followed by the column name.
            string sql = string.Format("replace into `wifiboard` ({0}) values ({1})", string.Join(",", Columns.Select(c => "`" + c + "`")), string.Join(",", Columns.Select(c => "@" + c)));
            // GetProperty is case-sensitive, so a column whose name differs from its property's
            // yields null and GetValue throws. replace into removes any row that clashes on a
            // unique key and inserts a fresh one, so columns outside Columns fall back to their
            // defaults. The result sums each board's Execute result.
            return model.Sum(m => Execute(con, sql, Columns.Select(c => P("@" + c, typeof(WifiBoardModel).GetProperty(c).GetValue(m, null))).ToArray()));
        }

        /// <summary>
        /// The state a board reports (battery, temperature, version, ...), on its row.
        /// </summary>
        public int Report(DbConnection con, WifiBoardModel m)
        {
            // A report without a time gets the current local time, and that time is written to the
            // row.
            if (m.lastreporttime == null) m.lastreporttime = DateTime.Now;
            return Update(con, "wifiboard", m, "mac", ReportColumns);
        }

        public int ReportOrNew(DbConnection con, WifiBoardModel m)
        {
            int n = Report(con, m);
            // When Report updates no row, the board is inserted with every column of Columns.
            return n > 0 ? n : Insert(con, "wifiboard", m, Columns);
        }
    }

    /// <summary>
    /// Groups of boards (table wifiboardgroup) and of programs (table wifiboardprogramgroup); the
    /// root group has id -1.
    /// </summary>
    public class WifiBoardGroupDAO : BaseDAO, IWifiBoardGroupDAO, IWifiBoardProgramGroup
    {
        /// <summary>
        /// Every statement of the class names its table through this, so the program-group subclass
        /// reuses all of it on its own table.
        /// </summary>
        protected virtual string Table { get { return "wifiboardgroup"; } }

        public int Add(DbConnection con, WifiBoardGroup g)
        {
            Insert(con, Table, g, "name", "parentid", "modifytime", "modifyuser");
            // last_insert_id() is per connection, so it must run on the same connection right
            // after the insert to return the new group's auto id.
            return Convert.ToInt32(Scalar(con, "select last_insert_id()"));
        }

        public int Delete(DbConnection con, WifiBoardGroup g)
        {
            return Execute(con, "delete from `" + Table + "` where `id` = @id", P("@id", g.id));
        }

        public List<WifiBoardGroup> GetAll(DbConnection con)
        {
            return Query<WifiBoardGroup>(con, "select * from `" + Table + "` order by `id`");
        }

        IList<WifiBoardGroup> IWifiBoardProgramGroup.GetAll(DbConnection con)
        {
            return GetAll(con);
        }

        public void Initialize(DbConnection con, WifiBoardGroup root)
        {
            // insert ignore leaves an existing row with that id as it is instead of failing, so
            // calling this again changes nothing.
            Execute(con, "insert ignore into `" + Table + "` (`id`, `name`) values (@id, @name)", P("@id", root.id), P("@name", root.name));
        }

        public int Rename(DbConnection con, WifiBoardGroup g)
        {
            // A group with no modify time gets now.
            return Execute(con, "update `" + Table + "` set `name` = @name, `modifytime` = @time where `id` = @id", P("@name", g.name), P("@time", g.modifytime ?? DateTime.Now), P("@id", g.id));
        }

        public IList<WifiBoardProgram> GetGroupPrograms(DbConnection con, int groupid)
        {
            // Uses the program Select whatever Table is, so it lists programs whose categoryid is
            // this group id.
            return Query<WifiBoardProgram>(con, WifiBoardProgramDAO.Select + " where p.`categoryid` = @g order by p.`name`", P("@g", groupid));
        }
    }

    public class WifiBoardProgramGroupDAO : WifiBoardGroupDAO
    {
        protected override string Table { get { return "wifiboardprogramgroup"; } }
    }

    /// <summary>
    /// Board programs (table wifiboardprogram; categoryName from its program group) and their
    /// content (table wifiboardprogramcontent).
    /// </summary>
    public class WifiBoardProgramDAO : BaseDAO, IwifiboardProgramDAO, IWifiBoardProgramContent
    {
        /// <summary>
        /// The left join keeps programs whose group is missing, with categoryName null.
        /// </summary>
        internal const string Select = "select p.*, g.`name` as categoryName from `wifiboardprogram` p left join `wifiboardprogramgroup` g on g.`id` = p.`categoryid`";
        /// <summary>
        /// id must stay first: Update skips the first entry and uses id only as the key.
        /// </summary>
        private static readonly string[] Columns = { "id", "name", "type", "modifyTime", "modifyUserId", "remark", "T1", "T2", "T3", "bak", "categoryid" };

        public int Add(WifiBoardProgram program, DbConnection con)
        {
            return Insert(con, "wifiboardprogram", program, Columns);
        }

        public int Delete(string id, DbConnection con)
        {
            return Execute(con, "delete from `wifiboardprogram` where `id` = @id", P("@id", id));
        }

        public WifiBoardProgram Get(string id, DbConnection con)
        {
            return QueryOne<WifiBoardProgram>(con, Select + " where p.`id` = @id", P("@id", id));
        }

        public IList<WifiBoardProgram> Search(string name, int start, int limit, out int total, DbConnection con)
        {
            string where = string.IsNullOrEmpty(name) ? string.Empty : " where p.`name` like @name";
            // The parameter is always bound, but the where appears only for a non-empty name; both
            // queries alias the table as p, so one where fits each.
            DbParameter[] parms = { P("@name", "%" + name + "%") };
            total = Count(con, "select count(1) from `wifiboardprogram` p" + where, parms);
            return Query<WifiBoardProgram>(con, Select + where + " order by p.`modifyTime` desc limit " + start + "," + limit, parms);
        }

        public int Update(WifiBoardProgram program, DbConnection con)
        {
            return Update(con, "wifiboardprogram", program, "id", Columns.Skip(1).ToArray());
        }

        public int Add(DbConnection con, WifiBoardProgramContent content)
        {
            return Insert(con, "wifiboardprogramcontent", content, "programid", "content", "thumbnail");
        }

        public void Delete(DbConnection con, WifiBoardProgramContent content)
        {
            // Removes every content row of the program, not only one.
            Execute(con, "delete from `wifiboardprogramcontent` where `programid` = @id", P("@id", content.programid));
        }

        public WifiBoardProgramContent GetContent(DbConnection con, string programid)
        {
            return QueryOne<WifiBoardProgramContent>(con, "select * from `wifiboardprogramcontent` where `programid` = @id", P("@id", programid));
        }
    }
}
