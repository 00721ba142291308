/*
 * Serializes objects to UTF-8 JSON bytes and back through JsonHelper. It also makes and recognizes
 * ids that start with a fixed prefix.
 */
using System;
using System.Linq;
using System.Text;

namespace RendaDex.Media.Serialization
{
    public static class ObjectHelper
    {
        private const string SWIdentification = "EVTEZO_ID";

        /// <summary>
        /// 序列化 object
        /// </summary>
        public static byte[] SerializeObject(object obj)
        {
            string str = JsonHelper.SerializeObject(obj, false);
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        public static T DeserializeObject<T>(byte[] data)
        {
            string str = Encoding.UTF8.GetString(data);
            return JsonHelper.DeserializeObject<T>(str);
        }


        /// <summary>
        /// Appends the local clock's ticks to the prefix, so two calls within the same tick return
        /// the same id.
        /// </summary>
        public static string NewSWGuid()
        {
            StringBuilder ss = new StringBuilder(SWIdentification);
            ss.Append(DateTime.Now.Ticks.ToString());
            return ss.ToString();
        }
        /// <summary>
        /// Only the prefix is compared, so any string that starts with it passes; null or shorter
        /// strings give false.
        /// </summary>
        public static bool IsSWGuid(string id)
        {
            if (id == null || id.Length < SWIdentification.Length)
            {
                return false;
            }
            return id.Substring(0, SWIdentification.Length) == SWIdentification;
        }
    }
}
