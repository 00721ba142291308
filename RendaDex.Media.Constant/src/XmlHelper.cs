/*
 * Turns objects into XML text or UTF-8 files with XmlSerializer, and back. When writing, the
 * serializer is built from the object's runtime type; when reading, it is built from T, so T must
 * match what was written. Empty text or a missing file reads as default(T).
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace RendaDex.Media.Constant
{
    public static class XmlHelper
    {
        public static string GetOuterXml(object obj)
        {
            // Null serializes to an empty string, which FromOuterXml turns back into default(T).
            if (obj == null) return string.Empty;
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T FromOuterXml<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static void ToFile(object obj, string path)
        {
            string dir = Path.GetDirectoryName(path);
            // A bare file name has no directory part and skips the folder step.
            if (!string.IsNullOrEmpty(dir)) FileHelper.CreateFolder(dir);
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            // With append set to false, an existing file is overwritten; both sides use UTF-8, so
            // FromFile reads what ToFile writes.
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                serializer.Serialize(writer, obj);
            }
        }

        public static T FromFile<T>(string path)
        {
            if (!File.Exists(path)) return default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
