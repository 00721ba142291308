/*
 * Loads the server's path configuration from /xml/path/SystemPath.xml, once, into a static
 * XmlDocument, and exposes constant names for standard directories. Each query walks the
 * /element/item nodes and reads the path, name, isTemporary, clearInterval and fileLifeThreshold
 * attributes. Some results are tab-separated lines with the path mapped to a physical path through
 * the caller's HttpRequest; others are raw attribute values.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;

#endregion

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    ///     资源服务器系统路径配置
    /// </summary>
    public class SystemPathConfiguration
    {
        /// <summary>
        ///     存放媒体资源文件的目录
        /// </summary>
        public const string PATH_RESOURCE = "resources";

        /// <summary>
        ///     更新媒体资源库文件的目录
        /// </summary>
        public const string PATH_UPDATE = "update";

        /// <summary>
        ///     模板文件路径
        /// </summary>
        public const string PATH_TEMPLATES = "templates";

        /// <summary>
        ///     保存生成的节目xml文件目录
        /// </summary>
        public const string PATH_TEMP = "temp";

        /// <summary>
        ///     播放器上传日志目录
        /// </summary>
        public const string PATH_PLAYER_UPLOAD_LOG = "playerUploadLog";

        /// <summary>
        ///     子服务器上传日志目录
        /// </summary>
        public const string PATH_SUBSERVER_UPLOAD_LOG = "playerLog";

        /// <summary>
        ///     统计数据汇总按天存放目录
        /// </summary>
        public const string PATH_PROGRAM_STATISTIC_DATE = "programStatisticDate";

        /// <summary>
        ///     统计源数据目录
        /// </summary>
        public const string PATH_PROGRAM_STATISTIC_SOURCE = "programStatisticSource";

        /// <summary>
        ///     实时统计数据目录
        /// </summary>
        public const string PATH_REALTIME_STATISTIC = "realtimeStatistic";

        /// <summary>
        ///     实时统计上传目录
        /// </summary>
        public const string PATH_REALTIME_UPLOAD_STATISTIC = "realtimeUploadStatistic";

        /// <summary>
        ///     实时统计数据汇总按天存放目录
        /// </summary>
        public const string PATH_REALTIME_STATISTIC_DATE = "realtimeStatisticDate";

        /// <summary>
        ///     实时统计源数据目录
        /// </summary>
        public const string PATH_REALTIME_STATISTIC_SOURCE = "realtimeStatisticSource";

        /// <summary>
        ///     xml文件
        /// </summary>
        private static readonly XmlDocument xml;

        /// <summary>
        ///     xml文件
        /// </summary>
        private static string xmlFile;

        #region 构造函数

        /// <summary>
        ///     构造函数
        /// </summary>
        static SystemPathConfiguration()
        {
            xml = new XmlDocument();
            xmlFile = string.Empty;
            // HttpContext.Current must be set on first use of the class; if the constructor
            // throws, the runtime raises TypeInitializationException and the class stays unusable
            // for the rest of the AppDomain.
            xmlFile = HttpContext.Current.Server.MapPath("/xml/path/SystemPath.xml");
            xml.Load(xmlFile);
        }

        #endregion

        #region 私有方法

        /// <summary>
        ///     保存xml文件
        /// </summary>
        private static void SaveXml()
        {
            xml.Save(xmlFile);
        }

        #endregion

        #region 共有方法

        /// <summary>
        ///     获取所有的路径
        /// </summary>
        public static List<string> GetAllPathInfo(HttpRequest request)
        {
            // An item without one of the four attributes makes its Attributes[...] lookup null,
            // and reading .Value then throws.
            var root = xml.SelectNodes("/element/item");
            var list = new List<string>();
            var buffer = new StringBuilder();
            if (root != null)
            {
                foreach (XmlNode node in root)
                {
                    // A single StringBuilder is reused, so it must be cleared before each node.
                    buffer.Clear();
                    var path = request.MapPath(node.Attributes["path"].Value);
                    // Each entry is path, isTemporary, clearInterval and fileLifeThreshold, each
                    // followed by a tab, so the string ends with a trailing tab, e.g.
                    // "C:\site\temp\ttrue\t60\t1440\t".
                    buffer.AppendFormat("{0}\t{1}\t", path, node.Attributes["isTemporary"].Value);
                    buffer.AppendFormat("{0}\t{1}\t", node.Attributes["clearInterval"].Value,
                                        node.Attributes["fileLifeThreshold"].Value);
                    list.Add(buffer.ToString());
                }
            }
            return list;
        }

        /// <summary>
        ///     获取临时目录路径
        /// </summary>
        public static List<string> GetTemporaryPathsInfo(HttpRequest request)
        {
            var root = xml.SelectNodes("/element/item");
            var list = new List<string>();
            if (root != null)
            {
                foreach (XmlNode node in root)
                {
                    // ToLower makes the test case-insensitive, so "True" and "TRUE" also count as
                    // temporary.
                    if (node.Attributes["isTemporary"].Value.ToLower() == "true")
                    {
                        var path = request.MapPath(node.Attributes["path"].Value);
                        // Unlike GetAllPathInfo, this leaves out isTemporary and the trailing tab:
                        // "path\tclearInterval\tfileLifeThreshold".
                        var Result = string.Format("{0}\t{1}\t{2}", path, node.Attributes["clearInterval"].Value,
                                                   node.Attributes["fileLifeThreshold"].Value);
                        list.Add(Result);
                    }
                }
            }
            return list;
        }

        /// <summary>
        ///     获取配置里面的目录列表
        /// </summary>
        /// <returns></returns>
        public static List<string> GetPaths()
        {
            var root = xml.SelectNodes("/element/item");
            var list = new List<string>();
            if (root != null)
            {
                foreach (XmlNode node in root)
                {
                    // Paths are returned exactly as written in the XML, without MapPath.
                    var path = node.Attributes["path"].Value;
                    list.Add(path);
                }
            }
            return list;
        }

        /// <summary>
        ///     根据资源服务器系统路径配置名称 获取路径
        /// </summary>
        public static string GetByName(string name)
        {
            XmlNode node = null;
            var items = xml.SelectNodes("/element/item");
            if (items != null)
            {
                foreach (XmlNode item in items)
                {
                    var attribute = item.Attributes["name"];
                    // The comparison is exact and case-sensitive, and only the first match is
                    // used; a null name is compared as an empty string, so it matches an item
                    // whose name is "".
                    if (attribute != null && attribute.Value == (name ?? string.Empty))
                    {
                        node = item;
                        break;
                    }
                }
            }
            // Returns null when no item matches or the document has no items.
            string Value = null;
            if (node != null)
            {
                Value = node.Attributes["path"].Value;
            }
            return Value;
        }

        #endregion
    }
}
