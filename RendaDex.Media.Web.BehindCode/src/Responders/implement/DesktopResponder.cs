/*
 * Serves the "desktop" requests for the signed-in user. Process maps the action parameter to one
 * of six handlers, each gated by CheckPermission. Handlers read the current UserModel from the
 * session's "USER" key and fetch their service from ServiceManager on each call. Wallpaper and
 * shortcut choices are stored as per-user UserAttrModel rows. The shortcut list and the server
 * state depend on whether SystemUserConfiguration knows the account, and the client-info pair
 * reads and reduces a sys-config value under a "clientinfo-" tag key. Every handler replies
 * through ResponseWrite with First as its success flag.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using System.Web.SessionState;
using Microsoft.Win32;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class DesktopResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "desktop"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            switch (request.Params.Get("action"))
            {
                case "findusershortcut":
                    if (CheckPermission(this.CommonPermission, true))
                        FindUserShortcut(request, response);
                    break;
                case "saveshortcut":
                    if (CheckPermission(this.CommonPermission, true))
                        SaveShortcut(request, response);
                    break;
                case "savewallpaper":
                    if (CheckPermission(this.CommonPermission, true))
                        SaveWallpaper(request, response);
                    break;
                case "getserverstate":
                    if (CheckPermission(this.CommonPermission, true))
                        GetServerState(request, response);
                    break;
                case "getclientinfo":
                    if (CheckPermission(this.CommonPermission, true))
                        GetClientInfo(request, response);
                    break;
                case "reduceclientinfotimes":
                    if (CheckPermission(this.CommonPermission, true))
                        ReduceClientInfoTimes(request, response);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Stores two user attributes, "wallpaper" with the path and "stretchWallpaper" with the
        /// stretch value, each under a new GUID id.
        /// </summary>
        private void SaveWallpaper(HttpRequest request, HttpResponse response)
        {
            string path = request.Params.Get("wallpaper");
            string stretch = request.Params.Get("stretch");
            ResponseModel result = new ResponseModel();
            // With no user in session, _curUser.Id throws inside the try, so the reply is First =
            // false.
            UserModel _curUser = HttpContext.Current.Session["USER"] as UserModel;
            try
            {
                UserAttrService us = ServiceManager.GetByType(typeof(UserAttrService)) as UserAttrService;
                bool saveResult = us.Update(new UserAttrModel()
                {
                    Id = Guid.NewGuid().ToString("D"),
                    Name = "wallpaper",
                    UserId = _curUser.Id,
                    Value = path
                });
                // Because && short-circuits, the stretch attribute is written only after the
                // wallpaper update returned true. If the first update succeeds and the second
                // fails, the wallpaper change stays stored while First reports false.
                saveResult = saveResult && us.Update(new UserAttrModel()
                {
                    Id = Guid.NewGuid().ToString("D"),
                    Name = "stretchWallpaper",
                    UserId = _curUser.Id,
                    Value = stretch
                });
                result.First = saveResult;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.First = false;
            }
            this.ResponseWrite(result);
        }

        private void FindUserShortcut(HttpRequest request, HttpResponse response)
        {
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            ResponseModel result = new ResponseModel();
            try
            {
                // Accounts known to SystemUserConfiguration get every configured shortcut. Any
                // other user gets only the shortcuts that match the permissions UserService finds
                // for their id.
                if (SystemUserConfiguration.HasAccount(user.Account))
                {
                    result.Second = ModuleConfiguration.GetAllShortcuts();
                }
                else
                {
                    UserService us = ServiceManager.GetByType(typeof(UserService)) as UserService;
                    List<string> permissions = us.FindPermission(user.Id);
                    result.Second = ModuleConfiguration.GetShortcutsByPermission(permissions);
                }
                result.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.First = false;
            }
            this.ResponseWrite(result);
        }

        private void SaveShortcut(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");

            // Deserialization sits outside the try block, so an exception from a malformed data
            // value leaves this handler without passing through the catch below or writing a
            // reply.
            List<string> items = JsonHelper.DeserializeObject<List<string>>(data);

            ResponseModel result = new ResponseModel();
            try
            {
                UserAttrService uas = ServiceManager.GetByType(typeof(UserAttrService)) as UserAttrService;
                // A null list skips saving entirely, and this handler then leaves First unset.
                if (items != null)
                {
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    var attrs = new List<UserAttrModel>();
                    foreach (var item in items)
                    {
                        attrs.Add(new UserAttrModel()
                        {
                            Id = Guid.NewGuid().ToString("D"),
                            Name = "shortcutIcon",
                            UserId = user.Id,
                            Value = item
                        });
                    };

                    // An empty array deletes all of the user's "shortcutIcon" attributes. A
                    // non-empty one goes to SaveShortcut, so ["a","b"] becomes two attribute rows
                    // with Value "a" and "b".
                    if (attrs.Count == 0)
                        result.First = uas.Delete(user.Id, "shortcutIcon");
                    else
                        result.First = uas.SaveShortcut(attrs);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.First = false;
            }
            this.ResponseWrite(result);
        }

        /// <summary>
        /// Only a session user whose account SystemUserConfiguration knows gets a snapshot. With no
        /// session user, or any other account, the reply carries no data and this handler leaves
        /// First unset.
        /// </summary>
        private void GetServerState(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                UserModel _curUser = HttpContext.Current.Session["USER"] as UserModel;
                UserService us = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (_curUser != null)
                {
                    if (SystemUserConfiguration.HasAccount(_curUser.Account))
                    {
                        #region windows version
                        string productName = string.Empty;
                        string sSPName = string.Empty;
                        // Reads the Windows product name and service-pack label from the local
                        // machine registry. A missing key or value leaves an empty string, so
                        // without CSDVersion the oSVersion text is the product name followed by a
                        // trailing space.
                        using (RegistryKey rkWinNT = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
                        {
                            if (rkWinNT != null)
                            {
                                if (rkWinNT.GetValue("ProductName") != null)
                                {
                                    productName = rkWinNT.GetValue("ProductName").ToString();
                                }
                                if (rkWinNT.GetValue("CSDVersion") != null)
                                {
                                    sSPName = rkWinNT.GetValue("CSDVersion").ToString();
                                }
                            }
                        }
                        #endregion windows version

                        result.First = true;
                        // The hardware figures come from PEInformation. uptime is the boot time
                        // from WindowsStartTime and, like queryTime, uses the yyyy-MM-dd HH:mm:ss
                        // pattern.
                        result.Second = new
                        {
                            oSVersion = string.Format("{0} {1}", productName, sSPName),
                            isX64 = Environment.Is64BitOperatingSystem,
                            uptime = PEInformation.WindowsStartTime().ToString("yyyy-MM-dd HH:mm:ss"),
                            memory = PEInformation.GetMemInfo,
                            externalMemory = PEInformation.HardDisk,
                            cpu = PEInformation.CpuLoad,
                            speed = PEInformation.GetNetworkCurrentSpeed,
                            queryTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                result.First = false;
                // This handler puts the error message in Third, unlike the weather handlers, which
                // use Fourth.
                result.Third = ex.Message;
            }
            this.ResponseWrite(result);
        }

        private void GetClientInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            try
            {
                SysConfigService sysConf = ServiceManager.GetByType(typeof(SysConfigService)) as SysConfigService;
                // Only the first entry whose tag key starts with "clientinfo-" is considered.
                var model = sysConf.FindByStartLikeTagkey("clientinfo-");
                result.First = true;
                if (model != null && model.Count > 0)
                {
                    int value = 0;
                    // A Value that does not parse to a positive integer, such as "0", "-2" or
                    // text, leaves value at or below zero, so Second stays empty. First is already
                    // true in that case.
                    int.TryParse(model[0].Value, out value);
                    if (value > 0)
                    {
                        result.Second = model[0];
                    }
                }
            }
            catch (Exception ex)
            {
                // If the lookup throws, First is never set, the error is logged by message only,
                // and the reply is still written.
                nlog.Error(ex.Message);
            }
            ResponseWrite(result);
        }
        private void ReduceClientInfoTimes(HttpRequest request, HttpResponse response)
        {
            // A missing or empty tagkey gets an immediate reply with the message in Fourth, and
            // the service is not called. Otherwise First carries ReduceValueTimes' result for that
            // key, and exceptions are logged with First left unset.
            string tagkey = request.Params.Get("tagkey");
            ResponseModel result = new ResponseModel();
            if (string.IsNullOrEmpty(tagkey))
            {
                result.Fourth = "tagkey is null";
                ResponseWrite(result);
                return;
            }
            try
            {
                SysConfigService sysConf = ServiceManager.GetByType(typeof(SysConfigService)) as SysConfigService;
                result.First = sysConf.ReduceValueTimes(tagkey);
            }
            catch (Exception ex)
            {
                nlog.Error(ex.Message);
            }
            ResponseWrite(result);
        }
    }
}
