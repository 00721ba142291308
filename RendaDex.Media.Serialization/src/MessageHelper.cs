/*
 * Frames messages for sending and reads their JSON bodies back. Pack writes an 8-byte header of
 * message type then body length, each as a 4-byte big-endian integer, followed by the UTF-8 JSON
 * body if there is one. Unpack only decodes body bytes, so the caller must strip the header and
 * pass the body's offset and count. Combine joins several byte arrays, such as finished frames,
 * into one buffer.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace RendaDex.Media.Serialization
{
    public static class MessageHelper
    {
        /// <summary>
        /// Copies the arrays in argument order into one new array; a null element makes the write
        /// throw.
        /// </summary>
        public static byte[] Combine(params byte[][] datas)
        {
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < datas.Length; i++)
            {
                ms.Write(datas[i], 0, datas[i].Length);
            }
            return ms.ToArray();
        }
        #region Pack Functions

        public static byte[] Pack(int messageType)
        {
            return Pack(messageType, null);
        }
        /// <summary>
        /// With no message the frame is just the 8-byte header with a zero length; for example,
        /// Pack(5) gives 00 00 00 05 00 00 00 00.
        /// </summary>
        public static byte[] Pack(int messageType, object message)
        {
            // Converting to network order before BitConverter makes the bytes big-endian on any
            // host.
            int iMsgType = IPAddress.HostToNetworkOrder(messageType);
            int iBodyLength = IPAddress.HostToNetworkOrder(0);
            byte[] body = null;

            if (message != null)
            {
                string strBody = JsonHelper.SerializeObject(message, false);
                body = Encoding.UTF8.GetBytes(strBody);
                // The length counts UTF-8 bytes, not characters, so multi-byte text makes it
                // longer than the string.
                iBodyLength = IPAddress.HostToNetworkOrder(body.Length);
            }

            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(BitConverter.GetBytes(iMsgType), 0, 4);
                ms.Write(BitConverter.GetBytes(iBodyLength), 0, 4);

                if (body != null)
                {
                    ms.Write(body, 0, body.Length);
                }
                return ms.ToArray();
            }
        }

        #endregion Pack Functions

        #region Parse And UnPack Functions

        /// <summary>
        /// Expects body bytes only, with no header; null data gives default(T).
        /// </summary>
        public static T Unpack<T>(byte[] data)
        {
            if (data != null)
            {
                string strBody = Encoding.UTF8.GetString(data);
                return JsonHelper.DeserializeObject<T>(strBody);
            }
            return default(T);
        }
        /// <summary>
        /// Copies count bytes starting at offset; a range past the end of data throws from
        /// Array.Copy.
        /// </summary>
        public static T Unpack<T>(byte[] data, int offset, int count)
        {
            if (data != null)
            {
                byte[] body = new byte[count];
                Array.Copy(data, offset, body, 0, count);
                return Unpack<T>(body);
            }
            return default(T);
        }
        #endregion Parse And UnPack Functions
    }
}
