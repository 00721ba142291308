// Stand-in for an evaluation pad (a device): it listens on UDP port 6107, where the web's
// EvaluatorService.asmx sends its messages (GB2312 JSON), prints each message it gets on a line
// and answers "ok". Usage: EvaluationPad.exe [port]
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EvaluationPad
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 6107;
            Encoding gb = Encoding.GetEncoding("GB2312");
            using (var udp = new UdpClient(port))
            {
                Console.WriteLine("listening " + port);
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = udp.Receive(ref from);
                    Console.WriteLine(gb.GetString(data));
                    byte[] reply = gb.GetBytes("ok");
                    udp.Send(reply, reply.Length, from);
                }
            }
        }
    }
}
