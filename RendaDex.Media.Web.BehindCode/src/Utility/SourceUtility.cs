/*
 * Asks a TCP message server for the address of the source file service, then lists the files and
 * subdirectories of a directory on that service over HTTP. The address is kept in one static field
 * that the static constructor fills first; each public method repeats the lookup while it is still
 * null. The lookup sends message type 703, reads length-prefixed replies until a type that ends
 * the loop, and keeps the string from a 704 reply. The listing methods build a query URL from the
 * configured web protocol and that address, and return the response body split into lines.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NLog;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;

#endregion

namespace RendaDex.Media.Web.BehindCode.Utility
{
    /// <summary>
    ///     媒体原文件服务
    /// </summary>
    public class SourceUtility
    {
        #region 共有静态属性

        /// <summary>
        ///     原文件服务地址
        /// </summary>
        private static string SourceServerAddress;

        private static readonly Logger nlog;

        #endregion

        #region 静态构造

        /// <summary>
        ///     静态构造
        /// </summary>
        static SourceUtility()
        {
            nlog = LogManager.GetCurrentClassLogger();
            // Runs once per AppDomain on first use of the class; if the lookup fails the address
            // stays null until a later request repeats the lookup.
            InitSourceServerAddress();
        }

        #endregion

        #region 私有静态方法

        /// <summary>
        ///     初始化原文件服务服务地址
        /// </summary>
        private static void InitSourceServerAddress()
        {
            // The socket is created before the try so that the finally block can close it whether
            // the lookup succeeds or throws.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var data = MessageHelper.Pack(703);

                // The configured timeout is in seconds and the socket wants milliseconds, so a
                // value of 5 gives 5000 ms for both send and receive.
                socket.SendTimeout = socket.ReceiveTimeout = WebConfiguration.Timeout*1000;
                var IP = new IPEndPoint(IPAddress.Parse(WebConfiguration.Adress), WebConfiguration.Port);
                socket.Connect(IP);
                TCPSafeOperator.Send(socket, data);
                // Every switch branch leaves flag false except types 5 and 303, so any other type,
                // including one not listed, ends the loop after a single reply.
                var flag = true;
                while (flag)
                {
                    flag = false;
                    data = TCPSafeOperator.Receive(socket, 4);
                    // Each reply starts with two 4-byte big-endian integers, the type and then the
                    // payload length, which NetworkToHostOrder turns into host order.
                    var type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    data = TCPSafeOperator.Receive(socket, 4);
                    var length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0));
                    // With a zero or negative length no payload is read and data stays null, so a
                    // 704 reply with no body passes null to Unpack.
                    data = null;
                    if (length > 0)
                    {
                        data = TCPSafeOperator.Receive(socket, length);
                    }
                    switch (type)
                    {
                        case 0:
                        case 2:
                        case 3:
                        case 4:
                            break;

                        case 5:
                        case 303:
                            flag = true;
                            break;

                            #region 响应获取分片原文件服务BS地址

                        // Only this branch writes the address; the loop still ends afterwards
                        // because flag stays false.
                        case 704:
                            SourceServerAddress = MessageHelper.Unpack<string>(data);

                            break;

                            #endregion

                        case 1:
                            break;
                    }
                }
                // Message type 1 goes out after the loop ends normally; if anything before it
                // throws, it is never sent.
                socket.Send(MessageHelper.Pack(1));
            }
            catch (Exception ex)
            {
                // Errors are only logged, so SourceServerAddress keeps its previous value, which
                // is null on a first failure.
                nlog.Error(ex);
            }
            finally
            {
                socket.Close();
            }
        }

        #endregion

        #region 共有静态方法

        //responderId=downloadFile&action=files&dir=1001001

        /// <summary>
        ///     获取分片目录下的所有文件
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static string[] GetFiles(string directory)
        {
            var list = new List<string>();
            Stream stream = null;
            StreamReader reader = null;
            try
            {
                // If the lookup fails again, string.Format writes the null address as an empty
                // string, so the URL has no host and the request throws into the catch below.
                if (SourceServerAddress == null)
                {
                    InitSourceServerAddress();
                }
                var requestString = string.Format("{0}://{1}?responderId=downloadFile&action=files&dir={2}",
                                                  ConfigurationHelper<ServerConfiguration>.Current.WebProtocol,
                                                  SourceServerAddress, directory);
                var request = (HttpWebRequest) WebRequest.Create(requestString);
                var response = (HttpWebResponse) request.GetResponse();
                // A non-OK status gives an empty array rather than an exception.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return list.ToArray();
                }
                string value;
                using (stream = response.GetResponseStream())
                {
                    using (reader = new StreamReader(stream))
                    {
                        // Each line of the response body becomes one entry, so a body of
                        // "a.mp4\nb.mp4" gives two names.
                        while ((value = reader.ReadLine()) != null)
                        {
                            list.Add(value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                // Clearing drops any lines read before the failure, so callers get either the full
                // list or an empty one.
                list.Clear();
            }
            return list.ToArray();
        }

        //responderId=downloadFile&action=directorys&dir=1001001

        /// <summary>
        ///     获取分片目录下的所有子目录
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static string[] GetDirectories(string directory)
        {
            var list = new List<string>();
            Stream stream = null;
            StreamReader reader = null;
            try
            {
                if (SourceServerAddress == null)
                {
                    InitSourceServerAddress();
                }
                var requestString = string.Format("{0}://{1}?responderId=downloadFile&action=directorys&dir={2}",
                                                  ConfigurationHelper<ServerConfiguration>.Current.WebProtocol,
                                                  SourceServerAddress, directory);
                var request = (HttpWebRequest) WebRequest.Create(requestString);
                var response = (HttpWebResponse) request.GetResponse();
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return list.ToArray();
                }
                string value;
                using (stream = response.GetResponseStream())
                {
                    using (reader = new StreamReader(stream))
                    {
                        while ((value = reader.ReadLine()) != null)
                        {
                            list.Add(value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike GetFiles, the list is not cleared here, so lines read before an exception
                // are still returned.
                nlog.Error(ex);
            }
            return list.ToArray();
        }

        #endregion
    }
}
