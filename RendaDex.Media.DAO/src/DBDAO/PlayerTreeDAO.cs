/*
 * Reads the player tree. GetAllGroupTree counts each group's players, total and by online state,
 * and FindPlayersByGroupIds lists the players of chosen groups. Both can be narrowed by the state
 * fragment StateWhere returns, which also adds its parameter to the shared list.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.Other;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The player tree of the player API: groups with their player counts, and the players of
    /// groups. state "1"/"0" keeps the online/offline players only; empty keeps all.
    /// </summary>
    public class PlayerTreeDAO : BaseDAO, IPlayerTreeDAO
    {
        private static string StateWhere(string state, List<DbParameter> parms)
        {
            // Empty or null state adds nothing, neither SQL nor parameter.
            if (string.IsNullOrEmpty(state)) return string.Empty;
            parms.Add(P("@state", state));
            // The fragment starts with " and ", so it must follow an existing condition.
            return " and p.`State` = @state";
        }

        public IList<PlayerTreeModel> FindPlayersByGroupIds(List<string> groupIds, DbConnection conn, string state, string programId)
        {
            var parms = new List<DbParameter>();
            // A player in two of the listed groups comes back once per group, each row carrying
            // its own GroupId.
            string sql = "select p.`Id`, p.`Name`, p.`DeviceId`, p.`CreateTime`, p.`RefreshTime`, p.`State`, p.`Variation`, p.`Platform`, r.`GroupId` from `player` p " +
                "join `groupplayerref` r on r.`PlayerId` = p.`Id` where r.`GroupId` in (" + InList(groupIds, parms) + ")" + StateWhere(state, parms);
            if (!string.IsNullOrEmpty(programId))
            {
                parms.Add(P("@programId", programId));
                // Keeps only the devices that have a programsend row for this program.
                sql += " and p.`DeviceId` in (select `DeviceId` from `programsend` where `ProgramId` = @programId)";
            }
            return Query<PlayerTreeModel>(conn, sql + " order by p.`Name`", parms.ToArray());
        }

        public IList<GroupStatModel> GetAllGroupTree(string state, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // StateWhere lands in the on clause of the player left join, not in a where. Groups
            // with no matching player therefore still appear, with TotalCount 0. sum(p.State = 1)
            // counts the true comparisons, and ifnull turns an empty group's null sum into 0.
            return Query<GroupStatModel>(conn, "select g.`Id`, g.`ParentId`, g.`Name`, g.`Code`, count(p.`Id`) as TotalCount, " +
                "ifnull(sum(p.`State` = 1), 0) as OnlineCount, ifnull(sum(p.`State` <> 1), 0) as OfflineCount from `group` g " +
                "left join `groupplayerref` r on r.`GroupId` = g.`Id` left join `player` p on p.`Id` = r.`PlayerId`" + StateWhere(state, parms) +
                " group by g.`Id`, g.`ParentId`, g.`Name`, g.`Code` order by g.`Name`", parms.ToArray());
        }
    }
}
