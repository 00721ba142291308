/*
 * Reads the module catalogue from modules.xml in the web root and turns it into module class
 * names, navigation shortcuts, permission lists and module records. It also writes back which
 * modules are enabled. The file is loaded once, the first time the class is touched, into a single
 * static XmlDocument. Every method queries that in-memory copy, so a change saved by EnableModules
 * is seen at once by later calls without reloading. Most readers skip modules that Closed reports
 * as disabled. The permission-filtered methods add each permitted module and then the modules
 * named in its dependencies attribute, and remove repeats at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public static class ModuleConfiguration
    {
        /// <summary>
        /// Physical path of modules.xml. It is resolved in the static constructor and reused by
        /// EnableModules when saving.
        /// </summary>
        static string xmlFile = string.Empty;
        static XmlDocument xml = new XmlDocument();
        /// <summary>
        /// Runs on first use of the class and reads HttpContext.Current, so that first use must
        /// happen while a request is being served. Otherwise the type fails to initialise, and
        /// every later access throws TypeInitializationException.
        /// </summary>
        static ModuleConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/module/modules.xml");
            xml.Load(xmlFile);
        }

        /// <summary>
        /// 模块已关闭（enable="0"，由启用模块写入）
        /// </summary>
        private static bool Closed(XmlNode node)
        {
            // Only an explicit enable="0" closes a module. A missing attribute, or any other value
            // such as "1" or "false", leaves it open.
            return node.Attributes["enable"] != null && "0".Equals(node.Attributes["enable"].Value);
        }

        /// <summary>
        /// 返回当前系统中所有模块信息
        /// </summary>
        /// <returns></returns>
        public static string[] GetAllModules()
        {
            List<string> modules = new List<string>();

            XmlNodeList nodes = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodes)
            {
                if (Closed(node)) continue;
                // Every open module must carry a class attribute. Without one the indexer returns
                // null and the whole call throws NullReferenceException.
                modules.Add(node.Attributes["class"].Value);
            }
            return modules.ToArray();
        }

        /// <summary>
        /// 导航菜单的快捷方式
        /// </summary>
        /// <returns></returns>
        public static ShortcutItem[] GetAllShortcuts()
        {
            List<ShortcutItem> shortcutItems = new List<ShortcutItem>();

            XmlNodeList nodes = xml.SelectNodes("/modules/module");
            ShortcutItem item;
            foreach (XmlNode node in nodes)
            {
                if (Closed(node)) continue;
                // displayName, iconClass and moduleId are required on every open module. isCommon
                // is optional and stays at the ShortcutItem default when absent.
                item = new ShortcutItem();
                item.Name = node.Attributes["displayName"].Value;
                item.IconCls = node.Attributes["iconClass"].Value;
                item.Module = node.Attributes["moduleId"].Value;
                // Convert.ToBoolean accepts "true" or "false" in any case. A value such as "1"
                // throws FormatException and aborts the whole list.
                if (node.Attributes["isCommon"] != null)
                    item.IsCommon = Convert.ToBoolean(node.Attributes["isCommon"].Value);

                shortcutItems.Add(item);
            }
            return shortcutItems.ToArray();
        }

        /// <summary>
        /// 返回所有功能权限信息
        /// </summary>
        /// <returns></returns>
        public static PermissionModel[] GetAllPermissions()
        {
            List<PermissionModel> permissions = new List<PermissionModel>();

            XmlNodeList nodes = xml.SelectNodes("/modules/module");

            string moduleId;
            string module;
            XmlNodeList pnodes;
            PermissionModel permissionModel;
            // This loop does not call Closed, so permissions of disabled modules are listed too.
            foreach (XmlNode node in nodes)
            {
                moduleId = node.Attributes["moduleId"].Value;
                module = node.Attributes["displayName"].Value;
                // Only direct child elements named permission count. Other elements, comments and
                // text nodes are passed over by the Name check.
                pnodes = node.ChildNodes;
                foreach (XmlNode pnode in pnodes)
                {
                    if (pnode.Name != "permission")
                        continue;
                    permissionModel = new PermissionModel();
                    permissionModel.ModuleId = moduleId;
                    permissionModel.ModuleDisplayName = module;
                    permissionModel.Id = pnode.Attributes["id"].Value;
                    permissionModel.DisplayName = pnode.Attributes["displayName"].Value;
                    // id, displayName and remark are required on every permission element; a
                    // missing one throws NullReferenceException.
                    permissionModel.Remak = pnode.Attributes["remark"].Value;
                    permissions.Add(permissionModel);
                }
            }
            return permissions.ToArray();
        }

        /// <summary>
        /// 返回指定权限对应的模块信息
        /// </summary>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public static string[] GetModulesByPermissions(List<string> permissions)
        {
            List<string> modules = new List<string>();

            XmlNodeList nodes = xml.SelectNodes("/modules/module");

            bool flag;
            string dependencies;
            string[] moduleIds;
            XmlNode dnode;
            foreach (XmlNode node in nodes)
            {
                if (Closed(node)) continue;
                flag = false;
                // A module qualifies when at least one of its permission children has an id
                // contained in the permissions list, and the scan stops at the first match.
                // Permission elements without an id attribute are ignored here rather than
                // throwing.
                foreach (XmlNode pnode in node.ChildNodes)
                {
                    if (pnode.Name == "permission"
                        && pnode.Attributes["id"] != null
                        && permissions.Contains(pnode.Attributes["id"].Value))
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    modules.Add(node.Attributes["class"].Value);
                    if (node.Attributes["dependencies"] != null)
                    {
                        dependencies = node.Attributes["dependencies"].Value;
                        // Ids are split on commas only, so they must be written without spaces.
                        // "a,b" finds both modules, while "a, b" looks up " b".
                        moduleIds = dependencies.Split(',');
                        foreach (string moduleId in moduleIds)
                        {
                            // Each dependency id must equal an existing module's moduleId.
                            // Otherwise SelectSingleNode returns null and the next line throws
                            // NullReferenceException.
                            dnode = xml.SelectSingleNode("/modules/module[@moduleId='" + moduleId + "']");
                            modules.Add(dnode.Attributes["class"].Value);
                        }
                    }
                }
            }

            // Distinct removes the repeats that arise when a module is both permitted itself and
            // named as another's dependency. Permitted A with dependency B, plus permitted B,
            // gives A, B, B before this line and A, B after it.
            return modules.Distinct().ToArray();
        }

        /// <summary>
        /// 返回指定权限对应的导航菜单的快捷方式
        /// </summary>
        /// <param name="permissions"></param>
        /// <returns></returns>
        public static ShortcutItem[] GetShortcutsByPermission(List<string> permissions)
        {
            List<ShortcutItem> shortcutItems = new List<ShortcutItem>();

            XmlNodeList nodes = xml.SelectNodes("/modules/module");

            bool flag;
            ShortcutItem item;
            string dependencies;
            string[] moduleIds;
            XmlNode dnode;
            foreach (XmlNode node in nodes)
            {
                if (Closed(node)) continue;
                flag = false;
                foreach (XmlNode pnode in node.ChildNodes)
                {
                    if (pnode.Name == "permission" 
                        && pnode.Attributes["id"] != null 
                        && permissions.Contains(pnode.Attributes["id"].Value))
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    // The shortcut is built the same way as in GetAllShortcuts, and is followed by
                    // one shortcut for each dependency module.
                    item = new ShortcutItem();
                    item.Name = node.Attributes["displayName"].Value;
                    item.IconCls = node.Attributes["iconClass"].Value;
                    item.Module = node.Attributes["moduleId"].Value;
                    if (node.Attributes["isCommon"] != null)
                        item.IsCommon = Convert.ToBoolean(node.Attributes["isCommon"].Value);
                    shortcutItems.Add(item);

                    if (node.Attributes["dependencies"] != null)
                    {
                        dependencies = node.Attributes["dependencies"].Value;
                        moduleIds = dependencies.Split(',');
                        foreach (string moduleId in moduleIds)
                        {
                            dnode = xml.SelectSingleNode("/modules/module[@moduleId='" + moduleId + "']");
                            item = new ShortcutItem();
                            item.Name = dnode.Attributes["displayName"].Value;
                            item.IconCls = dnode.Attributes["iconClass"].Value;
                            item.Module = dnode.Attributes["moduleId"].Value;
                            if (dnode.Attributes["isCommon"] != null)
                                item.IsCommon = Convert.ToBoolean(dnode.Attributes["isCommon"].Value);
                            shortcutItems.Add(item);
                        }

                    }
                }
            }

            // Repeats are removed by moduleId, keeping the first item of each group. GroupBy
            // yields groups in order of first appearance, so a module reached both directly and as
            // a dependency stays where it first appeared.
            var v = shortcutItems.GroupBy(item => item.Module).Select(g => g.First());
            ShortcutItem[] a = v.ToArray();
            return a;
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
                // A module without a system attribute counts as belonging to the default platform
                // system. A missing enable attribute counts as "1", so this test agrees with
                // Closed.
                string nodeSystem = node.Attributes["system"] != null ? node.Attributes["system"].Value : "sw-media-manage-platform";
                string enable = node.Attributes["enable"] != null ? node.Attributes["enable"].Value : "1";
                if ("0".Equals(enable)) continue;

                // string.Equals is ordinal and case-sensitive here. Each returned permission also
                // records its module's system in _System.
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
                        PermissionModel item = new PermissionModel();
                        item.ModuleId = moduleId;
                        item.ModuleDisplayName = moduleDisplayName;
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
        /// 读取所有模块
        /// </summary>
        /// <returns></returns>
        public static Module[] GetAllModuleModels()
        {
            List<Module> lst = new List<Module>();
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            // Every module is listed, open or closed, with the same system and enable defaults as
            // GetAllPermissions(string).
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
        /// 启用模块
        /// </summary>
        /// <param name="modules"></param>
        public static void EnableModules(List<string> modules)
        {
            // Every module gets enable set: "1" if its moduleId is in modules and "0" otherwise. A
            // module left out of the list is disabled, and a null list disables all of them.
            XmlNodeList nodeList = xml.SelectNodes("/modules/module");
            foreach (XmlNode node in nodeList)
            {
                string moduleId = node.Attributes["moduleId"].Value;
                XmlAttribute attr = node.Attributes["enable"];
                // A module that had no enable attribute gets a new one, and the Append below
                // attaches it to the node.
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

            // Saving rewrites the whole file from the in-memory document, which the readers above
            // already reflect.
            xml.Save(xmlFile);
        }
    }
}
