/*
 * Declares the storage contract for departments, wards, ward rooms and beds, the links between
 * departments and wards, and the binding of TV devices to wards, rooms and beds. Every method runs
 * on a DbConnection that the caller passes in, so the caller decides which connection, and any
 * transaction, the calls share. List methods take start and limit and return a count through an
 * out parameter. Most add, modify and delete methods report their outcome with a bool.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmAreaDAO
    {
        bool AddWmDeptInfo(WmDeptModel model, string userId, DbConnection connection);
        /// <summary>
        /// AddWmDeptRel and AddWmWardRel take the same arguments: an int i, p1 and the owning id.
        /// DeleteWmDeptRel and DeleteWmWardRel remove links by that owning id alone.
        /// </summary>
        bool AddWmDeptRel(int i, string p1, string WmDeptId, string userId, DbConnection connection);
        /// <summary>
        /// Both TV-ward binding adds return void, so a caller cannot learn the outcome from a
        /// return value. This overload takes p2 and p3 on top of the arguments of
        /// AddWmTvWardRefInfo.
        /// </summary>
        void AddWmTvWardBedRefInfo(string deviceId, string wardCode, string p2, string p3, string userId, string roomId, string callNumber, string enable, DbConnection connection);
        void AddWmTvWardRefInfo(string deviceId, string WardCode, string userId, string roomId, string callNumber, string enable, DbConnection connection);
        bool AddWmWardBedInfo(WmWardBedModel model, string userId, DbConnection connection);
        bool AddWmWardInfo(WmWardModel model, string userId, DbConnection connection);
        bool AddWmWardRel(int i, string p1, string WmWardId, string userId, DbConnection connection);
        /// <summary>
        /// Unlike the other add methods, this one returns a string, not a bool.
        /// </summary>
        string AddWmWardRoomInfo(WmWardRoomModel model, string userId, DbConnection connection);
        bool SetWmTvWardHost(string deviceId, string wardCode, string hostId, string userId, DbConnection connection);
        /// <summary>
        /// start and limit pick the page, and count comes back through out. The language requires
        /// the caller to pass a variable for count even if it is not used.
        /// </summary>
        List<WmTvWardRefModel> GetAllWmWardHostInfo(int start, int limit, out int count, string wardCode, DbConnection connection);
        bool DelWmTvWardRef(List<string> deviceIds, DbConnection connection);
        bool DeleteWmDeptInfo(List<string> WmWardIds, DbConnection connection);
        bool DeleteWmDeptRel(string WmDeptId, DbConnection connection);
        /// <summary>
        /// This overload removes bindings for a list of devices together with WardCode. The next
        /// overload takes a single device id and nothing else.
        /// </summary>
        void DeleteWmTvWardRefInfo(List<string> deviceIds, string WardCode, DbConnection connection);
        void DeleteWmTvWardRefInfo(string deviceId, DbConnection connection);
        bool DeleteWmWardBedInfo(List<string> WmWardBedIds, DbConnection connection);
        bool DeleteWmWardInfo(List<string> WmWardIds, DbConnection connection);
        bool DeleteWmWardRel(string WmWardId, DbConnection connection);
        bool DeleteWmWardRoomInfo(List<string> WmWardRoomIds, DbConnection connection);
        List<WmDeptModel> GetAllWmDeptInfo(int start, int limit, out int count, string categoryName, DbConnection connection);
        List<WmTvWardRefModel> GetAllWmTvWardRefInfo(int start, int limit, out int count, List<string> codeList, string wardcode, List<string> groupIdList, string TvName, DbConnection connection);
        List<WmWardBedModel> GetAllWmWardBedInfo(int start, int limit, out int count, string wardCode, DbConnection connection);
        List<WmWardModel> GetAllWmWardInfo(int start, int limit, out int count, string moduleName, List<string> WardCode, DbConnection connection);
        List<WmWardRoomModel> GetAllWmWardRoomInfo(int start, int limit, out int count, string categoryName, string WardCode, DbConnection connection);
        List<PlayerModel> GetAlreadySelectedDept(string WardCodeId, DbConnection connection);
        List<PlayerModel> GetAlreadySelectedWard(string DeptCodeId, DbConnection connection);
        List<PlayerModel> GetCanSelectedDept(string WardCodeId, DbConnection connection);
        List<PlayerModel> GetCanSelectedWard(string DeptCodeId, DbConnection connection);
        int GetDeptInfoMaxOrderNO(DbConnection connection);
        List<string> GetWardCodeByPlayer(string deviceId, DbConnection connection);
        int GetWardRefInfoMaxOrderNO(DbConnection connection);
        bool ModifyWmDeptInfo(WmDeptModel model, string userId, DbConnection connection);
        /// <summary>
        /// The bed-id variant takes Id with a list of bed ids. The room-id variant takes Id alone.
        /// </summary>
        bool ModifyWmWardBedByBedId(string Id, List<string> BedIds, DbConnection connection);
        bool ModifyWmWardBedByRoomId(string Id, DbConnection connection);
        bool ModifyWmWardBedInfo(WmWardBedModel model, string userId, DbConnection connection);
        bool ModifyWmWardInfo(WmWardModel model, string userId, DbConnection connection);
        bool ModifyWmWardRoomInfo(WmWardRoomModel model, string userId, DbConnection connection);
    }
}
