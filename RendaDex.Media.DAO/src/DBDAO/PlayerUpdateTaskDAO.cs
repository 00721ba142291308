/*
 * Stores and reads the update tasks of table playerupdatetask. Reads by id or by package join the
 * player table on Mac to fill PlayerName, while the reads by device use the task table alone. The
 * page and the count by package share one where clause, built from the package name plus the
 * caller's filter and the parameters cleaned by Given, so the total matches the pages. Finishing,
 * failing or marking a task unknown all go through SetState, which also stamps FinishTime.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.CommonLibrary.Page;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Update tasks (table playerupdatetask): a package to install on the player whose DeviceId is
    /// the task's Mac. State: 0 not finished, 1 finished, 2 error, 3 unknown. PlayerName comes from
    /// the player. FindPageByPackPath names the player table `player`; the caller's filterString
    /// (" and deviceId like ...") is appended to its where clause as it is.
    /// </summary>
    public class PlayerUpdateTaskDAO : BaseDAO, IPlayerUpdateTaskDAO
    {
        public const int Unfinished = 0, Finished = 1, Error = 2, Unknown = 3;

        /// <summary>
        /// Id is not in this list: Update uses Id as the key and sets these columns, while Add puts
        /// Id in front of them.
        /// </summary>
        private static readonly string[] Columns = { "Mac", "PackageName", "CreateTime", "FinishTime", "State", "Remark", "Bak0", "Bak1", "Bak2" };

        /// <summary>
        /// A left join, so a task whose Mac matches no player still comes back, with PlayerName
        /// null.
        /// </summary>
        private const string WithPlayer = "select t.*, player.`Name` as PlayerName from `playerupdatetask` t left join `player` player on player.`DeviceId` = t.`Mac`";

        public string Add(PlayerUpdateTaskModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "playerupdatetask", model, new[] { "Id" }.Concat(Columns).ToArray());
            // Returned after being filled in, so a caller that left Id empty learns the new one.
            return model.Id;
        }

        public void DeleteByIDSet(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            Execute(conn, "delete from `playerupdatetask` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public List<PlayerUpdateTaskModel> FindAllByPackageName(string packageName, DbConnection conn)
        {
            return Query<PlayerUpdateTaskModel>(conn, WithPlayer + " where t.`PackageName` = @packageName order by t.`CreateTime` desc", P("@packageName", packageName));
        }

        public PlayerUpdateTaskModel FindByID(string id, DbConnection conn)
        {
            return QueryOne<PlayerUpdateTaskModel>(conn, WithPlayer + " where t.`Id` = @id", P("@id", id));
        }

        public PlayerUpdateTaskModel FindByPackageName(string packageName, DbConnection conn)
        {
            // The same query as FindAllByPackageName, with no limit; QueryOne turns it into a
            // single model.
            return QueryOne<PlayerUpdateTaskModel>(conn, WithPlayer + " where t.`PackageName` = @packageName order by t.`CreateTime` desc", P("@packageName", packageName));
        }

        public PlayerUpdateTaskModel FindLastUpdateTaskByDeviceId(string deviceId, DbConnection connection)
        {
            // Returns the newest task of the device in any state, without PlayerName;
            // GetUnfinishedTaskByMac narrows the same query to the unfinished state.
            return QueryOne<PlayerUpdateTaskModel>(connection, "select * from `playerupdatetask` where `Mac` = @mac order by `CreateTime` desc limit 1", P("@mac", deviceId));
        }

        private static List<DbParameter> Given(string packageName, DbParameter[] parameters)
        {
            // Caller parameters with the three names set here are dropped, so each name occurs
            // once; null stands for none. Example: given @deviceId and @packageName 'a' with
            // packageName 'b', @deviceId is kept and @packageName becomes 'b'.
            var parms = (parameters ?? new DbParameter[0]).Where(p => p.ParameterName != "@pageStart" && p.ParameterName != "@pageLimit" && p.ParameterName != "@packageName").ToList();
            parms.Add(P("@packageName", packageName));
            return parms;
        }

        public List<PlayerUpdateTaskModel> FindPageByPackPath(string packageName, string filterString, int start, int limit, DbParameter[] parameters, DbConnection conn)
        {
            var parms = Given(packageName, parameters);
            parms.Add(P("@pageStart", start));
            parms.Add(P("@pageLimit", limit));
            // start is an offset and limit a row count: start 20 with limit 10 yields the 21st to
            // 30th newest matching tasks.
            return Query<PlayerUpdateTaskModel>(conn, WithPlayer + " where t.`PackageName` = @packageName" + filterString + " order by t.`CreateTime` desc limit @pageStart, @pageLimit", parms.ToArray());
        }

        public int GetByPackPathCount(string packageName, string filterString, DbParameter[] parameters, DbConnection conn)
        {
            // Same join and where clause as FindPageByPackPath but without the paging parameters,
            // so the count covers all pages.
            return Count(conn, "select count(1) from `playerupdatetask` t left join `player` player on player.`DeviceId` = t.`Mac` where t.`PackageName` = @packageName" + filterString, Given(packageName, parameters).ToArray());
        }

        public PlayerUpdateTaskModel GetUnfinishedTaskByMac(string mac, DbConnection conn)
        {
            return QueryOne<PlayerUpdateTaskModel>(conn, "select * from `playerupdatetask` where `Mac` = @mac and `State` = @state order by `CreateTime` desc limit 1", P("@mac", mac), P("@state", Unfinished));
        }

        /// <summary>
        /// One row per package, with the time of its last task.
        /// </summary>
        public IList<PlayerUpdateTaskModel> GetUpdatePackList(DbConnection conn)
        {
            // Only PackageName and CreateTime are selected, with CreateTime being the time of the
            // newest task of that package.
            return Query<PlayerUpdateTaskModel>(conn, "select `PackageName`, max(`CreateTime`) as CreateTime from `playerupdatetask` group by `PackageName` order by CreateTime desc");
        }

        public int GetCount(DbConnection conn)
        {
            return Count(conn, "select count(1) from `playerupdatetask`");
        }

        public IList<PlayerUpdateTaskModel> PageFind(int start, int limit, string sort, string dir, DbConnection conn)
        {
            return Query<PlayerUpdateTaskModel>(conn, WithPlayer + PageHelper.OrderBy(sort, dir, "CreateTime") + " limit @pageStart, @pageLimit", P("@pageStart", start), P("@pageLimit", limit));
        }

        private static int SetState(string taskID, int state, DbConnection conn)
        {
            // FinishTime is set to the local time for every state, error and unknown included; the
            // result is what Execute returns for the update.
            return Execute(conn, "update `playerupdatetask` set `State` = @state, `FinishTime` = @now where `Id` = @id", P("@state", state), P("@now", DateTime.Now), P("@id", taskID));
        }

        public int SetTaskError(string taskID, DbConnection conn)
        {
            return SetState(taskID, Error, conn);
        }

        public int SetTaskFinished(string taskID, DbConnection conn)
        {
            return SetState(taskID, Finished, conn);
        }

        public int SetTaskUnkown(string taskID, DbConnection conn)
        {
            return SetState(taskID, Unknown, conn);
        }

        public int Update(List<PlayerUpdateTaskModel> models, DbConnection conn)
        {
            // Every listed column of each model is written, keyed on its Id, and the per-model
            // results are summed.
            return models.Sum(m => Update(conn, "playerupdatetask", m, "Id", Columns));
        }
    }
}
