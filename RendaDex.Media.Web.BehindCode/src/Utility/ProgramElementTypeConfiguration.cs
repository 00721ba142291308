/*
 * Keeps the program element type list in an XML file, loaded once into a shared XmlDocument when
 * the class is first used. Callers can read the visible types, read all types, change visibility
 * and read the showPlatform flag. Most access to the document goes through readWriteLock. The
 * visible list is cached in HttpRuntime.Cache with a file dependency. Saving from
 * SetElementTypeVisible evicts it, and the next read rebuilds it from the already updated
 * in-memory document.
 */
using NLog;
using RendaDex.Media.Web.BehindCode.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Xml;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 负责管理 Web 中素材类型可见性的配置文件，包括，读取配置文件和改写配置文件
    /// </summary>
    public class ProgramElementTypeConfiguration
    {
        private static string xmlFile = string.Empty;
        private static XmlDocument xml = new XmlDocument();
        private static readonly object readWriteLock = new object();
        private static readonly string catheKey = "RendaDex.Media.Web.BehindCode.Utility.ProgramElementTypeConfiguration";

        static ProgramElementTypeConfiguration()
        {
            // MapPath needs HttpContext.Current, so the first use of this class must happen while
            // a context is set. A missing or malformed file makes the type initializer fail, and
            // later uses then throw TypeInitializationException.
            xmlFile = System.Web.HttpContext.Current.Server.MapPath("/xml/SystemConfiguration/ProgramElementType.xml");

            xml.Load(xmlFile);
        }

        public static List<ProgramElementTypeModel> GetVisibleElementType()
        {
            lock (readWriteLock)
            {
                // The cached list is the same instance handed to every caller, so changing it
                // changes what later callers see until the entry is evicted.
                var types = HttpRuntime.Cache[catheKey] as List<ProgramElementTypeModel>;
                if (null == types)
                {
                    types = new List<ProgramElementTypeModel>();
                    try
                    {
                        // The match is on the literal string true, which is why
                        // SetElementTypeVisible writes lowercase values.
                        XmlNodeList typeNodes = xml.SelectNodes(string.Format("/types/type[@visible='{0}']", "true"));
                        foreach (XmlNode node in typeNodes)
                        {
                            var model = new ProgramElementTypeModel();
                            // Ids are fresh GUIDs every time the list is built, so they change
                            // after each rebuild and differ from those GetAll returns.
                            model.Id = Guid.NewGuid().ToString("D");
                            model.Type = node.Attributes["type"].Value;
                            model.Image = node.Attributes["image"].Value;
                            model.Title = node.Attributes["title"].Value;
                            model.Platform = node.Attributes["platform"].Value;
                            model.Visible = bool.Parse(node.Attributes["visible"].Value);
                            types.Add(model);
                        }
                    }
                    catch
                    {
                    }

                    // A node may lack an attribute or hold a visible value bool.Parse rejects. The
                    // nodes read before it are then kept, and that shorter list is still cached.
                    // The entry expires after one hour without reads, or when the file changes.
                    var cacheDependency = new CacheDependency(xmlFile);
                    HttpRuntime.Cache.Insert(catheKey, types, cacheDependency, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0));
                }

                return types;
            }
        }

        /// <summary>
        /// 设置那些素材类型要显示
        /// </summary>
        /// <param name="models"></param>
        /// <returns>写入文件成功则返回成功，否则返回失败</returns>
        public static bool SetElementTypeVisible(List<ProgramElementTypeModel> models)
        {
            lock (readWriteLock)
            {
                try
                {
                    // Each model is matched to the first type node whose type attribute equals
                    // model.Type exactly, case included. A model with no matching node, or a node
                    // without a visible attribute, throws here. The method then returns false
                    // without saving, though changes made for earlier models stay in the in-memory
                    // document.
                    foreach (ProgramElementTypeModel model in models)
                    {
                        XmlNode node = null;
                        foreach (XmlNode candidate in xml.SelectNodes("/types/type"))
                        {
                            var typeAttribute = candidate.Attributes["type"];
                            if (typeAttribute != null && typeAttribute.Value == model.Type)
                            {
                                node = candidate;
                                break;
                            }
                        }
                        // bool.ToString gives True or False, so the value is lowercased to match
                        // the 'true' filter in GetVisibleElementType.
                        node.Attributes["visible"].Value = model.Visible.ToString().ToLower();
                    }
                    xml.Save(xmlFile);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取全部的文件类型
        /// </summary>
        /// <returns></returns>
        public static List<ProgramElementTypeModel> GetAll()
        {
            lock (readWriteLock)
            {
                var models = new List<ProgramElementTypeModel>();
                try
                {
                    // Unlike the visible list, this is rebuilt on every call and not cached, and
                    // Platform is not filled in.
                    XmlNodeList typeNodes = xml.SelectNodes("/types/type");
                    foreach (XmlNode node in typeNodes)
                    {
                        var model = new ProgramElementTypeModel();
                        model.Id = Guid.NewGuid().ToString("D");
                        model.Type = node.Attributes["type"].Value;
                        model.Image = node.Attributes["image"].Value;
                        model.Title = node.Attributes["title"].Value;
                        model.Visible = bool.Parse(node.Attributes["visible"].Value);
                        models.Add(model);
                    }
                }
                catch
                {
                }
                return models;
            }
        }
        /// <summary>
        /// 获取是否显示素材类型归属平台
        /// </summary>
        /// <returns></returns>
        public static bool GetShowPlatform()
        {
            // Reads showPlatform from the first types element. A missing attribute, or a value
            // bool.Parse rejects, throws instead of giving a default.
            var nodeList = xml.GetElementsByTagName("types");
            return bool.Parse(nodeList.Item(0).Attributes["showPlatform"].Value);
        }
    }
}
