/*
 * Gives each settings class one cached instance backed by an XML file named after the class, in an
 * App_Data folder under the application base directory. Current loads it on first access, writing
 * the constructor defaults to a new file when none exists. Save writes the cached instance back
 * over that file. File access is serialized by locking the per-type serializer. LoadByXMLPath
 * reads any other path into a separate instance and leaves the cache alone.
 */
using RendaDex.Media.Constant;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// The constraint makes T the deriving class itself, so every static member below exists once
    /// per settings type, each with its own serializer, cache and file.
    /// </summary>
    public abstract class ConfigurationHelper<T> where T : ConfigurationHelper<T>, new()
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));
        private static string xmlPath
        {
            get
            {
                // Recomputed on every access, and App_Data is recreated if it has been deleted;
                // for LEDConfiguration this gives App_Data\LEDConfiguration.xml under the base
                // directory.
                var tempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                return Path.Combine(tempPath, typeof(T).Name + ".xml");
            }
        }
        private static T _current = null;

        public static string CfgPath
        {
            get { return xmlPath; }
        }
        public static T Current
        {
            get
            {
                // Checked without the lock; Load checks again inside it, so concurrent first reads
                // still produce one instance.
                if (_current == null)
                {
                    _current = Load();
                }
                return _current;
            }
        }

        /// <summary>
        /// Neither reads nor sets Current. A missing file is created, along with its directory,
        /// holding the constructor defaults, and those defaults are returned.
        /// </summary>
        public static T LoadByXMLPath(string path)
        {
            T cfgInstance = new T();
            lock (_serializer)
            {
                if (File.Exists(path))
                {
                    using (var stream = File.Open(path, FileMode.Open))
                    {
                        cfgInstance = _serializer.Deserialize(stream) as T;
                    }                  
                }
                else
                {
                    var tempXmlPathInfo =new FileInfo(path);
                    if (!tempXmlPathInfo.Directory.Exists)
                    {
                        tempXmlPathInfo.Directory.Create();
                    }
                    using (var stream = File.Open(path, FileMode.Create))
                    {
                        _serializer.Serialize(stream, cfgInstance);
                    }
                }
            }
            return cfgInstance;
        }
        private static T Load()
        {
            T current;
            lock (_serializer)
            {
                // Another thread may have finished loading while this one waited for the lock.
                if (_current != null)
                {
                    current = _current;
                    return current;
                }
                if (File.Exists(xmlPath))
                {
                    using (var stream = File.Open(xmlPath, FileMode.Open))
                    {
                        _current = _serializer.Deserialize(stream) as T;
                    }
                }
                else
                {
                    // On a first run the defaults are written out, so later loads read the same
                    // values from the file.
                    _current = new T();
                    using (var stream = File.Open(xmlPath, FileMode.Create))
                    {
                        _serializer.Serialize(stream, _current);
                    }
                }
                return _current;
            }
        }
        /// <summary>
        /// Serializes the cached Current instance, not this one, and throws when nothing has loaded
        /// Current yet; FileMode.Create truncates the old file before writing.
        /// </summary>
        public void Save()
        {
            if (_current == null)
            {
                throw new Exception("_current==null");
            }
            lock (_serializer)
            {
                using (var stream = File.Open(xmlPath, FileMode.Create))
                {
                    _serializer.Serialize(stream, _current);
                }
            }
        }
    }
}
