/*
 * Sends frames over TCP to the media server found in the project's ServerConfiguration.xml. Each
 * call reads back one reply frame. A reply header is a 4-byte type followed by a 4-byte body
 * length, both in network byte order, then a UTF-8 body of that length. AskOnce opens a connection
 * for one request and sends a type-1 frame before closing. The transit test keeps one connection
 * open for two requests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using Xunit;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// Frames sent over TCP to the media server that test.sh (scripts/start-mediaserver.sh) runs in
    /// the test host namespace, at the IP and port of 015's ServerConfiguration.xml.
    /// </summary>
    public class MediaServerTests
    {
        /// <summary>
        /// Loaded once, when the class is first used, and shared by every test here.
        /// </summary>
        internal static readonly ServerConfiguration Cfg = LoadConfiguration();

        private static ServerConfiguration LoadConfiguration()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the test binaries' folder until a parent holds the
            // "RendaDex.Media.Server" folder.
            while (!Directory.Exists(Path.Combine(dir.FullName, "RendaDex.Media.Server")))
            {
                dir = dir.Parent;
            }
            return ServerConfiguration.LoadByXMLPath(Path.Combine(dir.FullName, "RendaDex.Media.Server", "App_Data", "ServerConfiguration.xml"));
        }

        internal static Socket Connect()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Bounds each blocking receive on this socket to 10 s.
            socket.ReceiveTimeout = 10000;
            socket.Connect(Cfg.IP, Cfg.ListenPort);
            return socket;
        }

        /// <summary>
        /// Sends one frame and reads one reply frame: its type and its body as text.
        /// </summary>
        internal static KeyValuePair<int, string> Ask(Socket socket, byte[] frame)
        {
            TCPSafeOperator.Send(socket, frame);
            // Header integers arrive big-endian and are converted to host order before use.
            int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(TCPSafeOperator.Receive(socket, 4), 0));
            int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(TCPSafeOperator.Receive(socket, 4), 0));
            // A reply with length 0 yields a null body, and no further bytes are read.
            string body = length > 0 ? Encoding.UTF8.GetString(TCPSafeOperator.Receive(socket, length)) : null;
            return new KeyValuePair<int, string>(type, body);
        }

        internal static KeyValuePair<int, string> AskOnce(int type)
        {
            using (Socket socket = Connect())
            {
                var reply = Ask(socket, MessageHelper.Pack(type));
                // Sent after the reply is read, before the socket is disposed.
                TCPSafeOperator.Send(socket, MessageHelper.Pack(1));
                return reply;
            }
        }

        [Fact]
        public void RequestTime_GetsTheServersTime()
        {
            var reply = AskOnce((int)MessageType.RequestTime);
            Assert.Equal((int)MessageType.ResponseTime, reply.Key);
            string text = JsonHelper.DeserializeObject<string>(reply.Value);
            // The server's time arrives as a JSON string in this exact format, with the offset in
            // brackets.
            DateTimeOffset time = DateTimeOffset.ParseExact(text, "yyyy-MM-dd HH-mm-ss [zzz].ffffff", CultureInfo.InvariantCulture);
            // Allows up to 60 s of difference either way from the local clock.
            Assert.InRange((DateTimeOffset.Now - time).TotalSeconds, -60, 60);
        }

        [Fact]
        public void WebServerInformation_IsBuiltFromTheConfiguration()
        {
            var reply = AskOnce(701);
            Assert.Equal(702, reply.Key);
            // The port ({1}) and the page ({2}) appear twice. In downloadServer they follow the IP
            // and a colon, with no separator between them.
            string expected = string.Format("webProtocol={0};port={1};webDataPage={2};downloadServer={3}:{1}{2};",
                Cfg.WebProtocol, Cfg.WebPort, Cfg.WebPage, Cfg.IP);
            Assert.Equal(expected, JsonHelper.DeserializeObject<string>(reply.Value));
        }

        [Fact]
        public void TransitAsyn_AnswersARequestWith305_AndABodyWithoutARequestWith7_OnOneConnection()
        {
            using (Socket socket = Connect())
            {
                var request = new TransitRequestModel { To = "player-1", TransitType = 2001, Content = "hello" };
                // A frame with a request model is answered with type 305.
                Assert.Equal(305, Ask(socket, MessageHelper.Pack(304, request)).Key);
                // The same type with no body is answered with type 7, on the same connection.
                Assert.Equal(7, Ask(socket, MessageHelper.Pack(304)).Key);
                TCPSafeOperator.Send(socket, MessageHelper.Pack(1));
            }
        }
    }
}
