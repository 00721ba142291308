/*
 * Loads the scheduler XML file once, when the class is first used, and lists its enabled tasks
 * from that in-memory copy.
 */
using System.Collections.Generic;
using System.Xml;
using System.Web;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.Web.BehindCode.Utility
{
    public class SystemSchedulerConfiguration
    {
        private static XmlDocument xml = new XmlDocument();
        private static string xmlFile = string.Empty;
        static SystemSchedulerConfiguration()
        {
            xmlFile = HttpContext.Current.Server.MapPath("/xml/Scheduler/SystemScheduler.xml");
            xml.Load(xmlFile);
        }

        private static void SaveXml()
        {
            xml.Save(xmlFile);
        }

        public static List<string> GetEnableTasks(HttpRequest request)
        {
            // Matches task elements at any depth whose enable attribute is exactly the string
            // true.
            var nodes = xml.SelectNodes("//task[@enable='true']");
            var result = new List<string>();
            if (null != nodes)
            {
                foreach (XmlNode node in nodes)
                {
                    // Each entry is name, arguments and the containing element's name, separated
                    // by tabs. Example: a task named backup with arguments x under a daily element
                    // gives "backup\tx\tdaily". A task missing either attribute throws out of the
                    // method.
                    var task = string.Format("{0}\t{1}\t{2}", node.Attributes["name"].Value, node.Attributes["arguments"].Value,
                         node.ParentNode.Name);

                    result.Add(task);
                }
            }
            return result;
        }
    }
}
