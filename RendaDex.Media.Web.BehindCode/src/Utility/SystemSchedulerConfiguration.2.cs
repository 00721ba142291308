/*
 * Loads the scheduler XML once, in the static constructor during the first request that touches
 * the class, and lists the enabled tasks as tab-separated strings.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Xml;
using RendaDex.Media.Serialization;

using System.Collections.Generic;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    /// 系统调度读取类
    /// </summary>
    public class SystemSchedulerConfiguration
    {
        private static XmlDocument xml = new XmlDocument();
        private static string xmlFile = String.Empty;

        #region static constructer
        static SystemSchedulerConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/Scheduler/SystemScheduler.xml");
            xml.Load(xmlFile);
        }
        #endregion
        /// <summary>
        /// 将文档保存到指定的文件位置
        /// </summary>
        private static void SaveXml()
        {
            xml.Save(xmlFile);
        }

        /// <summary>
        /// 获取所有可用的节点名称
        /// </summary>
        /// <returns>以Tab分隔的节点 参数 父节点名称列表 以便ThirdService实现动态调用服务。</returns>
        public static List<String> GetEnableTasks(HttpRequest request)
        {
            // The // axis finds task elements at any depth, and only an enable value of exactly
            // true matches.
            XmlNodeList xnl = xml.SelectNodes("//task[@enable='true']");
            List<String> callServices = new List<string>();
            if (xnl != null)
            {
                foreach (XmlNode xn in xnl)
                {
                    // Each entry joins the task's name, its arguments and its parent element's
                    // name with tabs, so a task named A with arguments x inside a group element
                    // gives A, tab, x, tab, group; a missing name or arguments attribute throws.
                    string callItem = string.Format("{0}\t{1}\t{2}", xn.Attributes["name"].Value, xn.Attributes["arguments"].Value, xn.ParentNode.Name);                 
                    callServices.Add(callItem);
                }
            }
            return callServices;
        }
    }
}
