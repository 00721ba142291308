/*
 * Provides user-record operations over the queue engine, where each method opens its own engine
 * from the base service, makes one or a few calls and disposes it before returning. Searches turn
 * empty filter strings into null before handing a search model to the engine. Saves choose between
 * insert and update by whether UserID is empty. The duplicate check compares the stored owner of
 * an account with the model being edited.
 */
using System.Collections.Generic;
using System.Data.Common;
using Dal = RendaDex.Media.DBDAO;
using IDal = RendaDex.Media.IDAO;
using Model = RendaDex.Media.Model.DB;
using EngineHelper = Queue.Helper;
using Engine = Queue.Engine.API;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 用户服务
    /// </summary>
    public class QueueUserService : BaseService
    {
        /// <summary>
        /// 根据条件获取分页数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="account"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public EngineHelper.SearchModel<EngineHelper.queueuser> FindPage(int pageIndex, int pageSize, string account, string userName)
        {
            using (var engine = QueueEngine)
            {
                var data = new EngineHelper.Search_queueuser();
                // The page index and size go to SearchPageInfo unchanged, with no range checks
                // here.
                data.Info = new EngineHelper.SearchPageInfo(pageIndex, pageSize);
                // An empty or null filter is always sent as null, never as an empty string.
                data.Account = string.IsNullOrEmpty(account) ? null : account;
                data.UserName = string.IsNullOrEmpty(userName) ? null : userName;
                return engine.QueueUserService_SearchSimple(data);
            }
        }

        /// <summary>
        /// 组合框数据
        /// </summary>
        /// <param name="account"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public EngineHelper.SearchModel<EngineHelper.queueuser> FindCombo(string account, string userName)
        {
            using (var engine = QueueEngine)
            {
                var data = new EngineHelper.Search_queueuser();
                // Page 0 with int.MaxValue as the size asks for all matching users in a single
                // page.
                data.Info = new EngineHelper.SearchPageInfo(0, int.MaxValue);
                data.Account = string.IsNullOrEmpty(account) ? null : account;
                data.UserName = string.IsNullOrEmpty(userName) ? null : userName;
                return engine.QueueUserService_SearchCombo(data);
            }
        }

        /// <summary>
        /// 根据窗口id获取用户信息
        /// </summary>
        /// <param name="winID"></param>
        /// <returns></returns>
        public List<EngineHelper.queueuser> GetByWinID(string winID)
        {
            using (var engine = QueueEngine)
            {
                return engine.QueueUserService_GetByWinID(winID);
            }
        }

        /// <summary>
        /// 根据用户id获取用户信息
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public EngineHelper.queueuser GetByUserID(string userid)
        {
            using (var engine = QueueEngine)
            {
                return engine.GetqueueuserByUserID(userid);
            }
        }

        /// <summary>
        /// 根据Account获取用户信息
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public EngineHelper.queueuser GetByAccount(string account)
        {
            using (var engine = QueueEngine)
            {
                return engine.TryGetqueueuserByAccount(account);
            }
        }

        /// <summary>
        /// 保存用户信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Save(EngineHelper.queueuser model)
        {
            using (var engine = QueueEngine)
            {
                // An empty UserID marks a new user; the generated ID is written into the caller's
                // model, so the caller holds the stored ID after the call.
                if (string.IsNullOrEmpty(model.UserID))
                {
                    //添加
                    model.UserID = EngineHelper.IDHelper.NewID().ToString();
                    engine.Insertqueueuser(model);
                }
                else
                {
                    //修改
                    engine.SavequeueuserByUserID(model);
                }
                return true;
            }
        }

        /// <summary>
        /// 根据用户id集合删除用户
        /// </summary>
        /// <param name="queueuserid"></param>
        /// <returns></returns>
        public bool Delete(List<string> queueuserid)
        {
            using (var engine = QueueEngine)
            {
                // Users are deleted with one call per ID in list order; an empty list deletes
                // nothing and still returns true, and a null list throws.
                for (int i = 0; i < queueuserid.Count; i++)
                {
                    engine.DeletequeueuserByUserID(queueuserid[i]);
                }
                return true;
            }
        }

        /// <summary>
        /// 判断用户id是否重复
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ExistUserID(EngineHelper.queueuser model)
        {
            using (var engine = QueueEngine)
            {
                bool result = false;
                // The lookup is by Account, the value that must not be shared between users.
                var data = engine.TryGetqueueuserByAccount(model.Account);
                if (data != null)
                {
                    // A new user (empty UserID) conflicts with any user holding the account, while
                    // an edited user conflicts only with a different one: with Account "a01"
                    // stored for UserID "5", a model with UserID "5" gives false and one with
                    // UserID "7" gives true.
                    if (string.IsNullOrEmpty(model.UserID) || data.UserID != model.UserID)
                    {
                        return true;
                    }

                }
                return result;
            }
        }
    }
}
