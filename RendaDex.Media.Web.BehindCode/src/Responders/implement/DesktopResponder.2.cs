/*
 * Serves desktop requests for the logged-in user held in session under "USER". These cover listing
 * and saving desktop shortcuts, saving wallpaper settings, reporting server state to accounts
 * known to SystemUserConfiguration, and reading or decrementing a client-info counter kept in
 * system configuration. Process routes on the exact "action" value. Each handler builds a
 * ResponseModel, sets First to the outcome and Second to any payload, and sends it with
 * ResponseWrite. User settings are saved as UserAttrModel name/value entries named "wallpaper",
 * "stretchWallpaper" and "shortcutIcon".
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.Model.Web;
using System.Web;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using RendaDex.Media.Model.DB.WM;
using Microsoft.Win32;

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
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;

            string action = request.Params.Get("action");

            // An unknown or missing action writes nothing.
            switch (action)
            {
                case "findusershortcut":
                    FindUserShortcut(request, response);
                    break;
                case "saveshortcut":
                    SaveShortcut(request, response);
                    break;
                case "savewallpaper":
                    SaveWallpaper(request, response);
                    break;
                case "getserverstate":
                    GetServerState(request, response);
                    break;
                case "getclientinfo":
                    GetClientInfo(request, response);
                    break;
                case "reduceclientinfotimes":
                    ReduceClientInfoTimes(request, response);
                    break;
            }
        }

        private void SaveWallpaper(HttpRequest request, HttpResponse response)
        {
            string wallpaper = request.Params.Get("wallpaper");
            string stretch = request.Params.Get("stretch");

            ResponseModel rm = new ResponseModel();

            // If the session has no user, the user.Id reads below throw inside the try, and the
            // reply is First = false.
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            try
            {
                UserAttrService service = ServiceManager.GetByType(typeof(UserAttrService)) as UserAttrService;

                bool isSuccess = service.Update(new UserAttrModel()
                {
                    Id = Guid.NewGuid().ToString("D"),
                    Name = "wallpaper",
                    UserId = user.Id,
                    Value = wallpaper
                });

                // The && short-circuits, so the stretch setting is saved only when the wallpaper
                // update succeeded; a failed first update leaves it untouched and returns false.
                isSuccess = isSuccess && service.Update(new UserAttrModel()
                {
                    Id = Guid.NewGuid().ToString("D"),
                    Name = "stretchWallpaper",
                    UserId = user.Id,
                    Value = stretch
                });

                rm.First = isSuccess;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
            }

            ResponseWrite(rm, false);
        }

        private void FindUserShortcut(HttpRequest request, HttpResponse response)
        {
            UserModel user = HttpContext.Current.Session["USER"] as UserModel;
            ResponseModel rm = new ResponseModel();
            try
            {
                // 若用户是管理员
                if (SystemUserConfiguration.HasAccount(user.Account))
                {
                    // Accounts known to SystemUserConfiguration skip the permission lookup and get
                    // every shortcut for the user's _System.
                    rm.Second = ModuleConfiguration.GetAllShortcuts(user._System);
                }
                else
                {
                    // 该用户拥有的所有功能
                    UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                    List<string> platformPermission = service.FindPermission(user.Id);

                    // 该用户平台权限拥有的功能
                    List<string> moduleList = ModuleConfiguration.GetUserPermissionsList(user._System, platformPermission);

                    // Second holds only the shortcuts tied to the filtered module list, so a
                    // shortcut appears only when the user's permissions cover its module under
                    // this _System.
                    rm.Second = ModuleConfiguration.GetShortcutsByPermission(moduleList);
                }

                rm.First = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
            }

            ResponseWrite(rm, false);
        }

        private void SaveShortcut(HttpRequest request, HttpResponse response)
        {
            string data = request.Params.Get("data");
            // Deserialization runs before the try, so a malformed data value is not turned into a
            // First = false reply the way the other failures are.
            List<string> list = JsonHelper.DeserializeObject<List<string>>(data);

            ResponseModel rm = new ResponseModel();
            try
            {
                UserAttrService service = ServiceManager.GetByType(typeof(UserAttrService)) as UserAttrService;
                // When data deserializes to null, nothing is saved and First keeps the
                // ResponseModel default.
                if (list != null)
                {
                    UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                    List<UserAttrModel> attrs = new List<UserAttrModel>();
                    // Each id becomes its own shortcutIcon attribute with a new GUID; the
                    // attribute list follows the order of the posted array, and duplicate ids are
                    // not merged.
                    foreach (string id in list)
                    {
                        attrs.Add(new UserAttrModel()
                        {
                            Id = Guid.NewGuid().ToString("D"),
                            Name = "shortcutIcon",
                            UserId = user.Id,
                            Value = id
                        });
                    }

                    // 该用户所有图标全部删除
                    if (attrs.Count == 0)
                        rm.First = service.Delete(user.Id, "shortcutIcon");
                    else
                        rm.First = service.SaveShortcut(attrs);
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
            }

            ResponseWrite(rm, false);
        }

        private void GetServerState(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                // Server details are returned only for a session user whose account
                // SystemUserConfiguration knows; anyone else gets a reply with First left at its
                // default and no Second.
                if (user != null)
                {
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        string platform = string.Empty;
                        string servicePackVersion = string.Empty;
                        // Opens the Windows version key read-only; a missing key or value leaves
                        // the matching string empty.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion", false))
                        {
                            if (key != null)
                            {
                                if (key.GetValue("ProductName") != null)
                                {
                                    platform = key.GetValue("ProductName").ToString();
                                }

                                if (key.GetValue("CSDVersion") != null)
                                {
                                    servicePackVersion = key.GetValue("CSDVersion").ToString();
                                }
                            }
                        }
                        // First is set before the database version lookup. An exception there
                        // still reaches the catch, which resets First to false and puts the
                        // message in Third.
                        rm.First = true;

                        DbUpgradeService dbUpgradeService = ServiceManager.GetByType(typeof(DbUpgradeService)) as DbUpgradeService;
                        DbUpgradeModel dbVersionInfo = dbUpgradeService.GetCurrentDbVersion();

                        // OS joins the product name and service-pack text with a space, so a
                        // machine with no CSDVersion value yields the product name followed by a
                        // trailing space. Both time stamps use the 24-hour "yyyy-MM-dd HH:mm:ss"
                        // format.
                        rm.Second = new
                        {
                            OS = string.Format("{0} {1}", platform, servicePackVersion),
                            is64bitSys = Environment.Is64BitOperatingSystem,
                            startTime = PEInformation.WindowsStartTime().ToString("yyyy-MM-dd HH:mm:ss"),
                            memInfo = PEInformation.GetMemInfo,
                            diskInfo = PEInformation.HardDisk,
                            cpuInfo = PEInformation.CpuLoad,
                            serverTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            isUpgrade = dbVersionInfo.IsUpgrade,
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                rm.First = false;
                rm.Third = ex.Message;
            }

            ResponseWrite(rm, false);
        }

        private void GetClientInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel rm = new ResponseModel();
            try
            {
                SysConfigService service = ServiceManager.GetByType(typeof(SysConfigService)) as SysConfigService;
                // Looks up system configuration entries for the "clientinfo-" tag-key prefix; only
                // the first returned entry is examined.
                List<SysConfigModel> result = service.FindByStartLikeTagkey("clientinfo-");
                rm.First = true;
                if (result != null && result.Count > 0)
                {
                    int times = 0;
                    // The entry's Value is read as a count. "3" gives 3 and the entry is returned,
                    // while "0", a negative number or non-numeric text gives no Second, so the
                    // client sees First = true with nothing to show.
                    int.TryParse(result[0].Value, out times);
                    if (times > 0)
                    {
                        rm.Second = result[0];
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged by message; the reply is still written with whatever
                // First held when the exception occurred.
                nlog.Error(ex.Message);
                
            }
            ResponseWrite(rm, false);
        }
        private void ReduceClientInfoTimes(HttpRequest request, HttpResponse response)
        {
            string tagkey = request.Params.Get("tagkey");
            ResponseModel OthRm = new ResponseModel();
            // A missing or empty tagkey is answered with Fourth = "tagkey is null" and First at
            // its default, without touching the service.
            if (string.IsNullOrEmpty(tagkey))
            {
                OthRm.Fourth = "tagkey is null";
                ResponseWrite(OthRm, false);
                return;
            }
            try
            {
                SysConfigService service = ServiceManager.GetByType(typeof(SysConfigService)) as SysConfigService;
                // First carries the service's result; GetClientInfo stops returning the entry once
                // its stored value is no longer above zero.
                OthRm.First = service.ReduceValueTimes(tagkey);
            }
            catch (Exception ex)
            {
                nlog.Error(ex.Message);
            }
            ResponseWrite(OthRm, false);
        }
    }
}
