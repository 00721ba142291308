// Stand-in for a player terminal (a device, not part of this project): it beats to the media
// server by UDP with its device id (having registered itself through the web's DBService.asmx
// when it starts) and answers each 301 transit datagram with a 302
// TransitResponseModel, logging each request it got and each Wake-on-LAN packet it gets.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;

namespace RendaDex.Media.Stubs.Terminal
{
    /// <summary>
    /// Terminal.exe deviceId serverIP[:port] DBService.asmx-URL [wakeOnLanPort] — registers, beats every 5 s, answers transits: Flag 1, Content
    /// the volume for 501/502 (a content "n" or "left|right" sets it to n / left), a blank picture in Data for 101
    /// (screenshot), "true" for 50001/50003 (gate opened/closed), empty for the others. One log line per request on standard output,
    /// and one per datagram on the Wake-on-LAN port (default 9): "wake MAC=.. bytes=..".
    /// </summary>
    public static class Program
    {
        private static int volume = 50;

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Terminal.exe deviceId serverIP[:port] DBService.asmx-URL");
                return 2;
            }
            string deviceId = args[0];
            string[] address = args[1].Split(':');
            IPEndPoint server = new IPEndPoint(IPAddress.Parse(address[0]), address.Length > 1 ? int.Parse(address[1]) : 6100);

            try { Log("registered: {0}", new DBService { Url = args[2] }.Register(new PlayerModel { DeviceId = deviceId })); }
            catch (Exception ex) { Log("register failed: {0}", ex.Message); }
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            Log("terminal {0} beats to {1} from port {2}", deviceId, server, ((IPEndPoint)udp.Client.LocalEndPoint).Port);
            new Thread(() =>
            {
                byte[] beat = NotifyPackage.Pack(deviceId);
                while (true)
                {
                    try { udp.Send(beat, beat.Length, server); }
                    catch (SocketException ex) { Log("beat failed: {0}", ex.Message); }
                    Thread.Sleep(5000);
                }
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                UdpClient wake = new UdpClient(new IPEndPoint(IPAddress.Any, args.Length > 3 ? int.Parse(args[3]) : 9));
                while (true)
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] packet = wake.Receive(ref sender);
                    Log("wake MAC={0} bytes={1} from {2}", packet.Length < 12 ? "" : BitConverter.ToString(packet, 6, 6), packet.Length, sender);
                }
            }) { IsBackground = true }.Start();

            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = udp.Receive(ref from); }
                catch (SocketException) { continue; }
                if (data.Length < 8 || IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0)) != 301) continue;
                TransitRequestModel request = MessageHelper.Unpack<TransitRequestModel>(data, 8, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 4)));
                if (request == null) continue;
                Log("request TransitType={0} Content={1} from {2}", request.TransitType, request.Content, from);
                byte[] answer = MessageHelper.Pack(302, Answer(deviceId, request));
                udp.Send(answer, answer.Length, from);
            }
        }

        private static TransitResponseModel Answer(string deviceId, TransitRequestModel request)
        {
            TransitResponseModel response = new TransitResponseModel();
            response.To = deviceId;
            response.TransitType = request.TransitType;
            response.Flag = 1;
            response.Content = string.Empty;
            switch (request.TransitType)
            {
                case 101:
                    response.Data = BlankPicture();
                    break;
                case 501:
                case 502:
                    int v;
                    if (int.TryParse((request.Content ?? string.Empty).Split('|')[0], out v)) volume = v;
                    response.Content = volume.ToString();
                    break;
                case 50001:
                case 50003:
                    response.Content = "true";
                    break;
            }
            return response;
        }

        private static byte[] BlankPicture()
        {
            using (Bitmap bmp = new Bitmap(160, 90))
            using (MemoryStream ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Black);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private static void Log(string format, params object[] args)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + string.Format(format, args));
            Console.Out.Flush();
        }
    }
}
