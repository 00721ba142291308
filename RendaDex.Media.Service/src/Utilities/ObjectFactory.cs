/*
 * Creates and caches objects by string id, using id-to-type-name pairs read from the XML files
 * that ServiceConfiguration.Files lists. GetObject first checks the instance cache without
 * locking, then runs Load once to fill the type map, and creates the instance under a one-slot
 * semaphore, checking the cache again there so that concurrent callers for the same id end up with
 * one cached object. Load is called before GetObject takes the semaphore, since a Semaphore is not
 * reentrant and a nested WaitOne on the same thread would block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Threading;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Service.Utilities
{
    /// <summary>
    /// Utility class providing service object creation
    /// </summary>
    internal static class ObjectFactory
    {
        /// <summary>
        /// Instance cache keyed by object id; the synchronized wrapper lets GetObject read it
        /// before taking the semaphore.
        /// </summary>
        static Hashtable hashObj = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Object id to trimmed type name, filled by Load.
        /// </summary>
        static Hashtable hashType = Hashtable.Synchronized(new Hashtable());
        static bool loaded = false;

        static Semaphore semaphore = new Semaphore(1, 1);

        private static void Load()
        {
            try 
            {
                semaphore.WaitOne();
                // A later call returns here once loading has finished; the finally block still
                // releases the semaphore.
                if (loaded)
                    return;

                List<string> files = ServiceConfiguration.Files;
                foreach (string fileName in files)
                {
                    if (fileName == null)
                        continue;
                    // Configured paths are taken relative to the directory holding this assembly
                    // and joined with a backslash.
                    string assemblyDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                    string file = assemblyDir + "\\" + fileName;

                    XmlDocument xml = new XmlDocument();
                    xml.Load(file);

                    XmlNodeList xnl = xml.GetElementsByTagName("objects");
                    if (xnl.Count > 0)
                    {
                        XmlNode xn = xnl[0];
                        foreach (XmlNode node in xn.ChildNodes)
                        {
                            if (node.Name == "object")
                            {
                                string id = node.Attributes["id"].Value;
                                string type = node.Attributes["type"].Value;

                                if (hashType[id] == null)
                                    hashType.Add(id.Trim(), type.Trim());
                            }
                        }
                    }

                }
                loaded = true;
            }
            finally
            {
                semaphore.Release(1);
            }
        }

        /// <summary>
        /// 根据<code>id</code>，创建并返回service对象
        /// </summary>
        /// <param name="objectID"></param>
        /// <returns></returns>
        public static object GetObject(string objectID)
        {
            object result = hashObj[objectID];
            if (result != null)
                return result;

            ObjectFactory.Load();

            try
            {
                semaphore.WaitOne();
                // Another request may have created it while this one waited.
                result = hashObj[objectID];
                if (result != null)
                    return result;
                // An id absent from the configuration yields null without caching anything.
                string type = (string)hashType[objectID];

                if (string.IsNullOrEmpty(type))
                    return null;
                

                // Type.GetType needs a name it can resolve, such as an assembly-qualified one; if
                // creation fails, the error is logged and result stays null.
                Type dataType = Type.GetType(type);
                try
                {
                    result = Activator.CreateInstance(dataType);
                }
                catch (Exception e)
                {
                    NTrace.LogError(e);
                }

                hashObj.Add(objectID, result);

                return result;
            }
            finally
            {
                semaphore.Release(1);
            }
        }
    }
}
