/*
 * Finds plugins by scanning only the top level of the application's base directory for DLLs and
 * skipping some of them by fixed names. It loads each remaining assembly and creates one instance
 * of every concrete class whose interfaces include IPlugin, either directly or through ITCPPlugin
 * or IDaemonPlugin. It returns a new list in the order found. An exception from loading an
 * assembly, reading its types or running a constructor is not caught, so it ends the whole scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RendaDex.Media.Server.PluginManager
{
    public static class PluginLoader
    {
        public static List<IPlugin> LoadPlugins()
        {
            List<IPlugin> lstPlugins = new List<IPlugin>();

            //文件集合
            string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll", SearchOption.TopDirectoryOnly);

            Assembly associate;
            Type[] types;
            IPlugin plugin;

            foreach (string f in files)
            {
                // This test matches anywhere in the full path, not just the
                // file name.
                if (f.IndexOf("Media.Business.dll", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    continue;
                }

                // Only file names containing "plugin" in any case go on; for example
                // "RendaDex.WindowsApi.dll" is already dropped here, while
                // "Media.Server.DeamonPlugin.Collect.dll" passes and is skipped only by the
                // exact-name test below.
                if (Path.GetFileName(f).IndexOf("plugin", StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    continue;
                }

                // These name tests are exact and case-sensitive, unlike the two tests above.
                if (Path.GetFileName(f) == "Media.Server.DeamonPlugin.Collect.dll")
                {
                    continue;
                }

                if (Path.GetFileName(f) == "Media.Server.DeamonPlugin.DocumentConvert.dll")
                {
                    continue;
                }

                if (Path.GetFileName(f) == "Media.Server.DeamonPlugin.VideoConverter.dll")
                {
                    continue;
                }

                if (Path.GetFileName(f) == "gsdll32.dll")
                {
                    continue;
                }

                if (Path.GetFileName(f) == "libmupdf.dll")
                {
                    continue;
                }

                if (Path.GetFileName(f) == "RendaDex.WindowsApi.dll")
                {
                    continue;
                }
                //载入程序集
                associate = Assembly.LoadFrom(f);

                //找出所有插件定义，判断依据：实现了IPlugin的类
                types = Array.FindAll<Type>(associate.GetTypes(), (t) => { return t.IsClass && (!t.IsAbstract) && Array.Exists<Type>(t.GetInterfaces(), (ti) => { return ti == typeof(IPlugin); }); });

                foreach (Type t in types)
                {
                    // Activator needs a public parameterless constructor, and each type gets a new
                    // instance.
                    plugin = (IPlugin)Activator.CreateInstance(t);

                    // A new instance equals one already listed only if its class overrides Equals
                    // to say so.
                    if (!lstPlugins.Contains(plugin))
                    {
                        lstPlugins.Add(plugin);
                    }
                }
            }

            return lstPlugins;
        }
    }
}
