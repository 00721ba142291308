/*
 * Reads group tree and player tree data through a DAO that the base service looks up by name. Each
 * query opens its own connection from GetConnection, hands the open connection to the DAO, and
 * disposes it when the call returns.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Service;

namespace RendaDex.Media.Service
{
    public class PlayerTreeService : BaseService
    {
        IPlayerTreeDAO playerTreeDAO;
        public PlayerTreeService()
        {
            // The cast throws InvalidCastException at construction if the named DAO does not
            // implement IPlayerTreeDAO.
            this.playerTreeDAO = (IPlayerTreeDAO)this.GetDAO("PlayerTreeDAO");
        }

        public IList<GroupStatModel> GetAllGroupTree(string state)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();
                return this.playerTreeDAO.GetAllGroupTree(state, conn);
            }
        }

        public IList<PlayerTreeModel> FindByGroupIds(List<string> groupIds, string state = "", string programId = "")
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                    conn.Open();

                // The optional filters default to empty strings and are passed to the DAO
                // unchanged.
                return playerTreeDAO.FindPlayersByGroupIds(groupIds, conn, state, programId);
            }
        }
    }
}
