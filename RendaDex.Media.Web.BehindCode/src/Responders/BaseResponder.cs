/*
 * Base class for request responders, writing JSON results to the current HTTP response and
 * checking the session user's permissions. Every helper reads HttpContext.Current, so they work
 * only while a request is being handled. Permission checks read the USER session entry and let
 * configured system accounts through. Otherwise they match permission names from UserService. On
 * failure they write the error response themselves and return false.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Models;
using NLog;
using System.Linq;
using System.Text.RegularExpressions;

namespace RendaDex.Media.Web.BehindCode.Responders
{
    public abstract class BaseResponder
    {
        /// <summary>
        /// Static, so all subclasses share one logger named after BaseResponder.
        /// </summary>
        protected static Logger nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Accepts only dotted JavaScript identifiers such as cb1 or app.done; any other callback
        /// value is ignored, and the plain JSON is written instead.
        /// </summary>
        private static readonly Regex callbackPattern = new Regex(@"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$");
        /// <summary>
        /// Message is the translated accidentalaction text, a full-width colon, then the action
        /// name, because format argument {1} comes before {0}; e.g. action "save" ends in "：save".
        /// </summary>
        protected void ActionNotFound(string action)
        {
            ResponseModel rm = new ResponseModel()
            {
                First = false,
                Fourth = string.Format("{1}：{0}", action, Translate("accidentalaction"))
            };
            ResponseWrite(rm);
        }

        /// <summary>
        /// ffmpeg -i 输出中最后一个 Video: 行的分辨率 WxH（无则为空）
        /// </summary>
        protected static string VideoResolution(string output)
        {
            // Takes the last "Video: " occurrence, then the first WxH that follows ", " on that
            // same line; e.g. "Video: h264, yuv420p, 1920x1080, 25 fps" yields "1920x1080". An
            // empty group value gives "" when there is no match.
            int index = output.LastIndexOf("Video: ");
            return index == -1 ? "" : Regex.Match(output.Substring(index), @"^[^\n]*?, (\d+x\d+)").Groups[1].Value;
        }

        protected void ResponseWrite(ResponseModel rm)
        {
            HttpRequest req = HttpContext.Current.Request;
            HttpResponse res = HttpContext.Current.Response;
            // A null model still writes an empty JSON object without callback wrapping, so the
            // client always gets parseable JSON.
            if (null == rm)
            {
                res.Write("{}");
            }
            else
            {
                string json = JsonHelper.SerializeObject(rm);
                string cb = req.Params.Get("callback");
                // Wraps the JSON only when the callback is non-empty and passes callbackPattern;
                // e.g. callback=cb1 turns {...} into cb1({...}).
                if (!string.IsNullOrEmpty(cb) && callbackPattern.IsMatch(cb))
                    json = cb + "(" + json + ")";
                res.Write(json);
            }
        }
        /// <param name="iosDateTime">除了callback回调，还需要处理ios平台-%D</param>
        protected void ResponseWrite(ResponseModel rm, bool iosDateTime)
        {
            // Falls back to the plain overload when the iOS format is off or the model is null;
            // otherwise it uses the iOS date-time serializer with the same callback rule.
            if (!iosDateTime || rm == null)
            {
                ResponseWrite(rm);
                return;
            }
            string content = JsonHelper.SerializeObjectIosDateTime(rm);
            string callback = HttpContext.Current.Request.Params.Get("callback");
            if (!string.IsNullOrEmpty(callback) && callbackPattern.IsMatch(callback))
                content = callback + "(" + content + ")";
            HttpContext.Current.Response.Write(content);
        }

        /// <summary>
        /// 响应器是否需要验证是否登录
        /// </summary>
        public virtual bool CheckLoginOrNot()
        {
            // Returns false by default; subclasses override it to report that login is required.
            return false;
        }

        /// <summary>
        /// Chosen only for arguments not statically typed as ResponseModel or string; it never
        /// applies callback wrapping, and null writes {}.
        /// </summary>
        protected void ResponseWrite(object obj)
        {
            HttpRequest req = HttpContext.Current.Request;
            HttpResponse res = HttpContext.Current.Response;
            if (null == obj)
            {
                res.Write("{}");
            }
            else
            {
                string json = JsonHelper.SerializeObject(obj);
                res.Write(json);
            }
        }
        protected void ResponseWrite(string text)
        {
            HttpRequest req = HttpContext.Current.Request;
            HttpResponse res = HttpContext.Current.Response;
            res.Write(text);
        }

        /// <summary>
        /// Reads the first entry of a sorter array such as [{"property":"name","direction":"ASC"}],
        /// giving sort "name" and dir "ASC". A parse error, an empty array or a missing key throws
        /// into the catch, which sets both outputs to empty.
        /// </summary>
        protected void FindSorter(string sortJson, out string sort, out string dir)
        {
            try
            {
                JArray arr = JArray.Parse(sortJson);
                sort = arr.First["property"].ToString();
                dir = arr.First["direction"].ToString();
            }
            catch
            {
                sort = string.Empty;
                dir = string.Empty;
            }
        }

        protected string Translate(string key)
        {
            // The language is null when the session entry is unset, and it is passed to
            // Localization unchanged.
            HttpSessionState session = HttpContext.Current.Session;
            string language = session["SELECTED_LANGUAGE"] as string;
            return Localization.Translate(language, key);
        }

        /// <summary>
        /// 返回指定key的语言资源
        /// </summary>
        public string tr(string key)
        {
            return Translate(key);
        }

        /// <summary>
        /// Overrides must call the base method, or the no-cache header is not set.
        /// </summary>
        public virtual void Prepare()
        {
            HttpResponse res = HttpContext.Current.Response;
            
            //设置缓冲模式为no-cache
            res.CacheControl = "no-cache";
        }

        /// <summary>
        /// 获取当前登录用户可操作的组织及用户ID（自己和下属组织及用户）
        /// </summary>
        /// <returns></returns>
        public List<string> GetCurrentUserSubUserIds()
        {
            GroupService groupService = ServiceManager.GetByType(typeof(GroupService)) as GroupService;
            IList<GroupModel> rtnGroup = new List<GroupModel>();
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            List<string> rtnStr = new List<string>();
            if (user != null)
            {
                // Ordinary accounts: collect their groups, remove duplicate ids, then fetch the
                // users in those groups. If the groups hold no users, the result is the user's own
                // id; with no groups, it stays empty. System accounts get every user id. With no
                // session user, the result is empty.
                if(!SystemUserConfiguration.HasAccount(user.Account))
                {
                    rtnGroup = groupService.FindAllGroupByUserIds(rtnGroup, user.Id);
                    List<string> groupIds = new List<string>();
                    foreach (GroupModel g in rtnGroup)
                    {
                        // Keeps the order in which ids are first seen; e.g. groups A, B, A give
                        // [A, B].
                        if (!groupIds.Contains(g.Id))
                        {
                            groupIds.Add(g.Id);
                        }
                    }
                    if (groupIds.Count > 0)
                    {
                        RoleService roleService = ServiceManager.GetByType(typeof(RoleService)) as RoleService;
                        rtnStr = roleService.FindUserIdsByGroupIds(groupIds);
                        if (rtnStr.Count == 0)
                        {
                            rtnStr.Add(user.Id);
                        } 
                    }
                }
                else
                {
                    UserService serservice = ServiceManager.GetByType(typeof(UserService)) as UserService;
                    rtnStr = serservice.FindAllUserIds();
                    List<string> systemUserIds = SystemUserConfiguration.GetSystemUserIds();
                    // Appended after the ids from the database, with no duplicate removal.
                    rtnStr.AddRange(systemUserIds);
                }

            }

            return rtnStr;

        }

        /// <summary>
        /// 根据用户ID获取用户信息
        /// </summary>
        /// <returns></returns>
        public List<UserModel> GetCurrentUserSubUserMsg(List<string> userIds)
        {
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                List<UserModel> rtnList = service.FindByIds(userIds);
            return rtnList;

        }

        public bool IfViewAllProgramPower(UserModel user)//判断是否具有查看所有节目单的权限
        {
            // Case-insensitive scan of the user's permission names that stops at the first match;
            // unlike HavePermission, it does not exempt system accounts.
            bool hasPermissioin = false; //权限
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions = service.FindPermission(user.Id);
  
            foreach (string permission in permissions)
            {
                if (string.Compare(permission, "program_ViewAllProgram", true) == 0)
                {
                    hasPermissioin = true;
                    break;
                }
            }
            return hasPermissioin;
        }

        public string GetProgramPermission(UserModel user)
        {
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions = service.FindPermission(user.Id);

            // Names are lower-cased before comparing, and "all" wins when both permissions are
            // held; with neither, the result is an empty string.
            string hasPermissionAll = permissions.Find(o => o.ToLower() == "program_viewallprogram");
            string hasPermissionCurGroup = permissions.Find(o => o.ToLower() == "program_viewcurrentusergroupprogram");

            if (hasPermissionAll != null) return "all";
            else if (hasPermissionCurGroup != null) return "curGroup";
            else return "";
        }



        public bool IfViewUserGroupProgramPower(UserModel user)//判断是否具有查看节目单的用户组权限
        {
            // Same scan as IfViewAllProgramPower, for a different permission name.
            bool hasPermissioin = false; //权限
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions = service.FindPermission(user.Id);

            foreach (string permission in permissions)
            {
                if (string.Compare(permission, "program_ViewCurrentUserGroupProgram", true) == 0)
                {
                    hasPermissioin = true;
                    break;
                }
            }
            return hasPermissioin;
        }
        public bool IfViewUserGroupResourcePower(UserModel user)//判断是否具有查看素材资源中的用户组权限
        {
            // Same case-insensitive, first-match scan.
            bool hasPermissioin = false; //权限
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions = service.FindPermission(user.Id);

            foreach (string permission in permissions)
            {
                if (string.Compare(permission, "resource_UserGroupResource", true) == 0)
                {
                    hasPermissioin = true;
                    break;
                }
            }
            return hasPermissioin;
        }

        public bool PermissionAdViewOthers(UserModel user)//判断是否具有查看其他用户组中的广告权限
        {
            // Same case-insensitive, first-match scan.
            bool hasPermissioin = false; //权限
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions = service.FindPermission(user.Id);
            foreach (string permission in permissions)
            {
                if (string.Compare(permission, "ad_ViewOthersAd", true) == 0)
                {
                    hasPermissioin = true;
                    break;
                }
            }
            return hasPermissioin;
        }

        /// <summary>
        /// Sentinel name that CheckPermission grants without a lookup; the string overload still
        /// requires a session user when checkSession is true.
        /// </summary>
        protected string CommonPermission = "commonPermission";

        /// <summary>
        /// Or grants when any listed permission is held; And grants only when all are held.
        /// </summary>
        public enum Logical
        {
            Or=0,
            And=1
        }

        public bool CheckPermission(string opPermission, bool checkSession = true)
        {
            // A missing session user with checkSession set writes a session_timeout failure. The
            // sentinel passes. Otherwise HavePermission decides, and a refusal is logged at debug
            // level and written as a no-permission failure.
            var user = HttpContext.Current.Session["USER"];
            ResponseModel rm = new ResponseModel();
            if(checkSession && user==null)
            {
                rm.First = false;
                rm.Third = "session_timeout";
                rm.Fourth = tr("illegal operation");
                ResponseWrite(rm);
                return false;
            }

            if (opPermission == CommonPermission)
            {
                return true;
            }

            bool result = HavePermission(user as UserModel, opPermission);
            if (!result)
            {                
                rm.First = false;
                rm.Fourth = tr("no permission");
                nlog.Debug(rm.Fourth + "== Permission=" + opPermission + ";User="+ (user==null?"": (user as UserModel).Account));
                ResponseWrite(rm);
            }
            return result;
        }

        public bool CheckPermission(string[] opPermissions, Logical logic = Logical.Or)
        {
            // An empty array, or one holding only CommonPermission, passes before the session
            // check; a CommonPermission mixed with other names is looked up like any other name.
            if (opPermissions.Length == 0 || (opPermissions.Length==1 && opPermissions[0]== CommonPermission)) return true;

            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            if (user == null)
            {
                ResponseWrite(new ResponseModel() { First = false, Third = "session_timeout", Fourth = tr("illegal operation") });
                return false;
            }
            // Or stops at the first permission held; And stops at the first one missing. E.g. a
            // user holding only b passes Or over [a,b] but fails And at a.
            bool result = true;
            if (logic == Logical.Or)
            {
                foreach (string opPermission in opPermissions)
                {
                    result = HavePermission(user, opPermission);
                    if (result)
                    {
                        break;
                    }
                }
            }
            else
            {
                foreach (string opPermission in opPermissions)
                {
                    result = HavePermission(user, opPermission);
                    if (!result)
                    {
                        break;
                    }
                }
            }
            if (!result)
            {
                ResponseModel rm = new ResponseModel();
                rm.First = false;
                rm.Fourth = tr("no permission");
                nlog.Debug(rm.Fourth + "== Permission=" + string.Join(",", opPermissions) + ";User=" + user.Account);
                ResponseWrite(rm);
            }
            return result;
        }


        public bool HavePermission(UserModel user, string opPermission)
        {
            // System accounts pass every check without a permission lookup.
            if (SystemUserConfiguration.HasAccount(user.Account))
            {
                return true;
            }

            bool hasPermissioin = false; //权限
            UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
            List<string> permissions = service.FindPermission(user.Id);
            foreach (string permission in permissions)
            {
                // Both sides are lower-cased and then compared ignoring case, so "Program_X"
                // matches "program_x".
                if (string.Compare(permission.ToLower(), opPermission.ToLower(), true) == 0)
                {
                    hasPermissioin = true;
                    break;
                }
            }
            return hasPermissioin;
        }
 
    }
}
