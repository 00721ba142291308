/*
 * Exposes add, delete, modify and lookup of player action records through a DAO fetched by name,
 * each call opening its own connection. Writes run in a RepeatableRead transaction committed
 * before returning, while reads run without one.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    public class PlayerActionService : BaseService
    {
        #region private fields
        /// <summary>
        /// Obtained with an as cast, so it is null if the lookup returns another type.
        /// </summary>
        private IPlayerActionDAO dao;
        #endregion
        #region constructor
        public PlayerActionService()
        {
            dao = GetDAO("PlayerActionDAO") as IPlayerActionDAO;
        }
        #endregion

        #region public functions
        public string Add(PlayerActionModel model)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // A null or empty id is filled with NewID() on the caller's own model before
                    // the insert, so the caller sees the new id on the object as well as in the
                    // return value.
                    if (string.IsNullOrEmpty(model.Id))
                    {
                        model.Id = NewID();
                    }
                    // The returned id is whatever the DAO reports, not read back from model.Id
                    // here.
                    string id = dao.Add(model, cn);
                    trans.Commit();
                    return id;
                }
            }
        }

        public bool Delete(string id)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Returns true whenever the DAO call and the commit finish; whether a row with
                    // that id existed is not reported.
                    dao.Delete(id, cn);
                    trans.Commit();
                    return true;
                }
            }
        }

        public bool Modify(PlayerActionModel model)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    dao.Modify(model, cn);
                    trans.Commit();
                    return true;
                }
            }
        }

        public PlayerActionModel FindById(string id)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return dao.FindById(id, cn);
            }
        }

        public List<PlayerActionModel> FindAll(int start, int limit, string sort, string direction)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                // Paging and sort values reach the DAO without any validation here.
                return dao.FindAll(start, limit, sort, direction, cn);
            }
        }
        #endregion
    }
}
