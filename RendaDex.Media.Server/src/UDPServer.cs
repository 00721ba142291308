using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.PluginManager.Utilities;

namespace RendaDex.Media.Server
{
    /// <summary>
    /// The terminals' side, on UDP at the same port as TCP. A datagram that is a frame of type 302
    /// is a terminal's answer to a transit (kept in PluginCore.Answers by its To, the terminal's
    /// device id, and its TransitType, so answers to other requests to it don't cross); any other datagram is a heartbeat whose text is the terminal's device id.
    /// </summary>
    public class UDPServer
    {
        /// <summary>
        /// Seconds a terminal's endpoint is kept after its last heartbeat.
        /// </summary>
        private const int EndpointSeconds = 120;

        private readonly PluginCore core;
        private readonly MainForm form;

        public UDPServer(PluginCore core, MainForm form)
        {
            this.core = core;
            this.form = form;
        }

        public void Start(int port)
        {
            core.Udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            new Thread(Receive) { IsBackground = true }.Start();
        }

        private void Receive()
        {
            while (true)
            {
                try
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = core.Udp.Receive(ref remote);
                    if (data.Length >= 8 && IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0)) == 302
                        && IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 4)) == data.Length - 8)
                    {
                        TransitResponseModel answer = MessageHelper.Unpack<TransitResponseModel>(data, 8, data.Length - 8);
                        if (answer != null && !string.IsNullOrEmpty(answer.To))
                        {
                            core.Answers.Add(answer.To + "|" + answer.TransitType, answer, EndpointSeconds);
                        }
                        continue;
                    }

                    string id = NotifyPackage.Unpack(data, 0, data.Length).Trim();
                    if (id.Length == 0)
                    {
                        continue;
                    }
                    if (core.UdpSet.GetByKey(id) == null)
                    {
                        form.Output(string.Format("Terminal {0} beats from {1}", id, remote));
                    }
                    core.Players.Beat(id, remote);
                    core.UdpSet.Add(id, remote, EndpointSeconds);
                }
                catch (SocketException ex)
                {
                    // A datagram that was refused on its way out comes back here; go on.
                    Constant.NTrace.LogAppError("Server", ex);
                }
                catch (Exception ex)
                {
                    Constant.NTrace.LogAppError("Server", ex);
                    form.Output("UDP: " + ex.Message);
                }
            }
        }
    }
}
