/*
 * Declares storage for hospital info categories, groups, items and resources. Categories are
 * ordered within a belong, ward and parent scope. Groups are linked to items through the rel
 * methods, and paged listings return their total through an out count. Writes return a bool and
 * take the acting user's id.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IHospitalInfoServiceDAO
    {
        bool AddCategory(HospitalInfoCategoryModel model, string userId, DbConnection conn);
        bool AddCategoryGroupRel(HospitalInfoCategoryModel model, string userId, DbConnection conn);
        /// <summary>
        /// i and p1 are passed through under those names. The link is made from them, the group id
        /// and the acting user id.
        /// </summary>
        bool AddGroupHospitalInfoRel(int i, string p1, string groupId, string userId, DbConnection conn);
        bool AddGroupInfo(HospitalInfoGroupModel model, string userId, DbConnection conn);
        bool AddHospitalInfo(HospitalInfoModel model, string userId, DbConnection conn);
        bool DeleteCategory(List<string> ids, DbConnection conn);
        bool DeleteCategoryGroupRel(HospitalInfoCategoryModel model, DbConnection conn);
        /// <summary>
        /// Removes every item link for one group, so a group's links can be deleted and then added
        /// again.
        /// </summary>
        bool DeleteGroupHospitalInfoRel(string groupId, DbConnection conn);
        void DeleteGroupInfo(List<string> ids, DbConnection conn);
        bool DeleteHospitalInfo(List<string> ids, DbConnection conn);
        bool DeleteResource(List<string> ids, DbConnection conn);
        List<HospitalInfoCategoryModel> GetAllCategoryInfo(DbConnection conn);
        /// <summary>
        /// Paged group listing. start and limit pick the page, count reports the total, and the
        /// UserModel is passed in as well.
        /// </summary>
        List<HospitalInfoGroupModel> GetAllGroupInfo(int start, int limit, out int count, string groupName, DbConnection conn, UserModel user);
        List<HospitalInfoModel> GetAllHospitalInfo(string hospitalInfoName, int start, int limit, out int count, string groupid, DbConnection conn);
        List<HospitalInfoCategoryModel> GetAlreadySelectedHospitalInfo(string groupId, DbConnection conn);
        /// <summary>
        /// The private and public variants take the same group, belong and ward code arguments and
        /// return lists of category models.
        /// </summary>
        List<HospitalInfoCategoryModel> GetCanSelectedHospitalInfoByPrivate(string groupId, string Belong, string WardCode, DbConnection conn);
        List<HospitalInfoCategoryModel> GetCanSelectedHospitalInfoByPublic(string groupId, string Belong, string WardCode, DbConnection conn);
        List<HospitalInfoCategoryModel> GetHospitalAllCategoryInfo(int start, int limit, out int count, string hospitalInfoName, string wardcode, DbConnection conn, UserModel user);
        /// <summary>
        /// Returns the current highest order number within the given belong, ward code and parent,
        /// from which the next order can be worked out.
        /// </summary>
        int GetMaxOrderNoHospitalCategoryInfo(string belong, string wardCode, string parentId, DbConnection conn);
        /// <summary>
        /// Same idea for items, scoped to one group id.
        /// </summary>
        int GetMaxOrderNoHospitalInfoItem(string groupid, DbConnection conn);
        HospitalInfoCategoryModel GetWmHospitalInfoGroupById(string groupId, DbConnection conn);
        List<WmResourceModel> GetWmHospitalInfoItemById(List<string> ids, DbConnection conn);
        bool ModifyCategory(HospitalInfoCategoryModel model, string userId, DbConnection conn);
        bool ModifyChildCategory(HospitalInfoCategoryModel model, string userId, DbConnection conn);
        bool ModifyGroupInfo(HospitalInfoGroupModel model, string userId, DbConnection conn);
        bool ModifyHospitalInfo(HospitalInfoModel model, string userId, DbConnection conn);
        bool SaveHospitalInfos(List<string> ids, DbConnection conn);
        List<WmWardModel> SelectWardByHospitalInfo(DbConnection conn, UserModel user);
        /// <summary>
        /// Clears the default flag on all rows. Together with UodateGroupInfoisdefaul, this lets
        /// one row be made the default.
        /// </summary>
        bool SetAllNotDefault(DbConnection conn);
        bool UodateGroupInfoisdefaul(string Id, DbConnection conn);
    }
}
