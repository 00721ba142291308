// Stand-in for LEDEngineAPI, the client of the LED engine service that drives the LED screens
// (no package serves it). Only the members the web calls. The engine is kept in this process: one
// engine per address, which keeps each screen's power, time, timer power and programs and the
// timing tasks and the dynamic areas (e.g. calls) shown, and answers the calls from them. No screen
// is driven. Each timing task runs at its time: its program goes onto its screen's state, and the
// send is recorded through the web's DBService.asmx (LEDSend, type "timing") at the host's appSetting
// LEDEngineDBService.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using LEDEngineAPI.ServiceReference1;

namespace LEDEngineAPI
{
    public class LEDEngineWCF : IDisposable
    {
        private static readonly Dictionary<string, LEDEngineClient> Engines = new Dictionary<string, LEDEngineClient>();

        public LEDEngineWCF(string address)
        {
            if (string.IsNullOrEmpty(address)) throw new ArgumentNullException("address");
            lock (Engines)
            {
                LEDEngineClient client;
                if (!Engines.TryGetValue(address, out client)) Engines[address] = client = new LEDEngineClient();
                Client = client;
            }
        }

        public LEDEngineClient Client { get; private set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A screen as the engine keeps it.
    /// </summary>
    public class LEDScreenState
    {
        public string DeviceId { get; set; }
        public bool PowerOn { get; set; }
        public DateTime? TimeSetAt { get; set; }
        public string TimerPower { get; set; }
        public List<string> Programs { get; } = new List<string>();
        public int Attachments { get; set; }
        public Dictionary<string, string> Areas { get; } = new Dictionary<string, string>();
        public string CallContent { get; set; }
    }

    public class LEDEngineClient
    {
        private readonly Dictionary<string, LEDScreenState> screens = new Dictionary<string, LEDScreenState>();
        private readonly List<string> timingTasks = new List<string>();
        private readonly List<Timer> timers = new List<Timer>();

        public bool PowerOn(out string msg, string ledXml)
        {
            return Do(ledXml, s => s.PowerOn = true, out msg);
        }

        public bool PowerOff(out string msg, string ledXml)
        {
            return Do(ledXml, s => s.PowerOn = false, out msg);
        }

        public bool ResizeTime(out string msg, string ledXml)
        {
            return Do(ledXml, s => s.TimeSetAt = DateTime.Now, out msg);
        }

        public bool SetScreenTimerPowerOnOff(out string msg, string ledXml, string autoPowerData)
        {
            return Do(ledXml, s => s.TimerPower = autoPowerData, out msg);
        }

        public bool SetScreenCancelTimerPowerOnOff(out string msg, string ledXml)
        {
            return Do(ledXml, s => s.TimerPower = null, out msg);
        }

        public bool AddProgram(out string msg, string ledXml, string programXml, program_File_content[] attachments)
        {
            string program = Value(programXml, "Id");
            if (string.IsNullOrEmpty(program))
            {
                msg = "program xml without Id";
                return false;
            }
            return Do(ledXml, s => { s.Programs.Add(program); s.Attachments += attachments == null ? 0 : attachments.Length; }, out msg);
        }

        /// <summary>
        /// Shows the areas of areasJson ({areas: [{name, content}]}) and the call content on the
        /// screen; outXml: the screen's dynamic areas as shown now.
        /// </summary>
        public bool SendDynamic(ref string outXml, string ledXml, string areasJson, string callContent)
        {
            var areas = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.Linq.JObject.Parse(areasJson)["areas"];
            string shown = null, msg;
            bool done = Do(ledXml, s =>
            {
                foreach (var a in areas) s.Areas[(string)a["name"]] = (string)a["content"];
                s.CallContent = callContent;
                shown = new XElement("Dynamic", new XAttribute("DeviceId", s.DeviceId), new XElement("Call", s.CallContent),
                    s.Areas.Select(a => new XElement("Area", new XAttribute("name", a.Key), a.Value))).ToString(SaveOptions.DisableFormatting);
            }, out msg);
            outXml = done ? shown : msg;
            return done;
        }

        /// <summary>
        /// tasks: a JSON array of {Led, Program, Time} (any case); replaces the tasks kept.
        /// </summary>
        public bool SetTimingProgram(out string msg, string tasks)
        {
            var rows = Newtonsoft.Json.Linq.JArray.Parse(tasks);
            lock (timingTasks)
            {
                timingTasks.Clear();
                timingTasks.AddRange(rows.Select(r => r.ToString(Newtonsoft.Json.Formatting.None)));
                timers.ForEach(t => t.Dispose());
                timers.Clear();
                foreach (var row in rows)
                {
                    TimeSpan due = (DateTime)Field(row, "Time") - DateTime.Now;
                    timers.Add(new Timer(_ => RunTimingTask(row), null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan));
                }
            }
            msg = rows.Count + " tasks";
            return true;
        }

        public string GetTimingTasks()
        {
            lock (timingTasks)
            {
                return "[" + string.Join(",", timingTasks) + "]";
            }
        }

        private static Newtonsoft.Json.Linq.JToken Field(Newtonsoft.Json.Linq.JToken row, string name)
        {
            return ((Newtonsoft.Json.Linq.JObject)row).GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        private void RunTimingTask(Newtonsoft.Json.Linq.JToken task)
        {
            try
            {
                string msg, led = (string)Field(task, "Led"), program = (string)Field(task, "Program");
                bool done = AddProgram(out msg, led, program, null);
                string url = ConfigurationManager.AppSettings["LEDEngineDBService"];
                if (!string.IsNullOrEmpty(url))
                    new DBService { Url = url }.LEDSend(Value(program, "Id"), Value(led, "DeviceId"), Value(program, "Name"), "timing", "checked", (DateTime)Field(task, "Time"), DateTime.Now, done ? "success" : msg);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("LED timing task: " + ex.Message);
            }
        }

        private bool Do(string ledXml, Action<LEDScreenState> change, out string msg)
        {
            string deviceId = Value(ledXml, "DeviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                msg = "led xml without DeviceId";
                return false;
            }
            lock (screens)
            {
                LEDScreenState s;
                if (!screens.TryGetValue(deviceId, out s)) screens[deviceId] = s = new LEDScreenState { DeviceId = deviceId, PowerOn = true };
                change(s);
            }
            msg = "ok";
            return true;
        }

        private static string Value(string xml, string name)
        {
            try
            {
                var e = XDocument.Parse(xml).Root.Element(name);
                return e == null ? null : e.Value;
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The engine's SOAP client of the web's DBService.asmx: the send record of a task that ran.
    /// </summary>
    [WebServiceBinding(Name = "DBServiceSoap", Namespace = "http://www.mediaservice.example")]
    public class DBService : SoapHttpClientProtocol
    {
        private const string Ns = "http://www.mediaservice.example";

        [SoapDocumentMethod(Ns + "/LEDSend", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool LEDSend(string programId, string deviceId, string name, string type, string checkState, DateTime beginTime, DateTime sendtime, string sendState)
        {
            return (bool)Invoke("LEDSend", new object[] { programId, deviceId, name, type, checkState, beginTime, sendtime, sendState })[0];
        }
    }
}

namespace LEDEngineAPI.ServiceReference1
{
    /// <summary>
    /// A file a program shows (e.g. a picture), sent with the program.
    /// </summary>
    public class program_File_content
    {
        public string Src { get; set; }
        public byte[] Content { get; set; }
    }
}
