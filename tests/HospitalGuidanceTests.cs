/*
 * Exercises the hospital guidance screens and web services over HTTP. Each test writes its own
 * department, room and terminal with Room, feeds in patients or staff through the HIS-facing
 * services or straight SQL, then reads back the screen JSON or the service results. Sql opens a
 * fresh connection per statement with positional @p0.. parameters, and Screen posts to sw.aspx
 * with a new session that is not logged in. Service and Hwg call asmx methods by form post and
 * unwrap the XML result into text or JSON. Shared hwg_configs settings are restored in finally
 * blocks or on Dispose, and MediaServiceEndpoint points setting 0100001 at a local HTTP listener
 * for the tests that make HWG call out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using RendaDex.DBUtility;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The hospital guidance (HWG) screens and web services through HTTP, as the guidance screens,
    /// calling terminals, the hospital's information system (HIS) and the admin's browser call them.
    /// Rooms, schedules and ward patients are written as the HIS writes them, straight into its tables.
    /// </summary>
    public class HospitalGuidanceTests
    {
        private static object Sql(string sql, params object[] values)
        {
            using (DbConnection conn = DbHelper.Provider.Factory.CreateConnection())
            {
                conn.ConnectionString = DbHelper.ConnectionString;
                conn.Open();
                return DbHelper.ExecuteScalar(conn, CommandType.Text, sql, values.Select((v, i) => DbHelper.MakeInParameter("@p" + i, v)).ToArray());
            }
        }

        /// <summary>
        /// Puts responderID and action in front of the fields and posts to sw.aspx without logging
        /// in; the session is disposed once the answer is parsed.
        /// </summary>
        private static JObject Screen(string responder, string action, params string[] fields)
        {
            using (var web = new WebClientSession())
            {
                return web.Json("sw.aspx", new[] { "responderID", responder, "action", action }.Concat(fields).ToArray());
            }
        }

        /// <summary>A web service method called with HTTP POST form data; its string result.</summary>
        private static string Service(string service, string method, params string[] fields)
        {
            using (var web = new WebClientSession())
            {
                // A parse failure becomes an exception that names the service and method and
                // carries the raw reply, so a reply that is not XML shows up in full in the test
                // output.
                string text = web.Text("Services/" + service + ".asmx/" + method, fields);
                try { return XDocument.Parse(text).Root.Value; } catch (Exception) { throw new Exception(service + "/" + method + " => " + text); }
            }
        }

        /// <summary>An HWG interface's answer: {"data":..,"code":"00","message":""}.</summary>
        private static JObject Hwg(string service, string method, params string[] fields)
        {
            // A reply that is not XML fails inside Service, and a result that is not JSON throws
            // from JObject.Parse.
            return JObject.Parse(Service(service, method, fields));
        }

        /// <summary>A department, a room of it and a terminal showing that room.</summary>
        private static void Room(string dept, string room, string device, string type = "1")
        {
            // The department goes through the BaseService XML interface, the way the HIS sends it.
            // type is passed through unchanged (the pharmacy test uses 3, the ward tests 5), and
            // code "00" means the department was taken.
            Assert.Equal("00", (string)Hwg("BaseService", "Department", "xmlDepartment", "<Departments><Department code=\"" + dept + "\" name=\"Dept " + dept + "\" type=\"" + type + "\"/></Departments>")["code"]);
            // The room and terminal rows are written straight to the tables. The terminal's
            // AddressID is the room id, so screens asked by DeviceId show this room's name.
            Sql("insert into `hwg_room` (`RoomID`, `RoomName`, `DepartmentID`) values (@p0, @p1, @p2)", room, "Room " + room, dept);
            Sql("insert into `hwg_mterminal` (`MterID`, `DeviceId`, `AddressID`, `AddressName`, `DepartmentID`) values (uuid(), @p0, @p1, @p2, @p3)", device, room, "Room " + room, dept);
        }

        private static string Queue(string service, string method, string dept, string room, params string[] patients)
        {
            // Each patient is named "Name " plus its id and placed in the given department and
            // room; a null room leaves RoomID null.
            var list = new JArray(patients.Select(p => new JObject { ["PatiInfoID"] = p, ["PatiInfoName"] = "Name " + p, ["DepartmentCode"] = dept, ["RoomID"] = room }));
            return Service(service, method, "callJsonStr", list.ToString());
        }

        private static string[] Names(JToken list, string field = "patientName")
        {
            // A missing list counts as empty, so a screen that omits the field compares equal to
            // an empty array.
            return (list ?? new JArray()).Select(p => (string)p[field]).ToArray();
        }

        [Fact]
        public void Clinic_ShowsQueuedPatients_ThenTheCalledAndPassedOnes()
        {
            // Every id is fresh, so the room holds only this test's patients and its ticket
            // numbers start at A001.
            string dept = Unique("D"), room = Unique("R"), device = Unique("DEV"), p1 = Unique("P"), p2 = Unique("P");
            Room(dept, room, device);
            // GetQueue answers in data with the number of patients it queued.
            Assert.Equal(2, (int)JObject.Parse(Queue("ThirdBaseService", "GetQueue", dept, room, p1, p2))["data"]);

            JObject waits = Screen("Clinic", "waitPatis", "DeviceId", device);
            Assert.Equal("Room " + room, (string)waits["clinicRoomName"]);
            Assert.Equal(new[] { "Name " + p1, "Name " + p2 }, Names(waits["waitPatients"]));
            // Patients get ticket numbers in arrival order within the room: A001, then A002.
            Assert.Equal(new[] { "A001", "A002" }, Names(waits["waitPatients"], "patientId"));

            // A call takes the first waiting patient and returns that patient in data.
            JObject called = Hwg("HWGCallService", "DoCall", "callJsonStr", new JObject { ["Action"] = "call", ["RoomID"] = room }.ToString());
            Assert.Equal(p1, (string)called["data"]["PatiInfoID"]);
            // A pass moves the called patient out of waiting and into passPatients.
            Hwg("HWGCallService", "DoCall", "callJsonStr", new JObject { ["Action"] = "pass", ["RoomID"] = room }.ToString());
            waits = Screen("Clinic", "waitPatis", "DeviceId", device);
            Assert.Equal(new[] { "Name " + p2 }, Names(waits["waitPatients"]));
            Assert.Equal(new[] { "Name " + p1 }, Names(waits["passPatients"]));
            // styleE still lists both patients after the pass, p1 included.
            Assert.Equal(new[] { "Name " + p1, "Name " + p2 }, Names(Screen("Clinic", "styleE", "DeviceId", device)["waitPatients"]));
        }

        [Fact]
        public void Configs_AreListedUpdatedInsertedForADepartmentAndDeleted()
        {
            string dept = Unique("D");
            Room(dept, Unique("R"), Unique("DEV"));
            // Module 15 is among the config types, and it has exactly the two settings 1500001 and
            // 1500002, in that order.
            Assert.Contains(Screen("Configs", "GetConfigTypeList")["second"], t => (string)t["value"] == "15");
            Assert.Equal(new[] { "1500001", "1500002" }, Names(Screen("Configs", "GetConfigByModuleId", "ModuleId", "15")["second"], "paramCode"));

            // hwg_configs is shared by every test, so the old value is saved and then restored in
            // the finally whatever the assertions do.
            string old = (string)Sql("select `ParamValue` from `hwg_configs` where `ID` = '1500002'");
            try
            {
                // UpdateConfig reports isSuccess inside second, and the new value must then read
                // back through the module list.
                Assert.True((bool)Screen("Configs", "UpdateConfig", "ID", "1500002", "ParamValue", "7", "StopFlag", "0")["second"]["isSuccess"]);
                Assert.Equal("7", (string)Screen("Configs", "GetConfigByModuleId", "ModuleId", "15")["second"].Single(c => (string)c["id"] == "1500002")["paramValue"]);
            }
            finally
            {
                Sql("update `hwg_configs` set `ParamValue` = @p0 where `ID` = '1500002'", old);
            }

            // A department override of 1500002 is allowed once. A second insert for the same code
            // and department fails, and so does one for a code with no global setting.
            Assert.True((bool)Screen("Configs", "InsertDepConfig", "ParamCode", "1500002", "DepID", dept, "DepName", "Dept " + dept, "ParamValue", "5")["second"]["isSuccess"]);
            JObject again = Screen("Configs", "InsertDepConfig", "ParamCode", "1500002", "DepID", dept, "DepName", "Dept " + dept, "ParamValue", "6");
            Assert.False((bool)again["second"]["isSuccess"]);
            Assert.False((bool)Screen("Configs", "InsertDepConfig", "ParamCode", "no-such-code", "DepID", dept)["second"]["isSuccess"]);
            // Overrides are listed per code. This department's override carries its own id and the
            // value 5 from the first insert, not the 6.
            JToken mine = Screen("Configs", "GetDepConfigByParamCode", "ParamCode", "1500002")["second"].Single(c => (string)c["departmentID"] == dept);
            Assert.Equal("5", (string)mine["paramValue"]);

            Assert.True((bool)Screen("Configs", "DeleteDepConfig", "ID", (string)mine["id"])["second"]["isSuccess"]);
            Assert.DoesNotContain(Screen("Configs", "GetDepConfigByParamCode", "ParamCode", "1500002")["second"], c => (string)c["departmentID"] == dept);
            // DeleteDepConfig fails when given a global setting's id.
            Assert.False((bool)Screen("Configs", "DeleteDepConfig", "ID", "1500002")["second"]["isSuccess"]);
        }

        [Fact]
        public void Pharmacy_ShowsRegisteredReadyCalledAndOvertimePatients()
        {
            // registered has StateID 0, while ready and late have StateID 1. late also has an
            // early RegDate, which puts it past the overtime limit below.
            string dept = Unique("D"), room = Unique("R"), device = Unique("DEV"), registered = Unique("P"), ready = Unique("P"), late = Unique("P");
            Room(dept, room, device, "3");
            var list = new JArray(
                new JObject { ["PatiInfoID"] = registered, ["PatiInfoName"] = "Registered", ["DepartmentCode"] = dept, ["RoomID"] = room, ["StateID"] = "0" },
                new JObject { ["PatiInfoID"] = ready, ["PatiInfoName"] = "Ready", ["DepartmentCode"] = dept, ["RoomID"] = room, ["StateID"] = "1" },
                new JObject { ["PatiInfoID"] = late, ["PatiInfoName"] = "Late", ["DepartmentCode"] = dept, ["RoomID"] = room, ["StateID"] = "1", ["RegDate"] = "2020-01-01 08:00:00" });
            Assert.Equal("00", (string)Hwg("ThirdBaseService", "GetPharmacyQueue", "callJsonStr", list.ToString())["code"]);

            // With isAll 0 the register list holds just the state-0 patient, and windowName is the
            // room name.
            JObject register = Screen("Drug", "RegisterPatients", "DeviceId", device, "isAll", "0");
            Assert.Equal("Room " + room, (string)register["windowName"]);
            Assert.Equal(new[] { "Registered" }, Names(register["registerPatis"]));
            Assert.Equal(new[] { "Ready", "Late" }, Names(Screen("Drug", "ReadyPatients", "DeviceId", device, "isAll", "1")["readyPatis"]));
            // With overTime 3600, only the patient with the early RegDate counts as overtime; the
            // other ready patient, sent without RegDate, is not listed.
            Assert.Equal(new[] { "Late" }, Names(Screen("Drug", "OverTimePatients", "DeviceId", device, "isAll", "1", "overTime", "3600")["overTimePatis"]));

            // DrugCall calls the first ready patient, Ready, ahead of Late.
            Assert.Equal(ready, (string)Hwg("ThirdCallService", "DrugCall", "callJsonStr", new JObject { ["RoomID"] = room }.ToString())["data"]["PatiInfoID"]);
            // After the call, Ready shows in passPatis, and styleA lists all three patients in
            // queue order.
            Assert.Equal(new[] { "Ready" }, Names(Screen("Drug", "PassPatients", "DeviceId", device, "isAll", "0")["passPatis"]));
            Assert.Equal(new[] { "Registered", "Ready", "Late" }, Names(Screen("Drug", "styleA", "DeviceId", device)["waitPatients"]));
        }

        [Fact]
        public void Employees_AreAddedListedAndDeleted()
        {
            string dept = Unique("D"), code = Unique("E");
            Room(dept, Unique("R"), Unique("DEV"));
            var employees = new JArray(new JObject { ["EmployeeID"] = code, ["EmployeeCode"] = code, ["EmployeeName"] = "Doctor " + code, ["DepartmentID"] = dept });
            using (var web = new WebClientSession())
            {
                // The Employee responder answers the plain text "true" for each list operation,
                // and the list is sent as JSON.
                Assert.Equal("true", web.Text("sw.aspx", "responderID", "Employee", "action", "InsertEmployeeList", "EmployeeList", employees.ToString()));
                // The same array, with a new name, is sent again as an update.
                employees[0]["EmployeeName"] = "Doctor B " + code;
                Assert.Equal("true", web.Text("sw.aspx", "responderID", "Employee", "action", "UpdateEmployeeList", "EmployeeList", employees.ToString()));
                JArray all = JArray.Parse(web.Text("sw.aspx", "responderID", "Employee", "action", "GetAllEmployee"));
                Assert.Equal("Doctor B " + code, (string)all.Single(e => (string)e["employeeID"] == code)["employeeName"]);
                // The department registered by Room appears in the department list by value.
                Assert.Contains(JArray.Parse(web.Text("sw.aspx", "responderID", "Employee", "action", "GetDepartmentList")), d => (string)d["value"] == dept);

                // Delete takes the same list, and afterwards the employee's id is gone from the
                // full list.
                Assert.Equal("true", web.Text("sw.aspx", "responderID", "Employee", "action", "DeleteEmployeeList", "EmployeeList", employees.ToString()));
                Assert.DoesNotContain(JArray.Parse(web.Text("sw.aspx", "responderID", "Employee", "action", "GetAllEmployee")), e => (string)e["employeeID"] == code);
            }
        }

        [Fact]
        public void InpatientScreen_ShowsTheQueueAndTheWardsBeds()
        {
            string ward = Unique("W"), room = Unique("R"), device = Unique("DEV"), doctor = Unique("E"), pati = Unique("P");
            // The ward is a type-5 department with one room and one terminal.
            Room(ward, room, device, "5");
            Hwg("BaseService", "Employee", "xmlEmployee", "<Employees><Employee code=\"" + doctor + "\" name=\"Dr Ward\" departmentCode=\"" + ward + "\"/></Employees>");
            // The bed patient's DocId points at the doctor added above, whose name and picture the
            // bed list shows.
            Sql("insert into `hwg_wardpati` (`InPatientNo`, `DepartmentID`, `PatientName`, `BedNo`, `DocId`) values (@p0, @p1, 'Bed Patient', '12', @p2)", Unique("I"), ward, doctor);
            // The patient is queued with QueueType "I", and styleA on the ward's terminal must
            // show that patient.
            Hwg("ThirdBaseService", "GetQueue", "callJsonStr", new JObject { ["PatiInfoID"] = pati, ["PatiInfoName"] = "Inpatient", ["DepartmentCode"] = ward, ["RoomID"] = room, ["QueueType"] = "I" }.ToString());

            JObject queue = Screen("InPati", "styleA", "DeviceId", device);
            Assert.Equal("Room " + room, (string)queue["windowName"]);
            Assert.Equal(new[] { "Inpatient" }, Names(queue["patients"]));
            JToken bed = Screen("InPati", "Ward", "DeviceId", device)["bedList"].Single();
            Assert.Equal("Bed Patient", (string)bed["patiName"]);
            Assert.Equal("Dr Ward", (string)bed["chargeDocName"]);
            // The picture URL ends with the doctor folder path, then the doctor id plus ".png".
            Assert.EndsWith("/opt/resources/doctor/" + doctor + ".png", (string)bed["chargeDocImgUrl"]);
        }

        [Fact]
        public void QueueCallingScreen_LoadsAllRoomsAndTheOverNumbers()
        {
            string dept = Unique("D"), room = Unique("R"), device = Unique("DEV"), p1 = Unique("P"), p2 = Unique("P"), p3 = Unique("P");
            Room(dept, room, device);
            // DBData with JsonStrType QueueData loads the three patients in one call, and they get
            // tickets A001 to A003 in order.
            Assert.Equal("00", (string)Hwg("HWGCallService", "DBData", "JsonStrType", "QueueData", "JsonStr",
                new JArray(new[] { p1, p2, p3 }.Select(p => new JObject { ["PatiInfoID"] = p, ["PatiInfoName"] = "Name " + p, ["DepartmentCode"] = dept, ["RoomID"] = room })).ToString())["code"]);
            // The calls run in this order: call p1, pass it, then call p2. That leaves p2 calling,
            // p3 waiting alone and p1 passed over.
            Hwg("HWGCallService", "DoCall", "callJsonStr", new JObject { ["Action"] = "call", ["RoomID"] = room }.ToString());
            Hwg("HWGCallService", "DoCall", "callJsonStr", new JObject { ["Action"] = "pass", ["RoomID"] = room }.ToString());
            Hwg("HWGCallService", "DoCall", "callJsonStr", new JObject { ["Action"] = "call", ["RoomID"] = room }.ToString());

            // LoadAll lists one row per room for the device, and this device shows one room.
            JToken row = Screen("QueueHelp", "LoadAll", "DeviceId", device)["list"].Single();
            Assert.Equal("Room " + room, (string)row["roomName"]);
            // A patient shows as the ticket number, a space and the name.
            Assert.Equal("A002 Name " + p2, (string)row["callingPati"]);
            Assert.Equal("A003 Name " + p3, (string)row["waitingPatis"]);
            Assert.Equal("1", (string)row["waitingCnt"]);
            using (var web = new WebClientSession())
            {
                // OverNumber answers in plain text with the passed patient's ticket, A001.
                Assert.Equal("A001", web.Text("sw.aspx", "responderID", "QueueHelp", "action", "OverNumber", "DeviceId", device));
            }
            Assert.Equal(new[] { "Name " + p1 }, Names(Screen("QueueHelp", "OverNumberExt", "DeviceId", device)["passPatients"]));
            // The Sex column is written straight into hwg_queue for p3, after which styleJ lists
            // only p3.
            Sql("update `hwg_queue` set `Sex` = '女' where `PatiInfoID` = @p0", p3);
            Assert.Equal(new[] { "Name " + p3 }, Names(Screen("QueueHelp", "styleJ", "DeviceId", device)["patientList"], "patiName"));
        }

        [Fact]
        public void ScheduleScreen_ShowsTheWeeksAndTodaysSessions()
        {
            string dept = Unique("D"), device = Unique("DEV"), doctor = Unique("E");
            Room(dept, Unique("R"), device);
            Hwg("BaseService", "Employee", "xmlEmployee", "<Employees><Employee code=\"" + doctor + "\" name=\"Dr Week\" title=\"Chief\" docType=\"ExpertDoctor\" departmentCode=\"" + dept + "\"/></Employees>");
            // DayOfWeek counts Sunday as 0, but the schedule's weekday runs from 1 to 7 with
            // Sunday as 7. Example: Wednesday stays 3, Sunday becomes 7.
            int today = DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)DateTime.Today.DayOfWeek;
            // The columns go by position: id, department, doctor and weekday, then '1', 'Morning',
            // 30, 12 and 'open'. The last four come back as the styleC items below.
            Sql("insert into `hwg_schedule` values (uuid(), @p0, @p1, @p2, '1', 'Morning', 30, 12, 'open')", dept, doctor, today);

            // styleB pages doctors five at a time across all doc types. The doctor's first row
            // shows Morning, the second row is empty, and totalSize counts one doctor.
            JObject week = Screen("Schedule", "styleB", "DeviceId", device, "docType", "All", "curPage", "0", "pageSize", "5", "Expert", "false");
            JToken doct = week["kepts"].Single()["docts"].Single();
            Assert.Equal("Dr Week", (string)doct["doctorName"]);
            Assert.Equal("Morning", (string)doct["rowDataItems"][0]["dataItems"][0]["itemValue"]);
            Assert.Equal("", (string)doct["rowDataItems"][1]["dataItems"][0]["itemValue"]);
            Assert.Equal(1, (int)week["totalSize"]);

            // With Expert true, styleC shows the doctor, who was registered as ExpertDoctor, with
            // the session's four values in column order.
            JToken items = Screen("Schedule", "styleC", "DeviceId", device, "curPage", "0", "pageSize", "5", "Expert", "true")["kepts"].Single()["docts"].Single()["rowDataItems"][0]["dataItems"];
            Assert.Equal(new[] { "Morning", "30", "12", "open" }, items.Select(i => (string)i["itemValue"]).ToArray());
        }

        /// <summary>
        /// Stands in, at a local address set as setting 0100001, for the media system's
        /// MediaService.asmx that HWG calls: answers GetAllPlayers with one terminal and keeps the
        /// bodies of the requests it got.
        /// </summary>
        private sealed class MediaServiceEndpoint : IDisposable
        {
            /// <summary>
            /// Serves one loopback port, and its callback answers every request.
            /// </summary>
            private readonly HttpListener listener = new HttpListener();
            private readonly string oldUrl;
            /// <summary>
            /// Request bodies in arrival order, added under a lock from the listener's callback
            /// thread.
            /// </summary>
            public readonly List<string> Requests = new List<string>();

            public MediaServiceEndpoint(string deviceId)
            {
                // Binding a TcpListener to port 0 makes the system pick a free port; the port is
                // read and then released so the HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // deviceId rides along as the async state, so each answer can name that device
                // without a field.
                listener.BeginGetContext(Answer, deviceId);
                // Saves the current setting so that Dispose can put it back; other tests share
                // hwg_configs.
                oldUrl = (string)Sql("select `ParamValue` from `hwg_configs` where `ID` = '0100001'");
                // Points setting 0100001 at the listener through the Configs screen, so HWG's
                // later outbound calls arrive here.
                Assert.True((bool)Screen("Configs", "UpdateConfig", "ID", "0100001", "ParamValue", "http://127.0.0.1:" + port + "/Services/MediaService.asmx", "StopFlag", "0")["second"]["isSuccess"]);
            }

            private void Answer(IAsyncResult ar)
            {
                HttpListenerContext context;
                // After Close, EndGetContext throws, and the chain of callbacks ends here.
                try { context = listener.EndGetContext(ar); } catch (Exception) { return; }
                // Re-armed before this request is handled, so another request can be accepted
                // while this one is answered.
                listener.BeginGetContext(Answer, ar.AsyncState);
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Requests) Requests.Add(body);
                // One player whose "code" attribute is "1"; the terminal sync test expects that
                // value as the terminal's deviceCode.
                string players = new JObject { ["First"] = true, ["Second"] = new JArray(new JObject { ["Id"] = "id-" + ar.AsyncState, ["DeviceId"] = (string)ar.AsyncState, ["Name"] = "Screen",
                    ["Attributes"] = new JArray(new JObject { ["Name"] = "code", ["Value"] = "1" }) }) }.ToString();
                XNamespace ns = "http://mediaservice.example/", soap = "http://schemas.xmlsoap.org/soap/envelope/";
                // A request body that names GetAllPlayers gets the player list; any other request
                // gets a SendExchangeQueueType answer with First set to true.
                XElement result = body.Contains("GetAllPlayers") ? new XElement(ns + "GetAllPlayersResponse", new XElement(ns + "GetAllPlayersResult", players))
                    : new XElement(ns + "SendExchangeQueueTypeResponse", new XElement(ns + "SendExchangeQueueTypeResult", new XElement(ns + "First", "true")));
                // The result is wrapped in a SOAP 1.1 Envelope and Body and sent as UTF-8 XML.
                byte[] bytes = Encoding.UTF8.GetBytes(new XElement(soap + "Envelope", new XElement(soap + "Body", result)).ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            public void Dispose()
            {
                // Restores the saved setting, then closes the listener, which ends the callback
                // chain.
                Sql("update `hwg_configs` set `ParamValue` = @p0 where `ID` = '0100001'", oldUrl);
                listener.Close();
            }
        }

        [Fact]
        public void Terminals_AreSyncedFromTheMediaService_AndBoundToRoomsOfADepartment()
        {
            string dept = Unique("D"), room = Unique("R"), device = Unique("DEV");
            // The room's own terminal is a different device; the synced device is bound to the
            // room further down.
            Room(dept, room, Unique("DEV"));
            using (new MediaServiceEndpoint(device))
            {
                // SynchronousTerminal pulls GetAllPlayers from the listener and stores its player.
                // The endpoint is disposed right after, which restores the setting.
                Assert.True((bool)Screen("Terminal", "SynchronousTerminal")["second"]["isSuccess"]);
            }
            // A search by the device id finds the synced terminal, whose deviceCode comes from the
            // player's "code" attribute, "1".
            Assert.Equal("1", (string)Screen("Terminal", "GetTerminalByDeviceCode", "DeviceCode", "-1", "SeachText", device)["second"].Single()["deviceCode"]);
            Assert.Contains(Screen("Terminal", "GetDepartmentByDepartmentType", "DepartmentType", "1")["second"], d => (string)d["departmentID"] == dept);

            Assert.True((bool)Screen("Terminal", "BindMTerminal", "DeviceId", device, "RoomID", room)["second"]["isSuccess"]);
            // After binding, the department's room list marks the room as checked for this device.
            Assert.True((bool)Screen("Terminal", "GetRoomByDepartmentId", "DeviceId", device, "DepartmentID", dept)["second"].Single()["isCheck"]);

            Assert.True((bool)Screen("Terminal", "DelBindMTerminal", "DeviceId", device, "RoomID", room)["second"]["isSuccess"]);
            Assert.False((bool)Screen("Terminal", "GetAllRoom", "DeviceId", device)["second"].Single(r => (string)r["roomID"] == room)["isCheck"]);
            // Unbinding with an empty room id fails.
            Assert.False((bool)Screen("Terminal", "DelBindMTerminal", "DeviceId", device, "RoomID", "")["second"]["isSuccess"]);
        }

        [Fact]
        public void PrintTemplates_AreSavedReadAsJsonEnabledAndDeleted()
        {
            string name = Unique("ticket");
            var layout = new JObject { ["width"] = "80", ["items"] = new JArray(new JObject { ["text"] = "No." }) };
            // The saved template's id comes back in second.
            JObject saved = Screen("hwgqueuemonitoring", "save", "data", new JObject { ["C1"] = name, ["Content"] = layout.ToString() }.ToString());
            string id = (string)saved["second"];
            Assert.True((bool)saved["first"]);
            // A second save with the same name and no ID is refused.
            Assert.False((bool)Screen("hwgqueuemonitoring", "save", "data", new JObject { ["C1"] = name, ["Content"] = "{}" }.ToString())["first"]);

            // getprinttemplatebyid returns the content as XML built from the JSON. Here width
            // becomes an attribute of element, and the one object in items becomes an item element
            // with text as its attribute.
            Assert.Equal("<element width=\"80\"><item text=\"No.\" /></element>", (string)Screen("hwgqueuemonitoring", "getprinttemplatebyid", "id", id)["second"]["content"]);
            // getjsonbyid gives back JSON that deep-compares equal to the layout that was saved.
            Assert.True(JToken.DeepEquals(layout, JObject.Parse((string)Screen("hwgqueuemonitoring", "getjsonbyid", "id", id)["second"]["content"])));

            // enabled makes this template the one with n1 1, and every other template reads 0.
            // Called without an id, enabled fails.
            Assert.True((bool)Screen("hwgqueuemonitoring", "enabled", "id", id)["first"]);
            Assert.False((bool)Screen("hwgqueuemonitoring", "enabled")["first"]);
            JToken[] all = Screen("hwgqueuemonitoring", "findallsimple")["second"].ToArray();
            Assert.Equal(1, (int)all.Single(t => (string)t["id"] == id)["n1"]);
            Assert.All(all.Where(t => (string)t["id"] != id), t => Assert.Equal(0, (int)t["n1"]));
            // Saving with an ID updates the template in place, so its own name is not a duplicate,
            // and a rename also works; n1 stays 1 after both.
            Assert.True((bool)Screen("hwgqueuemonitoring", "save", "data", new JObject { ["ID"] = id, ["C1"] = name, ["Content"] = layout.ToString() }.ToString())["first"]);
            Assert.True((bool)Screen("hwgqueuemonitoring", "save", "data", new JObject { ["ID"] = id, ["C1"] = name + "b", ["Content"] = layout.ToString() }.ToString())["first"]);
            Assert.Equal(1, (int)Screen("hwgqueuemonitoring", "findallsimple")["second"].Single(t => (string)t["id"] == id)["n1"]);

            // delete takes the ids as a JSON array.
            Assert.True((bool)Screen("hwgqueuemonitoring", "delete", "ids", new JArray(id).ToString())["first"]);
            Assert.DoesNotContain(Screen("hwgqueuemonitoring", "findallsimple")["second"], t => (string)t["id"] == id);
        }

        [Fact]
        public void Ward_ShowsItsPatients_AndPushesAMedicalCallToItsTerminals()
        {
            string ward = Unique("W"), device = Unique("DEV");
            Room(ward, Unique("R"), device, "5");
            // Inserted straight into the table as the HIS writes it, with bed number 7.
            Sql("insert into `hwg_wardpati` (`InPatientNo`, `DepartmentID`, `PatientName`, `Sex`, `Age`, `AdmissDate`, `BedRoomNo`, `BedNo`) values (@p0, @p1, 'Ward Patient', 'F', '61', '2026-01-02', '301', '7')", Unique("I"), ward);
            JToken pati = Screen("ward", "wardPatiInfo", "DeviceId", device)["wardPatiList"].Single();
            Assert.Equal("Ward Patient", (string)pati["patientName"]);
            Assert.Equal("7", (string)pati["bedNo"]);

            using (var media = new MediaServiceEndpoint(device))
            using (var web = new WebClientSession())
            {
                // The push answers with the literal JSON text shown and makes an outbound call to
                // the listener.
                Assert.Equal("{\"Result\": 0}", web.Text("sw.aspx", "responderID", "ward", "action", "PushMedicalCallMsg", "WardNo", ward, "MsgType", "1", "DeviceNo", "B7", "CallTime", "10:00", "DeviceDes", "Bed 7"));
                XNamespace ns = "http://mediaservice.example/";
                // Single fails unless exactly one request arrived; the call's fields are read as
                // elements in the service's namespace.
                XElement call = XDocument.Parse(media.Requests.Single()).Descendants(ns + "SendExchangeQueueType").Single();
                Assert.Equal(device, (string)call.Element(ns + "deviceId"));
                // viewtype is "6", and data is JSON whose deviceDes carries the DeviceDes sent
                // with the push.
                Assert.Equal("6", (string)call.Element(ns + "viewtype"));
                Assert.Equal("Bed 7", (string)JObject.Parse((string)call.Element(ns + "data"))["deviceDes"]);
            }
        }

        [Fact]
        public void WardInformationScreen_ShowsTheWardsItems()
        {
            string ward = Unique("W"), device = Unique("DEV");
            Room(ward, Unique("R"), device, "5");
            // Two info rows go in with sort keys 2 and 1, and the screen lists them by that key,
            // so Beds comes first.
            Sql("insert into `hwg_wardinfo` values (uuid(), @p0, 'Head nurse', 'Nurse Li', 2), (uuid(), @p0, 'Beds', '40', 1)", ward);
            JToken items = Screen("wardInfo", "styleA", "DeviceId", device)["wardInfoList"];
            Assert.Equal(new[] { "Beds", "Head nurse" }, Names(items, "wardInfoName"));
            // The second item is the row with key 2.
            Assert.Equal("Nurse Li", (string)items[1]["wardInfoValue"]);
        }

        [Fact]
        public void HisBaseDataAndInterfaces_WorkThroughTheirServices()
        {
            string dept = Unique("D"), room = Unique("R"), device = Unique("DEV"), doctor = Unique("E"), pati = Unique("P"), other = Unique("P");
            Room(dept, room, device);
            // ThirdBaseService takes the roots named e and d here. The department import renames
            // the existing department, as the SQL check below shows.
            Assert.Equal("00", (string)Hwg("ThirdBaseService", "Employee", "xmlEmployee", "<e><Employee code=\"" + doctor + "\" name=\"Dr Base\" departmentCode=\"" + dept + "\"/></e>")["code"]);
            Assert.Equal("00", (string)Hwg("ThirdBaseService", "Department", "xmlDepartment", "<d><Department code=\"" + dept + "\" name=\"Renamed\"/></d>")["code"]);
            // Operations imported as XML or as JSON each answer in data with the number imported:
            // one.
            Assert.Equal(1, (int)Hwg("BaseService", "Operation_xml", "Operation_xml", "<ops><op code=\"" + Unique("O") + "\" departmentCode=\"" + dept + "\" patiName=\"Op\" roomName=\"OR1\" operTime=\"09:00\" state=\"ready\"/></ops>")["data"]);
            Assert.Equal(1, (int)Hwg("BaseService", "Operation_json", "Operation_json", new JArray(new JObject { ["code"] = Unique("O"), ["departmentCode"] = dept, ["patiName"] = "Op2" }).ToString())["data"]);
            Assert.Equal("Renamed", (string)Sql("select `DepartmentName` from `hwg_department` where `DepartmentID` = @p0", dept));
            Assert.Equal("00", (string)Hwg("ThirdBaseService", "Hospital", "xmlDepartment", "<h><Hospital code=\"" + Unique("H") + "\" name=\"Main\"/></h>")["code"]);

            // A patient registered by the HIS waits once checked in (by WeChat, or at a face terminal).
            Hwg("ThirdBaseService", "GetMedicalTechnologyQueue", "callJsonStr", new JArray(
                new JObject { ["PatiInfoID"] = pati, ["PatiInfoName"] = "Tech", ["DepartmentCode"] = dept, ["StateID"] = "0" },
                new JObject { ["PatiInfoID"] = other, ["PatiInfoName"] = "Face", ["DepartmentCode"] = dept, ["StateID"] = "0" }).ToString());
            // CheckIn answers 1 and puts pati in the waiting queue first.
            Assert.Equal(1, (int)Hwg("HWGCallService", "CheckIn", "PatiInfoID", pati, "DepartmentID", dept, "SerialNumber", "1")["data"]);
            // The face service runs the check-in named by ClassName and MethodName for the other
            // patient.
            Assert.Equal("00", (string)Hwg("FaceService", "DoFaceMethod", "ClassName", "NORTATRO.HWG.Face.BLL.FaceCheckInBLL", "MethodName", "CheckIn", "jsonStr", new JObject { ["PatiInfoID"] = other }.ToString())["code"]);
            JToken mine = Hwg("HWGCallService", "GetQueueByPatiInfoidAndPatiInfoName", "JsonStr", new JObject { ["PatiInfoID"] = other }.ToString())["data"].Single();
            // Checked in second, other has one patient waiting before it.
            Assert.Equal(1, (int)mine["WaitingBefore"]);

            // The doctor logs in and calls at once; the medical technology queue calls its first patient.
            JObject called = Hwg("HWGCallService", "DoCallBing", "callJsonStr", new JObject { ["RoomID"] = room, ["DoctorID"] = doctor }.ToString());
            Assert.Equal(pati, (string)called["data"]["PatiInfoID"]);
            using (var web = new WebClientSession())
            {
                // The room's terminal now shows the logged-in doctor.
                Assert.Equal("Dr Base", (string)JArray.Parse(web.Text("sw.aspx", "responderID", "Clinic", "action", "ClinicRoomLogin", "DeviceId", device)).Single()["doctorName"]);
            }
            // The next medical technology call takes other.
            Assert.Equal(other, (string)Hwg("ThirdCallService", "MedicalTechnologyCall", "callJsonStr", new JObject { ["RoomID"] = room }.ToString())["data"]["PatiInfoID"]);

            // DoHwgMethod runs the named method with the JSON string, and the department's queue
            // then lists only Face.
            Assert.Equal(new[] { "Face" }, Hwg("HWGService", "DoHwgMethod", "ClassName", "NORTATRO.HWG.Server.BLL.CommonBLL.QueueDataInterfaceBLL", "MethodName", "GetQueue", "jsonStr", new JObject { ["DepartmentCode"] = dept }.ToString())["data"].Select(q => (string)q["PatiInfoName"]).ToArray());
            // With HelpStr "E", the typed queue for the department is empty.
            Assert.Empty(Hwg("HWGService", "DoHwgMethodAndHelpStr", "ClassName", "NORTATRO.HWG.Server.BLL.CommonBLL.QueueDataInterfaceBLL", "MethodName", "GetQueueOfType", "jsonStr", new JObject { ["DepartmentCode"] = dept }.ToString(), "HelpStr", "E")["data"]);
            Assert.Contains(Hwg("HWGService", "DoHwgMethodNoParam", "ClassName", "NORTATRO.HWG.Server.BLL.CommonBLL.QueueDataInterfaceBLL", "MethodName", "GetDepartments")["data"], d => (string)d["DepartmentID"] == dept);
            Assert.Equal("Hello World", Service("FaceIntfService", "HelloWorld"));
        }

        [Fact]
        public void CallingTerminal_ReachesTheServiceBySoap()
        {
            string dept = Unique("D"), room = Unique("R");
            Room(dept, room, Unique("DEV"));
            // A raw SOAP 1.1 envelope, as a calling terminal sends it, with the JSON embedded as
            // the text of callJsonStr.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<DoCall xmlns=\"http://tempuri.org/\"><callJsonStr>" + new JObject { ["Action"] = "call", ["RoomID"] = room } + "</callJsonStr></DoCall></soap:Body></soap:Envelope>";
            var content = new StringContent(envelope, Encoding.UTF8, "text/xml");
            // ASMX picks the SOAP 1.1 method from the SOAPAction header, which holds the quoted
            // namespace plus the method name.
            content.Headers.Add("SOAPAction", "\"http://tempuri.org/DoCall\"");
            using (var web = new WebClientSession())
            {
                // The answer is the text of DoCallResult in that namespace, which is itself a JSON
                // reply.
                string answer = XDocument.Parse(web.Post("Services/ThirdCallService.asmx", content)).Descendants(XName.Get("DoCallResult", "http://tempuri.org/")).Single().Value;
                JObject reply = JObject.Parse(answer);
                // The new room has nobody waiting, so the call answers code "01" with this
                // message.
                Assert.Equal("01", (string)reply["code"]);
                Assert.Equal("no patient waiting", (string)reply["message"]);
            }
        }

        [Fact]
        public void DoctorsPicture_UploadedBySoap_IsDownloaded()
        {
            string doctor = Unique("E");
            byte[] picture = Encoding.ASCII.GetBytes("picture of " + doctor);
            // The picture goes base64 in fs, with the doctor id plus ".jpg" as the file key.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><UploadFile xmlns=\"http://tempuri.org/\"><fs>"
                + Convert.ToBase64String(picture) + "</fs><folderName></folderName><uploadFolder>/opt/resources/picture/</uploadFolder><fileKey>" + doctor + ".jpg</fileKey><fileValue></fileValue></UploadFile></soap:Body></soap:Envelope>";
            var content = new StringContent(envelope, Encoding.UTF8, "text/xml");
            content.Headers.Add("SOAPAction", "\"http://tempuri.org/UploadFile\"");
            using (var web = new WebClientSession())
            {
                Assert.Contains("<UploadFileResult>true</UploadFileResult>", web.Post("Services/HWGService.asmx", content));
            }
            // DownloadFile finds the picture by doctor id and returns it as base64, and the bytes
            // must match the upload.
            Assert.Equal(picture, Convert.FromBase64String(Service("HWGService", "DownloadFile", "doctorID", doctor)));
        }

        [Fact]
        public void UnknownDepartmentCode_IsRefusedAndNothingIsQueued()
        {
            string pati = Unique("P");
            // An employee whose department code matches no department is refused with code "01"
            // and a message naming the code.
            JObject employee = Hwg("BaseService", "Employee", "xmlEmployee", "<e><Employee code=\"" + Unique("E") + "\" name=\"Nobody\" departmentCode=\"no-such-dept\"/></e>");
            Assert.Equal("01", (string)employee["code"]);
            Assert.Equal("unknown department code: no-such-dept", (string)employee["message"]);
            // A queue entry for an unknown department is refused as well, and no hwg_queue row is
            // written for the patient.
            JObject queue = JObject.Parse(Queue("ThirdBaseService", "GetQueue", "no-such-dept", null, pati));
            Assert.Equal("01", (string)queue["code"]);
            // Convert.ToInt64 accepts the count whatever integer type the driver returns.
            Assert.Equal(0L, Convert.ToInt64(Sql("select count(1) from `hwg_queue` where `PatiInfoID` = @p0", pati)));
            // CheckIn with an empty department fails with "01".
            Assert.Equal("01", (string)Hwg("HWGCallService", "CheckIn", "PatiInfoID", pati, "DepartmentID", "", "SerialNumber", "1")["code"]);
        }
    }
}
