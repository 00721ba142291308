/*
 * Answers queries over one module XML file, which the static constructor loads once into a shared
 * document. The queries return module class names, menu shortcuts, permissions or system names,
 * filtered by a system name or by a set of permission ids. Every query walks /modules/module. A
 * missing system attribute means the default system, and a missing enable attribute means enabled.
 * The system-filtered queries skip modules whose enable is "0", while the permission-based queries
 * and the parameterless GetAllModules ignore that flag. EnableModules is the only writer: it
 * rewrites every module's enable flag in the shared document and saves it to the same file, so
 * later queries in this process see the new flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 模块配置文件
    /// </summary>
    public static class ModuleConfiguration
    {
        /// <summary>
        /// Physical path of modules.xml, resolved from the current request when the type is
        /// initialized; EnableModules saves back to this same path.
        /// </summary>
        static string xmlFile = String.Empty;
        /// <summary>
        /// Shared by every query and never reloaded from disk by this class, so changes made to the
        /// file by other means are not seen until the application domain restarts.
        /// </summary>
        static XmlDocument xml = new XmlDocument();

        /// <summary>
        /// Runs on first use of the class and needs HttpContext.Current, so the first call must
        /// come during a web request. If MapPath or Load throws, type initialization fails and
        /// every later call throws TypeInitializationException.
        /// </summary>
        static ModuleConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/module/modules.xml");
            xml.Load(xmlFile);
        }

        /// <summary>
        /// 读取所有模块
        /// </summary>
        /// <returns></returns>
        public static string[] GetAllModules(string system)
        {
            List<string> lst = new List<string>();
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                // A module without a system attribute belongs to the default system, so passing
                // that default name also returns such modules.
                string nodeSystem = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                string enable = node.Attributes["enable"] != null ? node.Attributes["enable"].Value : "1";
                // Only the exact text "0" disables a module; a missing attribute or any other
                // value, such as "false", counts as enabled.
                if("0".Equals(enable))continue;
                // String.Equals here is an ordinal, case-sensitive comparison; a null system
                // matches nothing, because nodeSystem is never null.
                if (nodeSystem.Equals(system))
                {
                    // Every matching module must carry a class attribute. Values are returned in
                    // document order, and duplicates are kept.
                    lst.Add(node.Attributes["class"].Value);
                }
            }
            return lst.ToArray();
        }
        /// <summary>
        /// 读取所有菜单
        /// </summary>
        /// <returns></returns>
        public static ShortcutItem[] GetAllShortcuts(string system)
        {
            List<ShortcutItem> lst = new List<ShortcutItem>();
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                string nodeSystem = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                string enable = node.Attributes["enable"] != null ? node.Attributes["enable"].Value : "1";
                if ("0".Equals(enable)) continue;
                if (nodeSystem.Equals(system))
                {
                    // One shortcut is built for each enabled module of the system. displayName,
                    // iconClass and moduleId are required attributes; IsCommon keeps its default
                    // unless isCommon is present.
                    ShortcutItem item = new ShortcutItem();
                    item.Name = node.Attributes["displayName"].Value;
                    item.IconCls = node.Attributes["iconClass"].Value;
                    item.Module = node.Attributes["moduleId"].Value;
                    // Convert.ToBoolean accepts only "true" or "false" (any case, surrounding
                    // whitespace ignored), so a value such as "1" throws FormatException.
                    if (node.Attributes["isCommon"] != null)
                        item.IsCommon = Convert.ToBoolean(node.Attributes["isCommon"].Value);
                    lst.Add(item);
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// 读取所有权限
        /// </summary>
        /// <returns></returns>
        public static PermissionModel[] GetAllPermissions(string system)
        {
            List<PermissionModel> lst = new List<PermissionModel>();
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                string nodeSystem = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                string enable = node.Attributes["enable"] != null ? node.Attributes["enable"].Value : "1";
                if ("0".Equals(enable)) continue;

                if (nodeSystem.Equals(system))
                {
                    string moduleId = node.Attributes["moduleId"].Value;
                    string moduleDisplayName = node.Attributes["displayName"].Value;

                    // Only direct children are scanned. Comments and text nodes fail the name
                    // check below and are skipped.
                    XmlNodeList childNodes = node.ChildNodes;
                    foreach (XmlNode pNode in childNodes)
                    {
                        if (pNode.Name != "permission")
                        {
                            continue;
                        }
                        PermissionModel item = new PermissionModel();
                        item.ModuleId = moduleId;
                        item.ModuleDisplayName = moduleDisplayName;
                        // id, displayName and remark are all required on each permission element.
                        // Every permission becomes its own PermissionModel, tagged with its
                        // module's id, display name and resolved system.
                        item.Id = pNode.Attributes["id"].Value;
                        item.DisplayName = pNode.Attributes["displayName"].Value;
                        item.Remak = pNode.Attributes["remark"].Value;
                        item._System = nodeSystem;
                        lst.Add(item);
                    }
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// 获取模块对应的System
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSystemsByAllModules()
        {
            List<string> lst = new List<string>();

            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                string nodeSystem = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                string enable = node.Attributes["enable"] != null ? node.Attributes["enable"].Value : "1";
                if ("0".Equals(enable)) continue;
                // Each system is kept once, in the order its first enabled module appears; for
                // example, modules in systems A, B, A give [A, B].
                if(!lst.Contains(nodeSystem))
                    lst.Add(nodeSystem);
            }
            return lst;
        }

        /// <summary>
        /// 读取系统下的所有权限
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllPermissionsList(string system)
        {
            List<string> lst = new List<string>();
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                string nodeSystem = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                string enable = node.Attributes["enable"] != null ? node.Attributes["enable"].Value : "1";
                if ("0".Equals(enable)) continue;
                if (nodeSystem.Equals(system))
                {
                    string moduleId = node.Attributes["moduleId"].Value;
                    string moduleDisplayName = node.Attributes["displayName"].Value;

                    XmlNodeList childNodes = node.ChildNodes;
                    foreach (XmlNode pNode in childNodes)
                    {
                        if (pNode.Name != "permission")
                        {
                            continue;
                        }
                        // Only permission ids are collected, in document order; an id declared
                        // under two modules appears twice.
                        lst.Add(pNode.Attributes["id"].Value);
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// 读取用户在系统下的所有权限
        /// </summary>
        /// <returns></returns>
        public static List<string> GetUserPermissionsList(string system,List<string> userPermissions)
        {
            List<string> lst = new List<string>();
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                string nodeSystem = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                string enable = node.Attributes["enable"] != null ? node.Attributes["enable"].Value : "1";
                if ("0".Equals(enable)) continue;
                // A null or empty system widens the match to every enabled module, unlike the
                // other system filters, which need an exact match.
                if (nodeSystem.Equals(system) || string.IsNullOrEmpty(system))
                {
                    string moduleId = node.Attributes["moduleId"].Value;
                    string moduleDisplayName = node.Attributes["displayName"].Value;

                    XmlNodeList childNodes = node.ChildNodes;
                    foreach (XmlNode pNode in childNodes)
                    {
                        if (pNode.Name != "permission")
                        {
                            continue;
                        }
                        lst.Add(pNode.Attributes["id"].Value);
                    }
                }
            }

            // The result is the intersection, ordered as in userPermissions and keeping its
            // repeats: configured ids [a, b] with user ids [b, x, b] give [b, b]. A null
            // userPermissions yields an empty list.
            List<string> result = new List<string>();
            if (userPermissions != null)
            {
                foreach (var item in userPermissions)
                {
                    if (lst.Contains(item))
                    {
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 读取所有模块
        /// </summary>
        /// <returns></returns>
        public static Module[] GetAllModules()
        {
            // Disabled modules are included. Enable holds the raw attribute text ("1" when
            // absent), and the system falls back to the default when missing.
            List<Module> lst = new List<Module>();
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                Module item = new Module();
                item.ModuleId = node.Attributes["moduleId"].Value;
                item.DisplayName = node.Attributes["displayName"].Value;
                item._System = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                item.Enable = node.Attributes["enable"] != null ? node.Attributes["enable"].Value : "1";
                lst.Add(item);
            }
            return lst.ToArray();
        }

        /// <summary>
        /// 通过权限获取模块
        /// </summary>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public static string[] GetModulesByPermissions(List<string> permissions)
        {
            List<string> lst = new List<string>();

            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                // A module qualifies when any direct permission child has an id contained in
                // permissions; neither system nor enable is checked here.
                bool flag = false;
                foreach (XmlNode pNode in node.ChildNodes)
                {
                    // permissions must not be null once any permission child with an id is
                    // reached, since Contains is called on it.
                    if (pNode.Name == "permission" && pNode.Attributes["id"] != null && permissions.Contains(pNode.Attributes["id"].Value))
                    {
                        flag = true;
                        break;
                    }
                }

                if (flag)
                {
                    lst.Add(node.Attributes["class"].Value);
                    // dependencies is a comma-separated list of moduleIds. Each entry must match
                    // an existing module's moduleId exactly, with no spaces around commas, and
                    // that module must have a class attribute, because the looked-up node is used
                    // directly.
                    if (node.Attributes["dependencies"] != null)
                    {
                        string value = node.Attributes["dependencies"].Value;
                        string[] dependencies = value.Split(',');
                        foreach (var dependencie in dependencies)
                        {
                            XmlNode childNode = xml.SelectSingleNode("/modules/module[@moduleId='" + dependencie + "']");
                            lst.Add(childNode.Attributes["class"].Value);
                        }
                    }
                }

            }
            // Distinct removes repeats that arise when a module qualifies on its own and is also
            // pulled in as a dependency; the first occurrence keeps its position.
            return lst.Distinct().ToArray();
        }

        /// <summary>
        /// 通过权限获取系统
        /// </summary>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public static List<string> GetSystemsByPermissions(List<string> permissions)
        {
            List<string> lst = new List<string>();

            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                bool flag = false;
                foreach (XmlNode pNode in node.ChildNodes)
                {
                    if (pNode.Name == "permission" && pNode.Attributes["id"] != null && permissions.Contains(pNode.Attributes["id"].Value))
                    {
                        flag = true;
                        break;
                    }
                }

                if (flag)
                {
                    // Systems are collected once each, in the order of the first qualifying
                    // module; disabled modules still count.
                    string nodeSystem = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                    if (!lst.Contains(nodeSystem))
                        lst.Add(nodeSystem);
                }

            }
            return lst;
        }

        /// <summary>
        /// 通过权限获取菜单
        /// </summary>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public static ShortcutItem[] GetShortcutsByPermission(List<string> permissions)
        {
            List<ShortcutItem> lst = new List<ShortcutItem>();

            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                bool flag = false;
                foreach (XmlNode pNode in node.ChildNodes)
                {
                    if (pNode.Name == "permission" && pNode.Attributes["id"] != null && permissions.Contains(pNode.Attributes["id"].Value))
                    {
                        flag = true;
                        break;
                    }
                }

                if (flag)
                {
                    ShortcutItem item = new ShortcutItem();
                    item.Name = node.Attributes["displayName"].Value;
                    item.IconCls = node.Attributes["iconClass"].Value;
                    item.Module = node.Attributes["moduleId"].Value;
                    if (node.Attributes["isCommon"] != null)
                        item.IsCommon = Convert.ToBoolean(node.Attributes["isCommon"].Value);
                    lst.Add(item);
                    if (node.Attributes["dependencies"] != null)
                    {
                        string value = node.Attributes["dependencies"].Value;
                        string[] dependencies = value.Split(',');
                        foreach (var dependencie in dependencies)
                        {
                            XmlNode childNode = xml.SelectSingleNode("/modules/module[@moduleId='" + dependencie + "']");
                            // Each dependency gets its own shortcut, built the same way as the
                            // qualifying module's, so the same required attributes apply to
                            // dependency modules.
                            item = new ShortcutItem();
                            item.Name = childNode.Attributes["displayName"].Value;
                            item.IconCls = childNode.Attributes["iconClass"].Value;
                            item.Module = childNode.Attributes["moduleId"].Value;
                            if (childNode.Attributes["isCommon"] != null)
                                item.IsCommon = Convert.ToBoolean(childNode.Attributes["isCommon"].Value);
                            lst.Add(item);
                        }
                    }
                }

            }

            // Grouping by Module keeps the first shortcut per module id, in first-seen order: A
            // (depending on B) followed by B qualifying yields A, B, with the later B entry
            // dropped.
            var distinct = lst.GroupBy(item => item.Module).Select(g => g.First());
            ShortcutItem[] result = distinct.ToArray();
            return result;
        }

        /// <summary>
        /// 启用模块
        /// </summary>
        /// <param name="modules"></param>
        public static void EnableModules(List<string> modules)
        {
            // Every module is rewritten: ids in modules get "1" and all others get "0". The list
            // must therefore name every module that should stay enabled, and a null list disables
            // all of them.
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                string moduleId = node.Attributes["moduleId"].Value;
                // A missing enable attribute is created here and attached by the Append below. For
                // an existing attribute, Append replaces the attribute of the same name, so the
                // new value stands either way.
                XmlAttribute attr = node.Attributes["enable"];
                if (attr == null)
                    attr = xml.CreateAttribute("enable");
                if (modules != null && modules.Contains(moduleId))
                {
                    attr.Value = "1";
                }
                else
                {
                    attr.Value = "0";
                }
                node.Attributes.Append(attr);
            }

            // Persists all flag changes in one save. The in-memory document already holds them, so
            // the system-filtered queries reflect the new flags without a reload.
            xml.Save(xmlFile);
        }
    }
}
