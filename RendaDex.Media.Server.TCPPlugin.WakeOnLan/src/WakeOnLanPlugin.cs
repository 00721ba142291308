using System;
using System.Net;
using System.Net.Sockets;

using RendaDex.Media.Localization;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.TCPPlugin.Base;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.Server.TCPPlugin.WakeOnLan
{
    /// <summary>
    /// 1401 startup (the web's player API "startup"): the body "mac$deviceId$name$ip". Sends the
    /// Wake-on-LAN magic packet (6 bytes 0xFF, then the MAC 16 times) by UDP to the terminal's
    /// address, the one of its last heartbeat or else the ip in the request, on the setting
    /// WakeOnLanPort, and answers 1402; a request it cannot carry out gets 3.
    /// </summary>
    public class WakeOnLanPlugin : TCPPluginBase
    {
        public override string Caption
        {
            get { return LocalizationManager.Get("WakeOnLan"); }
        }

        public override string Name
        {
            get { return "WakeOnLan"; }
        }

        public override int Type
        {
            get { return 1401; }
        }

        public override string MessageName
        {
            get { return "Startup"; }
        }

        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                string[] content = MessageHelper.Unpack<string>(data).Split('$');
                string mac = content[0].Replace(":", "").Replace("-", "");
                byte[] packet = new byte[6 + 16 * 6];
                for (int i = 0; i < packet.Length; i++)
                {
                    packet[i] = i < 6 ? (byte)0xFF : Convert.ToByte(mac.Substring((i - 6) % 6 * 2, 2), 16);
                }
                IPEndPoint beat = PluginCore.UdpSet.GetByKey(content[1]);
                IPEndPoint target = new IPEndPoint(beat != null ? beat.Address : IPAddress.Parse(content[3]), PluginCore.Server.WakeOnLanPort);
                using (UdpClient udp = new UdpClient())
                {
                    udp.Send(packet, packet.Length, target);
                }
                Output(accept.RemoteEndPoint + " " + content[0] + " -> " + target);
                TCPSafeOperator.Send(accept, MessageHelper.Pack(1402));
            }
            catch (Exception ex)
            {
                TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                Output(ex.Message);
            }
        }
    }
}
