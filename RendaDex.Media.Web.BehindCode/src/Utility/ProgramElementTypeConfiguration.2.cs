/*
 * Keeps the list of program element types from an XML file in memory, serves it to pages and
 * writes visibility changes back to that file. The static constructor loads the document once, on
 * first use, which therefore must happen during a request. All three methods lock the same object
 * around the shared XmlDocument. The visible subset is also cached in HttpRuntime.Cache with a
 * dependency on the file, so saving the file evicts the cached list and the next read rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Xml;
using RendaDex.Media.Web.BehindCode.Models;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public class ProgramElementTypeConfiguration
    {
        private static string xmlFile = string.Empty;
        private static XmlDocument xml = new XmlDocument();
        private static readonly object readWriteLock = new object();
        private static readonly string catheKey = typeof(ProgramElementTypeConfiguration).FullName;

        static ProgramElementTypeConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/SystemConfiguration/ProgramElementType.xml");
            xml.Load(xmlFile);
        }

        /// <summary>
        /// 获取节目综合页面中可以显示的页面类型
        /// </summary>
        /// <returns>显示的页面类型</returns>
        public static List<ProgramElementTypeModel> GetVisibleElementType()
        {
            lock (readWriteLock)
            {
                // A cache hit returns the same list instance to every caller, so callers must not
                // modify it.
                List<ProgramElementTypeModel> models = HttpRuntime.Cache[catheKey] as List<ProgramElementTypeModel>;
                if (models == null)
                {
                    models = new List<ProgramElementTypeModel>();
                    try
                    {
                        XmlNodeList nodes = xml.SelectNodes(string.Format("/types/type[@visible='{0}']", "true"));
                        foreach (XmlNode node in nodes)
                        {
                            ProgramElementTypeModel model = new ProgramElementTypeModel();
                            // Ids are new GUIDs on every rebuild, so an Id stays the same only
                            // while the cached list lives.
                            model.Id = Guid.NewGuid().ToString("D");
                            model.Type = node.Attributes["type"].Value;
                            model.Image = node.Attributes["image"].Value;
                            model.Title = node.Attributes["title"].Value;
                            model.Visible = bool.Parse(node.Attributes["visible"].Value);

                            models.Add(model);
                        }
                    }
                    catch { }
                    // A bad node, such as one missing an attribute, ends the loop silently, and
                    // the partial list built so far is still cached.
                    CacheDependency cacheDp = new CacheDependency(xmlFile);
                    // The expiration is sliding: the entry drops after an hour with no reads, or
                    // at once when the file changes.
                    HttpRuntime.Cache.Insert(catheKey, models, cacheDp, Cache.NoAbsoluteExpiration, new TimeSpan(1, 0, 0));
                }
                return models;
            }
        }

        /// <summary>
        /// 保存每个元素更改的visible状态
        /// </summary>
        public static bool SetElementTypeVisible(List<ProgramElementTypeModel> models)
        {
            lock (readWriteLock)
            {
                try
                {
                    foreach (ProgramElementTypeModel model in models)
                    {
                        // A type with no matching node leaves node null, and the resulting
                        // exception returns false, but changes already applied for earlier models
                        // stay in the in-memory document without being saved.
                        XmlNode node = xml.SelectSingleNode(string.Format("/types/type[@type='{0}']", model.Type));
                        // bool.ToString gives True or False, so the value is lower-cased to match
                        // the 'true' literal that the visibility XPath compares against.
                        node.Attributes["visible"].Value = model.Visible.ToString().ToLower();
                    }
                    xml.Save(xmlFile);
                    return true;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// 获取所有元素信息
        /// </summary>
        public static List<ProgramElementTypeModel> GetAll()
        {
            lock (readWriteLock)
            {
                List<ProgramElementTypeModel> models = new List<ProgramElementTypeModel>();
                try
                {
                    // This reads the in-memory document directly, with no cache, so it also
                    // reflects changes that have not been saved.
                    XmlNodeList nodes = xml.SelectNodes("/types/type");
                    foreach (XmlNode node in nodes)
                    {
                        ProgramElementTypeModel model = new ProgramElementTypeModel();
                        model.Id = Guid.NewGuid().ToString("D");
                        model.Type = node.Attributes["type"].Value;
                        model.Image = node.Attributes["image"].Value;
                        model.Title = node.Attributes["title"].Value;
                        model.Visible = bool.Parse(node.Attributes["visible"].Value);

                        models.Add(model);
                    }
                }
                catch { }
                return models;
            }
        }
    }
}
