/*
 * Declares per-device player password storage: creating a password, enabling it, and lookups by
 * device or device set. Paged listings within a group are built from a filter string with its
 * DbParameter array.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IPlayerPasswordDAO
    {
        /// <summary>
        /// Returns a string from creating the password, and EnablePassword is a separate call.
        /// </summary>
        string CreatePassword(string deviceId, string password, DbConnection cn);
        void EnablePassword(string deviceId, DbConnection cn);
        List<PlayerPasswordModel> Find(List<string> deviceIdSet, DbConnection cn);
        List<PlayerPasswordResult> Find4Player(List<string> deviceIdSet, DbConnection cn);
        PlayerPasswordModel FindByDeviceID(string deviceId, DbConnection cn);
        /// <summary>
        /// Pass the same groupId, filterString and parameters to GetPasswordCount so the page and
        /// the total match.
        /// </summary>
        List<PlayerPasswordResult> FindPasswordPage(string groupId, string filterString, int start, int limit, DbParameter[] parameters, DbConnection cn);
        int GetPasswordCount(string groupId, string filterString, DbParameter[] parameters, DbConnection cn);
    }
}
