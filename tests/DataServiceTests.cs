/*
 * Checks the web's DBService.asmx calls and the media server's background rounds against a running
 * site, media server and terminal. Rows are written straight into the database with Sql, the
 * service is called over HTTP with Service, and what reached the terminal is read from the
 * terminal's log. Background work is awaited by polling with Wait. Each test notes the log's
 * length first, so only lines written after that point are searched. StoreMessage puts a row in
 * the message table with times set relative to the database clock.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.Serialization;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The web's Services/DBService.asmx and the media server's background work that runs through it
    /// (players pool, message centre and its monitors, task centre), with the site, the media server
    /// and the stand-in terminal TERMINAL-01 that test.sh starts; the terminal's log tells what it got.
    /// </summary>
    [Collection("TERMINAL-01's password")]
    public class DataServiceTests
    {
        private const string Device = "TERMINAL-01";
        /// <summary>
        /// The log sits under RDX_STATE, or under a default directory when that variable isn't set.
        /// </summary>
        private static readonly string Log = Path.Combine(Environment.GetEnvironmentVariable("RDX_STATE") ?? "/var/tmp/rdx", "terminal-" + Device + ".log");


        /// <summary>
        /// nameValues alternate parameter name and value, so an odd last item is ignored; each call
        /// opens and closes its own connection and returns ExecuteScalar's result.
        /// </summary>
        private static object Sql(string sql, params object[] nameValues)
        {
            using (DbConnection cn = DbHelper.Provider.Factory.CreateConnection())
            {
                cn.ConnectionString = DbHelper.ConnectionString;
                cn.Open();
                var parms = new DbParameter[nameValues.Length / 2];
                for (int i = 0; i < parms.Length; i++) parms[i] = DbHelper.MakeInParameter((string)nameValues[2 * i], nameValues[2 * i + 1]);
                return DbHelper.ExecuteScalar(cn, CommandType.Text, sql, parms);
            }
        }

        private static void StoreMessage(string id, string target, int category, int type, string data, int createdMinutes = 0, int expiresMinutes = 60)
        {
            // Null data is stored as null with a length of 0.
            byte[] bytes = data == null ? null : System.Text.Encoding.UTF8.GetBytes(data);
            // The insert lists no columns, so the values follow the table's column order: id, a
            // fixed 'test', target, category, type, data, data length, create and expire times in
            // minutes from now, and two zeros; negative minutes put the times in the past.
            Sql("insert into `message` values (@id,'test',@target,@category,@type,@data,@length,now() + interval @created minute,now() + interval @expires minute,0,0)",
                "@id", id, "@target", target, "@category", category, "@type", type, "@data", bytes, "@length", bytes == null ? 0 : bytes.Length,
                "@created", createdMinutes, "@expires", expiresMinutes);
        }

        private static XElement Service(string method, params string[] fields)
        {
            // A fresh session with no login makes each call.
            string text = new WebClientSession().Text("Services/DBService.asmx/" + method, fields);
            // An empty answer gives null, so a caller can tell that there was no result.
            return text == "" ? null : XDocument.Parse(text).Root;
        }

        private static string TerminalLog()
        {
            // FileShare.ReadWrite lets the file open while the terminal still holds it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        private static bool Wait(Func<bool> done, int seconds)
        {
            // Checks every 500 ms until the deadline and then once more, so a condition met just
            // at the end still counts.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(500))
            {
                if (done()) return true;
            }
            return done();
        }

        [Fact]
        public void PlayersPool_WritesABeatingPlayerOnline_AndClearsItsProgramInfo()
        {
            string device = Unique("POOL-");
            // The player starts offline (State 0) with a stale program info value for the pool to
            // clear.
            Sql("insert into `player` (`Id`,`Name`,`DeviceId`,`CreateTime`,`State`) values (@device,'Pool',@device,now(),0)", "@device", device);
            Sql("insert into `playerattribute` values (@id,@device,'PlayerProgramInfo','old',null)", "@id", Unique("pa-"), "@device", device);
            using (var udp = new UdpClient())
            {
                // One beat packet is sent to the media server's configured address and listen
                // port.
                byte[] beat = NotifyPackage.Pack(device);
                udp.Send(beat, beat.Length, MediaServerTests.Cfg.IP, MediaServerTests.Cfg.ListenPort);
            }
            // The pool polls every 20 s.
            Assert.True(Wait(() => Convert.ToInt32(Sql("select `State` from `player` where `DeviceId` = @d", "@d", device)) == 1, 45));
            // The pool also sets Variation to 1 when it brings the player online.
            Assert.Equal(1, Convert.ToInt32(Sql("select `Variation` from `player` where `DeviceId` = @d", "@d", device)));
            // The program info value is emptied, not deleted: the row reads back as an empty
            // string, where a missing row would give null.
            Assert.True(Wait(() => (string)Sql("select `Value` from `playerattribute` where `PlayerId` = @d and `Name` = 'PlayerProgramInfo'", "@d", device) == "", 10));
        }

        [Fact]
        public void MessageCentre_SendsScreenTasksAndPasswordsToTheTerminal_AndDeletesThem()
        {
            string screen = Unique("screen-"), password = Unique("anti-");
            // Only log text written after this length belongs to this test.
            int mark = TerminalLog().Length;
            // The category 1, type 101 message has an empty target and carries the device list as
            // its data; the type 301 message targets the device and has no data.
            StoreMessage(screen, "", 1, 101, "[\"" + Device + "\"]");
            StoreMessage(password, Device, 1, 301, null);
            Func<string> got = () => TerminalLog().Substring(mark);
            // Both conditions must hold, the log showing TransitType=111 and both message rows
            // being gone; the log so far serves as the failure message.
            Assert.True(Wait(() => got().Contains("TransitType=111") && Sql("select count(*) from `message` where `MessageId` in (@a,@b)", "@a", screen, "@b", password).ToString() == "0", 30), got());
            // The terminal got the password the database keeps for it, which it confirmed.
            string stored = (string)Sql("select `Password` from `playerpassword` where `DeviceID` = @d", "@d", Device);
            // The terminal's log line for 30011 carries the stored password itself.
            Assert.Contains("TransitType=30011 Content=" + stored, got());
            Assert.Equal(1, Convert.ToInt32(Sql("select `Enable` from `playerpassword` where `DeviceID` = @d", "@d", Device)));
        }

        [Fact]
        public void MessageCentre_RelaysLogRequestsToTheTerminal_AndPendsThem_AndClearsExpiredOnes()
        {
            string filter = Unique("filter-"), monitor = Unique("net-"), expired = Unique("old-");
            int mark = TerminalLog().Length;
            // Category 2: a 201 message with JSON data and a 202 message with its own id as data;
            // the third message was created two hours ago and expired an hour ago.
            StoreMessage(filter, Device, 2, 201, "{\"Type\":3}");
            StoreMessage(monitor, Device, 2, 202, monitor);
            StoreMessage(expired, Device, 2, 202, expired, -120, -60);
            Func<string> got = () => TerminalLog().Substring(mark);
            // The filter's JSON reaches the terminal serialised again, with a lower-case type and
            // free spacing, hence the regex.
            Assert.True(Wait(() => got().Contains("TransitType=2012 Content=" + monitor) && Regex.IsMatch(got(), "TransitType=2010 Content=\\{\\s*\"type\": 3"), 30), got());
            // Both rows stay, with State 1, instead of being deleted; group_concat of the distinct
            // states reads "1" only if both hold it.
            Assert.Equal("1", Sql("select group_concat(distinct `State`) from `message` where `MessageId` in (@a,@b)", "@a", filter, "@b", monitor).ToString());
            // Expired messages are cleared at the start of each 5 s round, which may have begun before this one was stored.
            Assert.True(Wait(() => Sql("select count(*) from `message` where `MessageId` = @id", "@id", expired).ToString() == "0", 15));
            // The expired message's data never reached the terminal.
            Assert.DoesNotContain(expired, got());
        }

        [Fact]
        public void TaskCentre_AsksTheOnlineTerminalForItsLogs()
        {
            // Every 5 minutes from the media server's start, each online terminal is asked for its
            // files, beat records and hardware information (1 | 2 | 4).
            Assert.True(Wait(() => Regex.IsMatch(TerminalLog(), "TransitType=2010 Content=\\{\\s*\"type\": 7"), 330));
        }

        [Fact]
        public void PlayersCalls_AnswerWithStoredData()
        {
            string device = Unique("DS-"), group = Unique("grp-"), city = Unique("city-");
            // The ids are drawn at random within fixed ranges so reruns don't clash on numeric
            // keys; cacheServer's number also serves as the rss row id.
            long resource = 990000000 + new Random().Next(1000000), cacheServer = 880000 + new Random().Next(10000);
            Sql("insert into `player` (`Id`,`Name`,`DeviceId`,`CreateTime`,`State`) values (@d,'Stored',@d,now(),0)", "@d", device);
            // An empty ParentId makes the group top-level, so its path below is "/" plus its id.
            Sql("insert into `group` (`Id`,`Name`,`Code`,`ParentId`) values (@g,@g,@g,'')", "@g", group);
            Sql("insert into `groupplayerref` values (@g,@d,@g)", "@g", group, "@d", device);
            Sql("insert into `cacheserver` (`dbID`,`Name`,`Ip`,`Port`) values (@id,'cs','10.77.0.2',9000)", "@id", cacheServer);
            Sql("insert into `resource` (`Id`,`Name`,`Path`,`Category`,`State`) values (@id,'r.png',@path,'picture',1)", "@id", resource, "@path", "/opt/resources/" + device + ".png");
            Sql("insert into `currentweather` (`Id`,`CityId`,`Temperature`) values (@c,@c,'21')", "@c", city);
            Sql("insert into `rss` (`RssID`,`RssName`,`RssValue`) values (@id,'feed',@value)", "@id", cacheServer, "@value", city + ".xml");
            string held = Unique("held-");
            // This message is created an hour ahead, so it isn't yet due when its state is set
            // below.
            StoreMessage(held, device, 2, 202, "x", 60, 120);

            // Service answers are XML, and fields are matched by local name so the namespace
            // doesn't matter.
            Assert.Equal("Stored", Service("FindPlayerByDeviceId", "deviceId", device).Elements().Single(e => e.Name.LocalName == "Name").Value);
            // GetAllDidNames lists each device id and name joined by $.
            Assert.Contains(Service("GetAllDidNames").Elements(), e => e.Value == device + "$Stored");
            Assert.Equal("/" + group, Service("ny_UploadLoadGroupStruct", "deviceId", device).Value);
            // The terminal count equals the player table's row count at that moment.
            Assert.Equal(Sql("select count(*) from `player`").ToString(), Service("ny_UploadLoadTerminalCount").Value);
            Assert.Contains(Service("FindAllCacheServer").Elements(), e => e.Elements().Any(f => f.Name.LocalName == "dbID" && f.Value == cacheServer.ToString()));
            // GetResouceID maps a file path back to the resource id.
            Assert.Equal(resource.ToString(), Service("GetResouceID", "path", "/opt/resources/" + device + ".png").Value);
            Assert.Contains(Service("LoadAll").Elements(), e => e.Elements().Any(f => f.Value == city + ".xml"));
            Assert.Equal("21", Service("FindCurrentWeatherByCityId", "cityId", city).Elements().Single(e => e.Name.LocalName == "Temperature").Value);
            // An empty pattern passes the table check.
            Assert.Equal("true", Service("CheckAllTable", "pattern", "").Elements().First().Value);

            // A message not yet due: its state set, then deleted.
            Service("SetMessageState", "messageId", held, "state", "1");
            Assert.Equal(1, Convert.ToInt32(Sql("select `State` from `message` where `MessageId` = @id", "@id", held)));
            Service("DeleteMessage", "messageId", held);
            Assert.Equal("0", Sql("select count(*) from `message` where `MessageId` = @id", "@id", held).ToString());

            // Queue data for a player is stored and the player told (transit 10001 through the media server), then deleted.
            string number = Unique("A");
            int mark = TerminalLog().Length;
            // queue_Send's device field is named deivceId; the new queue row is then found by
            // number and device.
            Assert.Equal("Done", Service("queue_Send", "deivceId", Device, "id", "", "number", number, "window", "1", "business", "b",
                "createTime", "2026-01-01T00:00:00", "businessCount", "1", "allCount", "1", "isSend", "false").Value);
            string ticket = (string)Sql("select `Id` from `queue` where `Number` = @n and `DeivceId` = @d", "@n", number, "@d", Device);
            Assert.NotNull(ticket);
            // The player is told through the media server, which shows as transit 10001 in the
            // log.
            Assert.True(Wait(() => TerminalLog().Substring(mark).Contains("TransitType=10001"), 20));
            // queue_DeleteNoMessage removes the row, and no transit is awaited for it.
            Assert.Equal("Done", Service("queue_DeleteNoMessage", "id", ticket).Value);
            Assert.Equal("0", Sql("select count(*) from `queue` where `Id` = @id", "@id", ticket).ToString());
        }

        [Fact]
        public void WardMediaResource_TakesTheConvertersStateAndInfo_AndTheFtpServerIsTold()
        {
            string id = Unique("wr-");
            Sql("insert into `wmresource` (`RescourceId`,`Name`,`State`) values (@id,'film.mp4',5)", "@id", id);
            // State 5 becomes State 3 with state code 4.
            Assert.Equal("true", Service("UpdateWmResourceByStateAndStateCode", "state", "3", "stateCode", "4", "FilmRescourceid", id).Value);
            Assert.Equal("3/4", (string)Sql("select concat(`State`,'/',`StateCode`) from `wmresource` where `RescourceId` = @id", "@id", id));
            // concat_ws joins path, size, state and state description: after the info call Size
            // holds the length, State is 0 and StateDesc is 1.
            Assert.Equal("true", Service("UpdateWmResourceInfo", "RescourceId", id, "name", "film.mp4", "path", "/wardmedia/video/film.mp4",
                "length", "123", "extension", "mp4", "category", "1", "duration", "2.5").Value);
            Assert.Equal("/wardmedia/video/film.mp4 123 0 1", (string)Sql("select concat_ws(' ',`Path`,`Size`,`State`,`StateDesc`) from `wmresource` where `RescourceId` = @id", "@id", id));
            // The FTP info's TargetDir is read from its XML answer.
            Assert.Equal("/wardmedia/video", Service("GetFtpServerInfo").Elements().Single(e => e.Name.LocalName == "TargetDir").Value);
        }

        [Fact]
        public void SetPlayerState_WithAMalformedValue_IsAServerFault_AndChangesNothing()
        {
            string device = Unique("BAD-");
            Sql("insert into `player` (`Id`,`Name`,`DeviceId`,`CreateTime`,`State`) values (@d,'Bad',@d,now(),0)", "@d", device);
            // Two $-separated fields are too few: the call answers with a 500 and the player's
            // state is untouched.
            HttpStatusCode status = new WebClientSession().Send("Services/DBService.asmx/SetPlayerState", "values", device + "$1").StatusCode;
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal(0, Convert.ToInt32(Sql("select `State` from `player` where `DeviceId` = @d", "@d", device)));
            // Four fields, the device, two numbers and a time, are accepted and set State to 1; an
            // unknown device answers false.
            Assert.Equal("true", Service("SetPlayerState", "values", device + "$1$1$2026-01-01 00:00:00").Value);
            Assert.Equal(1, Convert.ToInt32(Sql("select `State` from `player` where `DeviceId` = @d", "@d", device)));
            Assert.Equal("false", Service("SetPlayerState", "values", Unique("NONE-") + "$1$1$2026-01-01 00:00:00").Value);
        }

        [Fact]
        public void GetDownloadInfoByDeviceId_ReadsThePlayersSecurityHeader_AndAsksTheTerminal()
        {
            const string ns = "http://www.mediaservice.example";
            int mark = TerminalLog().Length;
            // A SOAP 1.1 envelope carries an empty SecurityHeader in the service namespace, which
            // a plain form post can't send.
            var envelope = new XDocument(new XElement(XName.Get("Envelope", "http://schemas.xmlsoap.org/soap/envelope/"),
                new XElement(XName.Get("Header", "http://schemas.xmlsoap.org/soap/envelope/"), new XElement(XName.Get("SecurityHeader", ns))),
                new XElement(XName.Get("Body", "http://schemas.xmlsoap.org/soap/envelope/"), new XElement(XName.Get("GetDownloadInfoByDeviceId", ns), new XElement(XName.Get("deviceId", ns), Device)))));
            var content = new System.Net.Http.StringContent(envelope.ToString(), System.Text.Encoding.UTF8, "text/xml");
            // SOAP 1.1 takes the SOAPAction header, quoted, naming the namespace and the method.
            content.Headers.Add("SOAPAction", "\"" + ns + "/GetDownloadInfoByDeviceId\"");
            // The result element holds JSON text, which is checked by substring for "first": true.
            string answer = XDocument.Parse(new WebClientSession().Post("Services/DBService.asmx", content)).Descendants(XName.Get("GetDownloadInfoByDeviceIdResult", ns)).Single().Value;
            Assert.Contains("\"first\": true", answer);
            // The terminal is asked in turn, which shows in its log as TransitType=212.
            Assert.Contains("TransitType=212", TerminalLog().Substring(mark));
            // A call with no header from another host may not turn on the terminal's debugging.
            Assert.Contains("\"first\": false", Service("DebugByDeviceId", "deviceId", Device, "ip", "10.77.0.1", "port", "6200", "enable", "true").Value);
        }
    }
}
