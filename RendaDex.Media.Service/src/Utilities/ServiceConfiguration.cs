/*
 * Loads xml\Media.Service.xml from the assembly's directory once, in the static constructor, and
 * exposes the file paths listed under /Service/dao as Files, which ObjectFactory reads to find its
 * object definitions. If the load throws, the type fails to initialize and every later use of it
 * throws as well.
 */
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace RendaDex.Media.Service.Utilities
{
    /// <summary>
    /// Utility class for service configuration management
    /// </summary>
    internal static class ServiceConfiguration
    {
        private static XmlDocument xml;

        private static string xmlFile;

        static ServiceConfiguration()
        {
            xml = new XmlDocument();
            xmlFile = Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) + "\\xml\\Media.Service.xml";
            xml.Load(xmlFile);
        }

        private static void SaveXml()
        {
            xml.Save(xmlFile);
        }

        /// <summary>
        /// service配置文件路径集合
        /// </summary>
        public static List<string> Files
        {
            get
            {
                // /Service/dao must exist; if the node is null, the foreach throws.
                XmlNode daoNode = xml.SelectSingleNode("/Service/dao");
                List<string> result = new List<string>();
                foreach (XmlNode itemNode in daoNode.ChildNodes)
                {
                    if (itemNode.Name != "file")
                        continue;

                    // Child nodes that are not file elements, and file elements with a missing or
                    // empty path attribute, are skipped; each read of Files builds a new list.
                    if (itemNode.Attributes["path"] == null || itemNode.Attributes["path"].Value == string.Empty)
                        continue;

                    result.Add(itemNode.Attributes["path"].Value);
                }
                return result;
            }
        }


    }
}
