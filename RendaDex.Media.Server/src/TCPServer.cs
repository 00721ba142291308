using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RendaDex.Media.NetWork;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.PluginManager.Categories;
using RendaDex.Media.Server.PluginManager.Utilities;

namespace RendaDex.Media.Server
{
    /// <summary>
    /// The TCP listener. Each connection is read frame by frame (int32 type, int32 length, both
    /// big-endian, then the body) and each body handed with the socket to the plug-in of its type,
    /// until the client sends ClientDisconnect (1) or closes. It listens on every address, since
    /// the transit relay (TransitAsynEx) connects to the loopback port.
    /// </summary>
    public class TCPServer
    {
        private readonly PluginCore core;
        private readonly MainForm form;
        private TcpListener listener;

        public TCPServer(PluginCore core, MainForm form)
        {
            this.core = core;
            this.form = form;
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (true)
            {
                Socket accept = listener.AcceptSocket();
                new Thread(() => Serve(accept)) { IsBackground = true }.Start();
            }
        }

        private void Serve(Socket accept)
        {
            string remote = accept.RemoteEndPoint.ToString();
            try
            {
                using (accept)
                {
                    while (true)
                    {
                        int type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(TCPSafeOperator.Receive(accept, 4), 0));
                        int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(TCPSafeOperator.Receive(accept, 4), 0));
                        byte[] data = null;
                        if (length > 0)
                        {
                            data = TCPSafeOperator.Receive(accept, length);
                        }
                        if (type == (int)MessageType.ClientDisconnect)
                        {
                            break;
                        }
                        ITCPPlugin plugin = core.GetTCPPlugin(type);
                        if (plugin == null)
                        {
                            form.Output(string.Format("{0}: no plug-in for type {1}", remote, type));
                            TCPSafeOperator.Send(accept, MessageHelper.Pack((int)MessageType.RefuseRequest));
                            continue;
                        }
                        plugin.Do(accept, data);
                    }
                }
            }
            catch (SocketException)
            {
                // The client closed the connection.
            }
            catch (Exception ex)
            {
                Constant.NTrace.LogAppError("Server", ex);
                form.Output(remote + ": " + ex.Message);
            }
        }
    }
}
