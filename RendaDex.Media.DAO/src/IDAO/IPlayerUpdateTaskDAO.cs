/*
 * Declares the data access for player update tasks: single and list lookups, paged and counted
 * queries, state setters, and batch add, update and delete. Each member runs on a DbConnection the
 * caller passes in.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IPlayerUpdateTaskDAO
    {
        string Add(PlayerUpdateTaskModel model, DbConnection conn);
        void DeleteByIDSet(List<string> ids, DbConnection conn);
        List<PlayerUpdateTaskModel> FindAllByPackageName(string packageName, DbConnection conn);
        PlayerUpdateTaskModel FindByID(string id, DbConnection conn);
        PlayerUpdateTaskModel FindByPackageName(string packageName, DbConnection conn);
        PlayerUpdateTaskModel FindLastUpdateTaskByDeviceId(string deviceId, DbConnection connection);
        /// <summary>
        /// Takes the same packageName, filterString and parameters as GetByPackPathCount, so one
        /// set of arguments yields both a page of start and limit rows and the matching total.
        /// </summary>
        List<PlayerUpdateTaskModel> FindPageByPackPath(string packageName, string filterString, int start, int limit, DbParameter[] parameters, DbConnection conn);
        int GetByPackPathCount(string packageName, string filterString, DbParameter[] parameters, DbConnection conn);
        PlayerUpdateTaskModel GetUnfinishedTaskByMac(string mac, DbConnection conn);
        IList<PlayerUpdateTaskModel> GetUpdatePackList(DbConnection conn);
        int GetCount(DbConnection conn);
        IList<PlayerUpdateTaskModel> PageFind(int start, int limit, string sort, string dir, DbConnection conn);
        /// <summary>
        /// The three setters each take a single task id and return an int.
        /// </summary>
        int SetTaskError(string taskID, DbConnection conn);
        int SetTaskFinished(string taskID, DbConnection conn);
        int SetTaskUnkown(string taskID, DbConnection conn);
        int Update(List<PlayerUpdateTaskModel> models, DbConnection conn);
    }
}
