// Stand-in for the wifi (e-ink) boards' HTTP endpoint that the web's wifiboard responder calls
// at <WebProtocol>://<appSetting wifiboardhost>:34445/inkscreen/ (the boards are devices, not
// here): "hello" answers that it runs, "sendprogram" (POST {ser_id, extend:[{mac, side, size,
// mode, name, programid}]}) keeps the program each board is to show, "preview" (GET id, mac,
// content, modelid) draws the content on a blank board picture (PNG). Given the web's sw.aspx and
// its boards' macs, it reports the boards when it starts and each program a board then shows, as
// the boards' server does, through the web's common responder (WifiBoardService ReportOrInsert,
// MoveToSendHis). Run it on the web's host:
//     mono WifiBoard.exe [prefix [sw.aspx URL mac...]]      (default http://127.0.0.1:34445/inkscreen/)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WifiBoard
{
    public class WifiBoardHost : IDisposable
    {
        public const string DefaultPrefix = "http://127.0.0.1:34445/inkscreen/";
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> programs = new Dictionary<string, string>();

        private readonly string web;

        public WifiBoardHost(string prefix = DefaultPrefix, string web = null, params string[] macs)
        {
            this.web = web;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            foreach (string mac in macs) Tell("ReportOrInsert", new JObject { ["mac"] = mac, ["epdsize"] = 29, ["mode"] = 1 });
        }

        public static void Main(string[] args)
        {
            using (new WifiBoardHost(args.Length > 0 ? args[0] : DefaultPrefix, args.Length > 1 ? args[1] : null, args.Skip(2).ToArray()))
            {
                Console.WriteLine("wifi board stand-in listening; Ctrl+C ends it");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception ex) { Write(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string action = request.Url.Segments[request.Url.Segments.Length - 1].Trim('/').ToLowerInvariant();
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
            switch (action)
            {
                case "hello":
                    lock (programs) Text(context, new JObject { ["running"] = true, ["boards"] = programs.Count });
                    break;
                case "sendprogram":
                    JObject pdu;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) pdu = JObject.Parse(reader.ReadToEnd());
                    var boards = (JArray)pdu["extend"] ?? new JArray();
                    lock (programs)
                    {
                        foreach (JToken board in boards) programs[(string)board["mac"]] = (string)board["programid"] ?? request.QueryString["programid"];
                    }
                    foreach (JToken board in boards) Tell("MoveToSendHis", (string)board["mac"], null, 1);
                    Text(context, new JObject { ["ser_id"] = pdu["ser_id"], ["accepted"] = boards.Count });
                    break;
                case "preview":
                    Write(context.Response, 200, "image/png", Draw(request.QueryString["content"] ?? string.Empty));
                    break;
                default:
                    Write(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("unknown " + action));
                    break;
            }
        }

        /// <summary>
        /// Calls the web's WifiBoardService method through its common responder.
        /// </summary>
        private void Tell(string method, params object[] arguments)
        {
            if (web == null) return;
            try
            {
                using (var client = new WebClient())
                    client.UploadValues(web, new NameValueCollection { { "responderID", "common" }, { "class", "WifiBoardService" }, { "method", method }, { "arguments", JArray.FromObject(arguments).ToString() } });
            }
            catch (WebException ex) { Console.WriteLine("{0} failed: {1}", method, ex.Message); }
        }

        private static byte[] Draw(string content)
        {
            using (var bitmap = new Bitmap(296, 128))
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 12))
            using (var stream = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(content, font, Brushes.Black, new RectangleF(4, 4, 288, 120));
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static void Text(HttpListenerContext context, JObject answer)
        {
            Write(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(answer.ToString()));
        }

        private static void Write(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
