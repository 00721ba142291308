/*
 * Stores and queries action log entries in MySQL. The private Where builds the shared condition
 * text and fills the parameter list in the same step. The first Find, the keyword Find and delete
 * each pass that same list to their statement, so text and parameters always line up. Add, the
 * first Find and delete run on the caller's connection; the keyword Find makes its own from
 * DbHelper.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.File;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Action log (table actionlog). Date ranges are whole days: from beginDate's day to the end
    /// of endDate's day. businessTypes is a comma-separated list of log types (empty: all);
    /// uname, when given, keeps one user's entries.
    /// </summary>
    public class ActionLogDAO : BaseDAO, IActionLogDAO
    {
        public string Add(DbConnection con, ActionLogModel model)
        {
            // An unset Time is stamped with the current time; CreateTime is always the current
            // time.
            if (model.Time == DateTime.MinValue) model.Time = DateTime.Now;
            Execute(con, "insert into `actionlog` (`Id`,`Type`,`Account`,`UserName`,`Ip`,`Actions`,`Time`,`CreateTime`) values (@Id,@Type,@Account,@UserName,@Ip,@Actions,@Time,@CreateTime)",
                P("@Id", model.Id), P("@Type", model.Type), P("@Account", model.Account), P("@UserName", model.UserName),
                P("@Ip", model.Ip), P("@Actions", model.Actions), P("@Time", model.Time), P("@CreateTime", DateTime.Now));
            // The id comes from the caller; nothing here generates one.
            return model.Id;
        }

        private static string Where(string businessTypes, DateTime beginDate, DateTime endDate, string uname, List<DbParameter> parms)
        {
            // The end is exclusive. beginDate at any hour becomes midnight of its day, and endDate
            // on day E becomes midnight of day E+1, so all of day E is included.
            string where = "`Time` >= @begin and `Time` < @end";
            parms.Add(P("@begin", beginDate.Date));
            parms.Add(P("@end", endDate.Date.AddDays(1)));
            if (!string.IsNullOrEmpty(businessTypes))
            {
                // Types are split on commas, empties are dropped and each is trimmed, so "login,
                // upload" matches either type.
                var types = businessTypes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim());
                where += " and `Type` in (" + InList(types, parms) + ")";
            }
            if (!string.IsNullOrEmpty(uname))
            {
                where += " and `UserName` = @uname";
                parms.Add(P("@uname", uname));
            }
            return where;
        }

        public List<ActionLogModel> Find(DbConnection con, string businessTypes, DateTime beginDate, DateTime endDate, string uname)
        {
            var parms = new List<DbParameter>();
            string where = Where(businessTypes, beginDate, endDate, uname, parms);
            return Query<ActionLogModel>(con, "select * from `actionlog` where " + where + " order by `Time` desc", parms.ToArray());
        }

        /// <summary>
        /// Entries whose account, user name or action text holds keyWord.
        /// </summary>
        public List<ActionLogModel> Find(string keyWord, DateTime beginDate, DateTime endDate, string uname)
        {
            using (DbConnection con = DbHelper.Provider.Factory.CreateConnection())
            {
                con.ConnectionString = DbHelper.ConnectionString;
                var parms = new List<DbParameter>();
                // Passing null types leaves the type filter off, so only the time range and the
                // user narrow the keyword search.
                string where = Where(null, beginDate, endDate, uname, parms);
                where += " and (`Account` like concat('%',@key,'%') or `UserName` like concat('%',@key,'%') or `Actions` like concat('%',@key,'%'))";
                parms.Add(P("@key", keyWord));
                return Query<ActionLogModel>(con, "select * from `actionlog` where " + where + " order by `Time` desc", parms.ToArray());
            }
        }

        public bool delete(DbConnection con, string businessTypes, DateTime beginDate, DateTime endDate, string uname)
        {
            var parms = new List<DbParameter>();
            string where = Where(businessTypes, beginDate, endDate, uname, parms);
            Execute(con, "delete from `actionlog` where " + where, parms.ToArray());
            // Answers true whatever number of rows was removed.
            return true;
        }
    }
}
