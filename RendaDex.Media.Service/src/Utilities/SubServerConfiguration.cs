/*
 * Exposes the sub-server address, port, timeout and isSubServer flag as static properties backed
 * by xml\SubServer.xml beside the executing assembly. The file is loaded once in the static
 * constructor and kept in memory. Each getter reads its node under /root/subServer, and each
 * setter writes the node and saves the whole document back to disk. Every access takes the same
 * lock, so reads and writes of the shared XmlDocument do not overlap.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Threading;

namespace RendaDex.Media.Service.Utilities
{
    public class SubServerConfiguration
    {
        private static XmlDocument xml = new XmlDocument();
        private static object xmlLock = new object();
        private static string xmlFile;

        static SubServerConfiguration()
        {
            // CodeBase is converted to a local path so the file is found beside the assembly's own
            // location. A missing or malformed file makes the load throw, and the type then cannot
            // be initialized.
            xmlFile = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) + "\\xml\\SubServer.xml";
            xml.XmlResolver = null;
            xml.Load(xmlFile);
        }

        private static void SaveXml()
        {
            xml.Save(xmlFile);
        }

        public static string Address
        {
            get
            {
                lock (xmlLock)
                {
                    XmlNode addressNode;
                    addressNode = xml.SelectSingleNode("/root/subServer/address");
                    // If the node is absent, SelectSingleNode returns null and this line throws
                    // NullReferenceException.
                    return addressNode.InnerText;
                }
            }

            set
            {
                lock (xmlLock)
                {
                    XmlNode addressNode;
                    addressNode = xml.SelectSingleNode("/root/subServer/address");
                    addressNode.InnerText = value;
                    SaveXml();
                }
            }
        }

        public static int Port
        {
            get
            {
                lock (xmlLock)
                {
                    XmlNode portNode;
                    portNode = xml.SelectSingleNode("/root/subServer/port");
                    // int.Parse throws FormatException when the stored text is not a whole number.
                    return int.Parse(portNode.InnerText);
                }
            }

            set
            {
                lock (xmlLock)
                {
                    XmlNode portNode;
                    portNode = xml.SelectSingleNode("/root/subServer/port");
                    portNode.InnerText = value.ToString();
                    SaveXml();
                }
            }
        }

        public static int Timeout
        {
            get
            {
                lock (xmlLock)
                {
                    XmlNode timeoutNode;
                    timeoutNode = xml.SelectSingleNode("/root/subServer/timeout");
                    return int.Parse(timeoutNode.InnerText);
                }
            }

            set
            {
                lock (xmlLock)
                {
                    XmlNode timeoutNode;
                    timeoutNode = xml.SelectSingleNode("/root/subServer/timeout");
                    timeoutNode.InnerText = value.ToString();
                    SaveXml();
                }
            }
        }

        public static bool IsSubServer
        {
            get
            {
                lock (xmlLock)
                {
                    XmlNode isSubServerNode;
                    isSubServerNode = xml.SelectSingleNode("/root/subServer/isSubServer");
                    // Boolean.Parse accepts "True" or "False" in any case, and the setter writes
                    // bool.ToString(), which produces those same strings, so written values read
                    // back.
                    return Boolean.Parse(isSubServerNode.InnerText);
                }
            }

            set
            {
                lock (xmlLock)
                {
                    XmlNode isSubServerNode;
                    isSubServerNode = xml.SelectSingleNode("/root/subServer/isSubServer");
                    isSubServerNode.InnerText = value.ToString();
                    SaveXml();
                }
            }

        }
    }
}
