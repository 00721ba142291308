/*
 * Shared base for Ajax responders: it writes response models as JSON (wrapped for a JSONP callback
 * when asked), parses sort parameters, translates keys by the session language, and works out
 * which user IDs and permissions the session user has. Every member reads HttpContext.Current, so
 * they only work during a request, with the user stored in the session under "USER" and the
 * language under "SELECTED_LANGUAGE". Services come from ServiceManager, which keeps one shared
 * instance per service type. ResponderManager calls Prepare before a subclass's Process, and uses
 * CheckLoginOrNot to decide whether a caller with no session user is turned away.
 */
using RendaDex.Media.Web.BehindCode.Utility;
using NLog;
using System.Web;
using RendaDex.Media.Model.DB;
using System.Collections.Generic;
using RendaDex.Media.Service;
using System.Web.SessionState;
using System;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.Web;
using System.Text.RegularExpressions;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    /// <summary>
    /// Ajax响应器的抽象基类
    /// </summary>
    public abstract class BaseResponder
    {
        protected static Logger nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Accepts only a dotted chain of JavaScript identifiers, for example "jQuery123" or
        /// "app.cb". A value such as "x(1)" fails the match, and ResponseWrite then writes plain
        /// JSON without the wrapper.
        /// </summary>
        private static readonly Regex callbackPattern = new Regex(@"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$", RegexOptions.Compiled);

        /// <summary>
        /// 响应Ajax请求
        /// </summary>
        /// <param name="rm"></param>
        /// <param name="iosDateTime">除了callback回调，还需要处理ios平台-%D</param>
        protected void ResponseWrite(ResponseModel rm, bool iosDateTime = false)
        {
            HttpRequest req = HttpContext.Current.Request;
            HttpResponse resp = HttpContext.Current.Response;

            // A null model is sent as an empty JSON object, and no callback wrapping is applied in
            // that case.
            if (rm == null)
            {
                resp.Write("{}");
            }
            else
            {
                string content = "";

                // iosDateTime only chooses the serializer; both branches go through the same
                // callback handling below.
                if (iosDateTime)
                {
                    content = JsonHelper.SerializeObjectIosDateTime(rm);
                }
                else
                {
                    content = JsonHelper.SerializeObject(rm);
                }

                //回调方法支持js跨域Get传递
                string callback = req.Params.Get("callback");
                // With callback=cb the body becomes cb({...}), so a cross-domain GET can load it
                // as a script.
                if (!string.IsNullOrEmpty(callback) && callbackPattern.IsMatch(callback))
                    content = callback + "(" + content + ")";

                resp.Write(content);
            }
        }

        /// <summary>
        /// Serializes any object without the callback handling or the iOS date option; null still
        /// yields {}.
        /// </summary>
        protected void ResponseWrite(Object obj)
        {
            
            HttpRequest req = HttpContext.Current.Request;
            HttpResponse resp = HttpContext.Current.Response;
           
           
                if (obj == null)
                {
                    resp.Write("{}");
                }
                else
                {
                    string content = JsonHelper.SerializeObject(obj);
                    resp.Write(content);
                }
               
            
        }


        /// <summary>
        /// 从JSON字符串型解析出sort参数值
        /// </summary>
        /// <param name="sortJson"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        protected void FindSorter(string sortJson, out string sort, out string dir)
        {
            // Only the first sorter in the array is read. For
            // [{"property":"StartTime","direction":"DESC"}], sort is StartTime and dir is DESC.
            try
            {
                //[
                //	{"property":"StartTime","direction":"DESC"}
                //]
                JArray sorters = JArray.Parse(sortJson);
                sort = sorters.First["property"].ToString();
                dir = sorters.First["direction"].ToString();
            }
            catch
            {
                // Invalid JSON, an empty array (First is null), or a missing key all throw and end
                // up here, so callers get two empty strings instead of an exception.
                sort = string.Empty;
                dir = string.Empty;
            }
        }

        /// <summary>
        /// 多语言翻译
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected string Translate(string key)
        {
            HttpSessionState session = HttpContext.Current.Session;
            // The session value is passed on as it is and is null when no language was stored.
            string language = session["SELECTED_LANGUAGE"] as string;
            return Localization.Translate(language, key);
        }

        /// <summary>
        /// 响应器在处理请求前，预处理
        /// </summary>
        public virtual void Prepare()
        {
            HttpResponse resp = HttpContext.Current.Response;
            // Stops browsers and proxies from caching Ajax results; an override that does not call
            // this base version drops the header.
            resp.CacheControl = "no-cache";
        }

        /// <summary>
        /// 获取当前用户查看的用户ID
        /// </summary>
        public List<string> GetCurrentUserSubUserIds()
        {
            // Three outcomes: with no session user the list is empty; an account listed in
            // SystemUserConfiguration gets every user ID plus the configured system IDs; any other
            // user gets the users of their groups.
            GroupService service = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            IList<GroupModel> allCanRootGroups = new List<GroupModel>();
            List<string> userGroupIds = new List<string>();

            //取当前用户的userId和授权组ids，可以允许查看下面的用户的实体的数据，
            UserModel curUser = HttpContext.Current.Session["USER"] as UserModel;
            List<string> userIds = new List<string>();
            if (curUser != null)
            {
                //是否为200系统的账号？
                if (SystemUserConfiguration.HasAccount(curUser.Account))
                {
                    UserService uSer = ServiceManager.GetByType(typeof(UserService)) as UserService;
                    userIds = uSer.FindAllUserIds();


                    List<string> hbUserIds = SystemUserConfiguration.GetSystemUserIds();
                    // AddRange does not de-duplicate, so an ID returned by both sources appears
                    // twice.
                    userIds.AddRange(hbUserIds);
                }
                else
                {
                    // allCanRootGroups is always passed in empty from here.
                    IList<GroupModel> groups = service.FindAllGroupByUserIds(allCanRootGroups, curUser.Id);
                    // 取当前用户相关授权组 从所有授权组的实体列表里面找  
                    List<string> allGroupIds = new List<string>();
                    // Group IDs are de-duplicated before roles are queried; for example, groups
                    // g1, g2, g1 yield [g1, g2].
                    foreach (GroupModel g in groups)
                    {
                        if (!allGroupIds.Contains(g.Id))
                        {
                            allGroupIds.Add(g.Id);
                        }
                    }
                    // A user in no group gets an empty list here, not their own ID.
                    if (allGroupIds.Count > 0)
                    {
                        RoleService rSer = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
                        userIds = rSer.FindUserIdsByGroupIds(allGroupIds);//取用户IDs
                        // Groups that resolve to no users still leave the caller able to see their
                        // own data.
                        if (userIds.Count == 0)
                        {
                            userIds.Add(curUser.Id);
                        }
                    }
                }

            }
            return userIds;
        }

        /// <summary>
        /// 获取当前用户查看的用户DataTable
        /// </summary>
        public List<UserModel> GetCurrentUserSubUserMsg(List<string> userIds)
        {
            // The IDs are passed straight to UserService, so an empty list from
            // GetCurrentUserSubUserIds is handed on unchanged.
            UserService uSer = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<UserModel> users = uSer.FindByIds(userIds);
            return users;
        }


        /// <summary>
        /// 判断是否有查看用户下面所有节目的权限
        /// </summary>
        /// <param name="user">当前登录用户</param>
        /// <returns></returns>
        public bool IfViewAllProgramPower(UserModel user)
        {
            bool retFlag = false;

            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            // Permissions are loaded again from UserService on every call and mapped through
            // ModuleConfiguration for the user's _System. The match below ignores case, so
            // "PROGRAM_VIEWOTHERS" also counts.
            List<string> permissions = service.FindPermission(user.Id);
            List<string> coagent_perissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissions);
            
            foreach (string p in coagent_perissions)
            {
                if (string.Compare(p, "program_ViewOthers", true) == 0)
                {
                    retFlag = true;
                    break;
                }
            }

            return retFlag;
        }

     
        /// <summary>
        /// 判断是否有查看当前分组用户下面所有节目的权限
        /// </summary>
        /// <param name="user">当前登录用户</param>
        /// <returns></returns>
        public bool IfViewUserGroupProgramPower(UserModel user)
        {
            bool retFlag = false;
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            // Same lookup as IfViewAllProgramPower, here matching
            // program_ViewCurrentUserGroupProgram.
            List<string> permissions = service.FindPermission(user.Id);
            List<string> coagent_perissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissions);
            foreach (string p in coagent_perissions)
            {
                if (string.Compare(p, "program_ViewCurrentUserGroupProgram", true) == 0)
                {
                    retFlag = true;
                    break;
                }
            }
            return retFlag;
        }

        /// <summary>
        ///  判断是否有查看用户下面所有素材的权限
        /// </summary>
        /// <param name="user">当前登录用户</param>
        /// <returns></returns>
        public bool IfViewUserGroupResourcePower(UserModel user)
        {
            bool retFlag = false;
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            // Same lookup, here matching resource_UserGroupResource.
            List<string> permissions = service.FindPermission(user.Id);
            List<string> coagent_perissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissions);
            foreach (string p in coagent_perissions)
            {
                if (string.Compare(p, "resource_UserGroupResource", true) == 0)
                {
                    retFlag = true;
                    break;
                }
            }
            return retFlag;
        }

        /// <summary>
        /// 广告管理是否具有查看他人的广告权限
        /// </summary>
        /// <param name="user">当前登录用户</param>
        /// <returns></returns>
        public bool PermissionAdViewOthers(UserModel user)
        {
            bool retFlag = false;
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            // Same lookup, here matching ad_ViewOthersAd.
            List<string> permissions = service.FindPermission(user.Id);
            List<string> coagent_perissions = ModuleConfiguration.GetUserPermissionsList(user._System, permissions);
            foreach (string p in coagent_perissions)
            {
                if (string.Compare(p, "ad_ViewOthersAd", true) == 0)
                {
                    retFlag = true;
                    break;
                }
            }
            return retFlag;
        }
        /// <summary>
        /// 响应器是否需要验证是否登录
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckLoginOrNot()
        {
            // Responders that need a logged-in user override this to return true; while it returns
            // false, ResponderManager runs the responder even with no session user.
            return false;
        }
    }
}
