/*
 * Declares video on demand storage: categories, groups, films and the resource rows behind videos
 * and icons. A film is saved with AddWmFilmInfo and tied to its resource with
 * AddWmFilmVideoRefInfo. Review is recorded with CheckVideoInfo, and resource state is kept
 * through the UpdateWmResource methods. Paged listings report totals through an out count.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IOnDemandServiceDAO
    {
        bool AddCategoryInfo(OnDemandCategoryModel model, string userId, DbConnection conn);
        bool AddGroupInfo(OnDemandGroupModel model, string userId, DbConnection conn);
        /// <summary>
        /// count and p1 are passed through under those names to link an item to the group.
        /// </summary>
        bool AddGroupOnDemandRel(int count, string p1, string groupId, string userId, DbConnection conn);
        /// <summary>
        /// The image and video adds return strings and also take the current UserModel.
        /// </summary>
        string AddImageInfo(WmResourceModel model, DbConnection conn, UserModel user);
        string AddVideoInfo(WmResourceModel model, DbConnection conn, UserModel user);
        /// <summary>
        /// Returns an OnDemandVideoModel instead of an id, so the caller gets back the stored film.
        /// </summary>
        OnDemandVideoModel AddWmFilmInfo(OnDemandVideoModel model, DbConnection conn);
        bool AddWmFilmVideoRefInfo(WmFilmVideoRefModel refModel, DbConnection conn);
        /// <summary>
        /// Tests whether a film with this name exists under the category id, which can be used to
        /// refuse duplicates.
        /// </summary>
        bool CheckVideoExist(DbConnection conn, string cateId, string filmName);
        /// <summary>
        /// Marks several films at once with one check state and one check word, with the acting
        /// UserModel passed in.
        /// </summary>
        bool CheckVideoInfo(DbConnection conn, UserModel user, List<string> filmIds, string checkState, string checkWord);
        bool DeleteCategoryInfo(List<string> categoryIds, DbConnection conn);
        void DeleteGroupInfo(List<string> groupIds, DbConnection conn);
        bool DeleteGroupOnDemandRel(string groupId, DbConnection conn);
        bool DeleteVideoInfo(List<string> videoIds, DbConnection conn);
        bool DeleteVideoResourceInfo(List<string> rtResourceIds, DbConnection conn);
        List<OnDemandCategoryModel> GetAllCategoryInfo(int start, int limit, out int count, string categoryName, DbConnection conn, UserModel user);
        List<OnDemandGroupModel> GetAllGroupInfo(int start, int limit, out int count, string groupName, string wardName, DbConnection conn, UserModel user);
        /// <summary>
        /// Filters by id, name, category, state and check state together, and reports the total
        /// through count.
        /// </summary>
        List<OnDemandVideoModel> GetAllVideoInfo(int start, int limit, out int count, string id, string videoName, string videoCategory, string videoState, string videoCheckState, DbConnection conn, UserModel user);
        List<OnDemandCategoryModel> GetAlreadySelectedOnDemand(string groupId, DbConnection conn);
        List<OnDemandCategoryModel> GetCanSelectedOnDemandByPrivate(string groupId, string Belong, string WardCode, DbConnection conn);
        List<OnDemandCategoryModel> GetCanSelectedOnDemandByPublic(string groupId, string Belong, string WardCode, DbConnection conn);
        string GetImagePath(string id, DbConnection conn);
        /// <summary>
        /// Of these three max lookups, only the first takes no scope. The next two are scoped by
        /// ward code and by category id.
        /// </summary>
        int GetMaxFilmByCate(DbConnection conn);
        int GetMaxOrderNoCategoryInfo(string wardCode, DbConnection conn);
        int GetMaxOrderNoFilmByCate(string cateId, DbConnection conn);
        OnDemandVideoModel GetVideoInfo(string Id, DbConnection conn, UserModel userModel);
        WmResourceModel GetVideoState(string id, DbConnection conn);
        string GetWmFilmInfoByVodcateId(string vodcateId, string filmName, DbConnection conn);
        OnDemandCategoryModel GetwmVodCateGroupById(string groupId, DbConnection conn);
        bool ModifyCategoryInfo(OnDemandCategoryModel model, string userId, DbConnection conn);
        bool ModifyVideoInfo(OnDemandVideoModel model, string Account, DbConnection conn);
        List<WmResourceModel> SelectIconResourceInfo(List<string> videoId, DbConnection conn);
        List<WmResourceModel> SelectVideoResourceInfo(List<string> videoIds, DbConnection conn);
        List<WmWardModel> SelectWardByVod(DbConnection conn, UserModel user);
        WmResourceModel SelectWmResourceByPath(string id, DbConnection conn);
        bool UpdateWmResourceByState(List<string> wmIDs, DbConnection conn);
        /// <summary>
        /// Sets State and StateCode on a single resource id, unlike UpdateWmResourceByState, which
        /// takes a list of ids.
        /// </summary>
        bool UpdateWmResourceByStateAndStateCode(string State, string StateCode, string RescourceId, DbConnection conn);
        bool UpdateWmResourceInfo(WmResourceModel model, DbConnection conn);
    }
}
