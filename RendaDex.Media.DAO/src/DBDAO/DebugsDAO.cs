using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Debug and error lines of the players (table debug): the whole line as content, the
    /// uploaded file's name as item.
    /// </summary>
    public class DebugsDAO : BaseDAO, IDebugsDAO
    {
        public DataTable NewMemoryTable()
        {
            DataTable table = new DataTable("debug");
            table.Columns.Add("debugdate", typeof(DateTime));
            table.Columns.Add("item", typeof(string));
            table.Columns.Add("content", typeof(string));
            table.Columns.Add("deviceID", typeof(string));
            return table;
        }

        public void Insert(DataTable table, DbConnection cn)
        {
            Insert(cn, table);
        }

        /// <summary>
        /// The lines of the player's files named in filenames from start on, oldest first.
        /// </summary>
        public List<string> FindRecent(string deviceId, DateTime start, string[] filenames, DbConnection cn)
        {
            var parms = new List<DbParameter> { P("@deviceId", deviceId), P("@start", start) };
            return Strings(cn, "select `content` from `debug` where `deviceID` = @deviceId and `debugdate` >= @start and `item` in (" + InList(filenames, parms) + ") order by `debugdate`", parms.ToArray());
        }

        public void Clear(string deviceId, DbConnection cn)
        {
            Execute(cn, "delete from `debug` where `deviceID` = @deviceId", P("@deviceId", deviceId));
        }
    }
}
