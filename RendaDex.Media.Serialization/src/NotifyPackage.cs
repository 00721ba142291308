/*
 * Turns notification strings into ASCII bytes and back; characters outside ASCII turn into '?'
 * when packed.
 */
using System.Text;

namespace RendaDex.Media.Serialization
{
    public static class NotifyPackage
    {
        public static byte[] Pack(string notify)
        {
            return Encoding.ASCII.GetBytes(notify);
        }
        public static string Unpack(byte[] buffer, int index, int count)
        {
            return Encoding.ASCII.GetString(buffer, index, count);
        }
    }
}
