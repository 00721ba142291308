/*
 * Manages hospital-introduction content: introduction items and their resources, the categories
 * they sit in, groups that collect categories, and media resource records. Each method opens its
 * own connection from BaseService.GetConnection and calls one of three DAOs fetched in the
 * constructor. Reads and single inserts or updates pass straight through. Multi-step writes run in
 * a transaction that commits only when every DAO step returns true; otherwise they roll back and
 * return false. DeleteCategory also removes media files after its commit, over FTP for mp4 files
 * and from the web server's disk otherwise, so it needs HttpContext.Current.
 */
using System;
using System.Collections.Generic;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Constant;
using RendaDex.Media.IDAO;
using System.Data.Common;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 医院简介管理
    /// </summary>
    public class HospitalInfoService : BaseService
    {
        /// <summary>
        /// The three DAO fields are set only in the constructor. DAO serves most methods,
        /// OnDemandServiceDAO is used only for the video record cleanup in DeleteCategory, and
        /// WmResourceServiceDAO only in AddResourceInfo.
        /// </summary>
        private IHospitalInfoServiceDAO DAO;
        private IOnDemandServiceDAO OnDemandServiceDAO;
        private IWmResourceServiceDAO WmResourceServiceDAO;
        /// <summary>
        /// 构造方法
        /// </summary>
        public HospitalInfoService()
        {
            // Direct casts throw InvalidCastException at construction if a key resolves to an
            // object of another type.
            DAO = (IHospitalInfoServiceDAO)GetDAO("HospitalInfoServiceDAO");
            OnDemandServiceDAO = (IOnDemandServiceDAO)GetDAO("OnDemandServiceDAO");
            WmResourceServiceDAO = (IWmResourceServiceDAO)GetDAO("WmResourceServiceDAO");
        }

        /// <summary>
        /// 查询医院简介
        /// </summary>
        /// <param name="hospitalInfoName"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <param name="groupid"></param>
        /// <returns></returns>
        public List<RendaDex.Media.Model.DB.WM.HospitalInfoModel> GetAllHospitalInfo(string hospitalInfoName, int start, int limit, out int count, string groupid)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // count comes back through the DAO's out parameter. hospitalInfoName and groupid
                // are passed on unchanged.
                return DAO.GetAllHospitalInfo(hospitalInfoName, start, limit, out count, groupid, conn);
            }
        }
        public Boolean DeleteHospitalInfo(List<string> ids)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Both DAO calls run before either result is checked, so a false from
                // DeleteResource does not stop DeleteHospitalInfo. Resources go first, then the
                // introduction rows. Example: DeleteResource returns true and DeleteHospitalInfo
                // returns false, so Rollback runs and the method returns false.
                using (DbTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    bool flag = DAO.DeleteResource(ids, conn);
                    bool flag1 = DAO.DeleteHospitalInfo(ids, conn);
                    if (flag && flag1)
                    {
                        trans.Commit();
                        return true;
                    }
                    else
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        public Boolean SaveHospitalInfos(List<string> ids)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {

                    // There is only one DAO call, but it runs in a RepeatableRead transaction, and
                    // its result decides between commit and rollback.
                    bool flag2 = DAO.SaveHospitalInfos(ids, conn);
              

                        if (flag2)
                        {
                            trans.Commit();
                            return true;
                        }
                        else
                        {
                            trans.Rollback();
                            return false;
                        }
                }
            }
        }
        /// <summary>
        /// 查询医院简介栏目
        /// </summary>
        /// <returns></returns>
        public List<RendaDex.Media.Model.DB.WM.HospitalInfoCategoryModel> GetAllCategoryInfo()
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                return DAO.GetAllCategoryInfo(conn);
            }
        }
        /// <summary>
        /// 获取医院简介栏目最大顺序号
        /// </summary>
        /// <returns></returns>
        public int GetMaxOrderNoHospitalCategoryInfo(string belong, string wardCode, string parentId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // The three scoping values go to the DAO unchanged. No default is applied here for
                // the case where the DAO finds nothing.
                return DAO.GetMaxOrderNoHospitalCategoryInfo(belong, wardCode, parentId, conn);
            }
        }
        /// <summary>
        /// 查询医院简介栏目
        /// </summary>
        /// <returns></returns>
        public List<RendaDex.Media.Model.DB.WM.HospitalInfoCategoryModel> GetHospitalAllCategoryInfo(int start, int limit, out int count, string hospitalInfoName, string wardcode,UserModel user)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // The DAO receives conn before user, the reverse of this method's parameter order.
                return DAO.GetHospitalAllCategoryInfo(start, limit, out count, hospitalInfoName, wardcode, conn,user);
            }
        }
        /// <summary>
        /// 新增医院简介
        /// </summary>
        /// <returns></returns>
        public bool AddHospitalInfo(RendaDex.Media.Model.DB.WM.HospitalInfoModel model, string userId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Runs without a transaction, so the DAO's insert result is returned as is.
                return DAO.AddHospitalInfo(model, userId, conn);
            }
        }
        /// <summary>
        /// 修改医院简介
        /// </summary>
        /// <returns></returns>
        public bool ModifyHospitalInfo(RendaDex.Media.Model.DB.WM.HospitalInfoModel model, string userId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                return DAO.ModifyHospitalInfo(model, userId, conn);
            }
        }

        /// <summary>
        /// 新增栏目
        /// </summary>
        /// <returns></returns>
        public bool AddCategory(RendaDex.Media.Model.DB.WM.HospitalInfoCategoryModel model, string userId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // The id is always generated here, overwriting any id the caller set. The check
                // puts the literal "all" first, so a null WardCode simply fails it. When it
                // matches, Belong becomes "0", the value GetCanSelectedHospitalInfo tests for its
                // public branch.
                model.Id = NewID();
                if ("all".Equals(model.WardCode)) {
                    model.Belong = "0";
                }
                bool result = DAO.AddCategory(model, userId, conn);    
                return result;
            }
        }
        /// <summary>
        /// 修改栏目
        /// </summary>
        /// <returns></returns>
        public bool ModifyCategory(RendaDex.Media.Model.DB.WM.HospitalInfoCategoryModel model, string userId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Uses the provider's default isolation level, unlike the RepeatableRead
                // transactions elsewhere in this class. The group relations are replaced first, by
                // a delete and then an add, and then the category and its child categories are
                // updated. All four steps always run, and the commit needs every one of them to
                // return true.
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    bool groupFlag = DAO.DeleteCategoryGroupRel(model, conn);
                    bool groupFlag2 = DAO.AddCategoryGroupRel(model, userId, conn);
                    bool flag = DAO.ModifyCategory(model, userId, conn);
                    bool flag1 = DAO.ModifyChildCategory(model, userId, conn);
                    if (flag && flag1 && groupFlag && groupFlag2)
                    {
                        trans.Commit();
                        return true;
                    }
                    else
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// 删除栏目
        /// </summary>
        /// <returns></returns>
        public bool DeleteCategory(List<string> ids, string FtpHostIP, string FtpUserID, string FtpPassword)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    //查询要删除的的栏目媒体资源
                    List<WmResourceModel> rtModel = new List<WmResourceModel>();
                    List<string> rtResourceIds = new List<string>();
                    // Resources are read before the categories are deleted, so their ids, paths
                    // and extensions are still available for the file cleanup after the commit.
                    rtModel = DAO.GetWmHospitalInfoItemById(ids, conn);
                    bool flag = DAO.DeleteCategory(ids, conn);
                    bool flag4 = true;
                    // Removes group relations one category id at a time. The loop stops at the
                    // first id whose removal returns false, and that single failure rolls back the
                    // category deletion too.
                    for (int i = 0; i < ids.Count; i++)
                    {
                        bool result = DAO.DeleteCategoryGroupRel(new HospitalInfoCategoryModel()
                        {
                            Id = ids[i]
                        }, conn);
                        if (!result)
                        {
                            flag4 = false;
                            break;
                        }
                    }

                    if (flag && flag4)
                    {
                        // The commit comes before any file work. FTP or disk deletions that fail
                        // afterwards cannot undo the database deletion, and the method still
                        // returns true.
                        trans.Commit();
                        bool ftpFlag = true;
                        foreach (WmResourceModel model in rtModel)
                        {
                            // Every resource id is collected, whichever branch handles its file.
                            rtResourceIds.Add(model.RescourceId);
                            if (model.Extension.Contains("mp4"))
                            {
                                // Because && short-circuits, once one FTP delete returns false the
                                // later mp4 files are not attempted. Example: with three mp4
                                // resources whose first delete fails, the other two are never sent
                                // to FtpHelper.Delete, and ftpFlag ends false.
                                ftpFlag = ftpFlag && FtpHelper.Delete(model.Path, FtpHostIP, FtpUserID, FtpPassword);
                            }
                            else
                            {
                               
                                // Non-mp4 paths are resolved as virtual paths on the web server
                                // and treated as directories. A directory is deleted recursively
                                // only if it exists.
                                string deletePath = System.Web.HttpContext.Current.Server.MapPath(model.Path);
                                if (System.IO.Directory.Exists(System.Web.HttpContext.Current.Server.MapPath(model.Path)))
                                {
                                    System.IO.Directory.Delete(System.Web.HttpContext.Current.Server.MapPath(model.Path),true);
                                }
                            
                            }
                        }
                        if (ftpFlag) {
                            // Video resource records are deleted only when every attempted FTP
                            // delete succeeded. This runs after the commit, and its result does
                            // not affect the return value.
                            bool ftpFlag2 = OnDemandServiceDAO.DeleteVideoResourceInfo(rtResourceIds, conn);
                        }
                        return true;
                    }
                    else
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// 获取所有组信息
        /// </summary>
        /// <returns></returns>
        public List<RendaDex.Media.Model.DB.WM.HospitalInfoGroupModel> GetAllGroupInfo(int start, int limit, out int count, string groupName, UserModel user)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                return DAO.GetAllGroupInfo(start, limit, out count, groupName, conn,user);
            }
        }
        /// <summary>
        /// 删除组信息
        /// </summary>
        public bool DeleteGroupInfo(List<string> ids)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    try
                    {
                        // Success here means DeleteGroupInfo did not throw; its return value plays
                        // no part in the commit. Any exception rolls the transaction back and is
                        // thrown again to the caller.
                        DAO.DeleteGroupInfo(ids, conn);
                        trans.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw ex;
                    }

                }
            }
        }

        /// <summary>
        /// 新增组
        /// </summary>
        /// <returns></returns>
        public bool AddGroupInfo(RendaDex.Media.Model.DB.WM.HospitalInfoGroupModel model, string userId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    bool flag = true;
                    // Only the exact string "1" triggers SetAllNotDefault, which runs before the
                    // insert in the same transaction. If it returns false the insert still runs,
                    // but the transaction is rolled back.
                    if (model.IsDefault == "1")
                    {
                        flag = DAO.SetAllNotDefault(conn);
                    }
                    bool flag1 = DAO.AddGroupInfo(model, userId, conn);
                    if (flag1 && flag)
                    {
                        trans.Commit();
                        return true;
                    }
                    else
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        public bool UodateGroupInfoisdefaul(string Id)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // flag is never changed, so the outcome depends only on the DAO call.
                    bool flag = true;
                    bool flag1 = DAO.UodateGroupInfoisdefaul(Id, conn);
                    if (flag1 && flag)
                    {
                        trans.Commit();
                        return true;
                    }
                    else
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// 修改组
        /// </summary>
        /// <returns></returns>
        public bool ModifyGroupInfo(RendaDex.Media.Model.DB.WM.HospitalInfoGroupModel model, string userId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    bool flag = true;
                    // Same default handling as AddGroupInfo, followed by an update instead of an
                    // insert.
                    if (model.IsDefault == "1")
                    {
                        flag = DAO.SetAllNotDefault(conn);
                    }
                    bool flag1 = DAO.ModifyGroupInfo(model, userId, conn);
                    if (flag1 && flag)
                    {
                        trans.Commit();
                        return true;
                    }
                    else
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        public List<HospitalInfoCategoryModel> GetCanSelectedHospitalInfo(string groupId)
        {

            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Precondition: the group must be found and have a non-null Belong, otherwise
                // reading or comparing it throws NullReferenceException. A Belong of "0" selects
                // the public query and any other value the private one. Both queries receive the
                // group's Belong and WardCode.
                HospitalInfoCategoryModel hospitalInfoCategoryModel=DAO.GetWmHospitalInfoGroupById(groupId, conn);
                if (hospitalInfoCategoryModel.Belong.Equals( "0"))
                {
                    return DAO.GetCanSelectedHospitalInfoByPublic(groupId, hospitalInfoCategoryModel.Belong, hospitalInfoCategoryModel.WardCode, conn);
                }
                return DAO.GetCanSelectedHospitalInfoByPrivate(groupId, hospitalInfoCategoryModel.Belong, hospitalInfoCategoryModel.WardCode, conn);
            }
        }
        public List<HospitalInfoCategoryModel> GetAlreadySelectedHospitalInfo(string groupId)
        {

            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                return DAO.GetAlreadySelectedHospitalInfo(groupId, conn);
            }
        }
        public bool SaveGroupHospitalInfoRel(String groupId, List<string> cateIds, String userId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    // Replaces the group's whole category list. Existing relations are deleted,
                    // then each id is inserted with its list index, so ["a","b"] passes 0 with a
                    // and 1 with b. An empty cateIds leaves only the delete, which is committed if
                    // it returned true. The first failed insert stops the loop and rolls
                    // everything back.
                    bool flag = DAO.DeleteGroupHospitalInfoRel(groupId, conn);
                    bool flag1 = true;
                    for (int i = 0; i < cateIds.Count; i++)
                    {
                        bool result = DAO.AddGroupHospitalInfoRel(i, cateIds[i], groupId, userId, conn);
                        if (!result)
                        {
                            flag1 = false;
                            break;
                        }
                    }
                    if (flag && flag1)
                    {
                        trans.Commit();
                        return true;
                    }
                    else
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// 获取医院简介栏目最大顺序号
        /// </summary>
        /// <returns></returns>
        public int GetMaxOrderNoHospitalInfoItem(string groupid)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Unlike GetMaxOrderNoHospitalCategoryInfo, this query is scoped only by the group
                // id.
                return DAO.GetMaxOrderNoHospitalInfoItem(groupid, conn);
            }
        }

        public List<WmWardModel> SelectWardByHospitalInfo(UserModel user)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Here too the DAO receives conn before user.
                return DAO.SelectWardByHospitalInfo(conn,user);
            }
        }

        public string AddResourceInfo(WmResourceModel model
            , String userId)
        {
            using (DbConnection conn = this.GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // A new resource id is generated here, overwriting any caller value. The string
                // returned is whatever the resource DAO returns for the insert.
                model.RescourceId = NewID();
                return WmResourceServiceDAO.AddResourceInfo(model, userId, conn);
            }
        }
    }
}
