/*
 * Declares two reads of player tree data. Each takes the DbConnection to run on and a state string
 * that narrows the result.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.Other;

namespace RendaDex.Media.IDAO
{
    public interface IPlayerTreeDAO
    {
        IList<PlayerTreeModel> FindPlayersByGroupIds(List<string> groupIds, DbConnection conn, string state, string programId);
        IList<GroupStatModel> GetAllGroupTree(string state, DbConnection conn);
    }
}
