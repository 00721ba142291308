/*
 * Exercises the bedside terminal API the way a terminal calls it. Each test first seeds a ward
 * through AddBedTerminal and direct SQL. It then sends sw.aspx requests with no login, identifying
 * the caller only by the DeviceId field, and checks the JSON envelope that comes back. Seeding
 * goes through the shared Sql and Scalar helpers, which each open their own connection, so the
 * rows exist before the HTTP request reads them. Device opens a new session per request, so no
 * cookie carries from one call to the next. Some tests then log in as administrator to confirm
 * that what a terminal reported shows up in the admin views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using ThriftCommon.ThriftCase;
using Xunit;
using static RendaDex.Media.Tests.WardMediaTests;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The bedside terminals' API (sw.aspx without a session, as a terminal calls it): what a
    /// terminal bound to a ward's bed reads of its ward, and what it reports back.
    /// </summary>
    public class WardMediaDeviceTests
    {
        /// <summary>
        /// A ward (AddWard: a department, beds "Bed 1" taken and "Bed 2") with a room holding both
        /// beds, a terminal bound to "Bed 1" that calls a host terminal; answers the ward's code,
        /// the department's code, the terminal's device id, the host's device id, the patient's
        /// hospital number and the room's name.
        /// </summary>
        private static string[] AddBedTerminal(string name)
        {
            // AddWard supplies ward[0], the ward code, and ward[1], the department code. Its
            // spare-bed id in ward[2] is not used here.
            string[] ward = AddWard(name);
            // tv and host are player row ids, kept apart from the device ids below. Requests carry
            // device ids, while reference rows point at player ids.
            string room = Unique("R"), roomId = Guid.NewGuid().ToString(), tv = Guid.NewGuid().ToString(), host = Guid.NewGuid().ToString();
            string device = Unique("MAC"), hostDevice = Unique("HOST");
            // Only the room name varies between runs. OrderNo and CallNumber are fixed because no
            // test reads them back by value.
            Sql("insert into wmwardroom (Id, WardCode, Room, OrderNo, CallNumber) values (@p0, @p1, @p2, '1', '801')", roomId, ward[0], room);
            // Every bed of the ward is moved into the one room. This is what makes getRoomMacs
            // answer a single room and getBedInpatients find Bed 1 by this room's name.
            Sql("update wmwardbed set RoomId = @p0 where WardCode = @p1", roomId, ward[0]);
            Sql("insert into player (Id, Name, DeviceId) values (@p0, 'Bed tv', @p1), (@p2, 'Nurse desk', @p3)", tv, device, host, hostDevice);
            // insert...select fills BedId with the id of "Bed 1", the bed AddWard gave to its
            // inpatient. If no bed matched, no row would be inserted and the terminal would be
            // bound to nothing. HostId names the nurse-desk player, which getDevicesToCall answers
            // for this terminal.
            Sql("insert into wmtvwardref (Id, PlayerId, WardCode, RoomId, BedId, HostId, CallNumber) select @p0, @p1, @p2, @p3, Id, @p4, '8011' from wmwardbed where WardCode = @p2 and Bed = 'Bed 1'",
                Guid.NewGuid().ToString(), tv, ward[0], roomId, host);
            // The host gets a ward and room reference but no BedId. It therefore belongs to the
            // ward without occupying a bed, and it is the device getRoomMacs reports for the room.
            Sql("insert into wmtvwardref (Id, PlayerId, WardCode, RoomId) values (@p0, @p1, @p2, @p3)", Guid.NewGuid().ToString(), host, ward[0], roomId);
            // Joins through the bed so that only this ward's patient matches. AddWard put exactly
            // one inpatient in the ward, so the scalar is that patient's hospital number.
            string patient = (string)Scalar("select i.inHospitalId from wminpatient i join wmwardbed b on b.Id = i.BedId where b.WardCode = @p0", ward[0]);
            // Gives the patient and doctor fixed names, so tests that read patient details have
            // known text to compare.
            Sql("update wminpatient set patientName = 'Li Lei', doctorName = 'Dr Wang' where inHospitalId = @p0", patient);
            // The index order is relied on by every test: 0 ward code, 1 department code, 2 bed
            // terminal device id, 3 host device id, 4 hospital number, 5 room name.
            return new[] { ward[0], ward[1], device, hostDevice, patient, room };
        }

        /// <summary>
        /// Sends one responder action anonymously, as a terminal would. The fields are name/value
        /// pairs that Call appends after responderID and action.
        /// </summary>
        private static JObject Device(string responder, string action, params string[] fields)
        {
            // The session is disposed right after its single request, so each Device call starts
            // with no cookies and no login.
            using (var terminal = new WebClientSession())
                return Call(terminal, responder, action, fields);
        }

        /// <summary>
        /// The prefix the server puts before stored relative paths. Tests build expected image,
        /// picture and resource URLs as this prefix plus the stored path.
        /// </summary>
        private const string Site = "http://10.77.0.2:6101";

        [Fact]
        public void Doctors_OfTheTerminalsWardsDepartments_ArePagedAndDetailed_WithPictureAddresses()
        {
            string[] t = AddBedTerminal("Doctors");
            string first = Unique("doc"), second = Unique("doc");
            // Dr A has a full Path, but Dr B has an empty Path and only a PictureName. Both still
            // come back with an imgUrl under the doctor picture folder, so for Dr B the address is
            // built from PictureName.
            Sql("insert into wmdoctorinfo (Id, DoctorName, Path, PictureName, DoctorCode, DeptCode, WardCode, DoctorTitle, OrderNo) values (@p0, 'Dr A', '/wardmedia/doctor/picture/a.png', 'a.png', @p1, @p2, @p3, 'Chief', '1'), "
                + "(@p4, 'Dr B', '', 'b.png', @p5, @p2, @p3, 'Resident', '2')", Guid.NewGuid().ToString(), first, t[1], t[0], Guid.NewGuid().ToString(), second);

            // The department reaches the terminal through its ward, by way of the ward-department
            // link AddWard inserted.
            Assert.Equal(new[] { t[1] }, Device("WardMediaDoctorInfo", "getDeptList", "DeviceId", t[2])["second"]["deptList"].Select(d => (string)d["deptCode"]));
            // With pageSize 1, page 2 holds the second of the two doctors by OrderNo ('1' then
            // '2'). The total still counts both.
            JObject page = (JObject)Device("WardMediaDoctorInfo", "getDoctorList", "DeviceId", t[2], "deptId", t[1], "curPage", "2", "pageSize", "1")["second"];
            Assert.Equal(2, (int)page["total"]);
            JToken doctor = page["doctorInfoList"].Single();
            Assert.Equal(second, (string)doctor["doctorCode"]);
            // deptName is the department name AddWard stored: the ward name plus " dept", here
            // "Doctors dept".
            Assert.Equal("Doctors dept", (string)doctor["deptName"]);
            Assert.Equal(Site + "/wardmedia/doctor/picture/b.png", (string)doctor["imgUrl"]);

            JToken detail = Device("WardMediaDoctorInfo", "getDoctor", "DeviceId", t[2], "doctorCode", first, "deptId", t[1])["second"]["doctorInfo"];
            Assert.Equal("Dr A", (string)detail["doctorName"]);
            Assert.Equal(Site + "/wardmedia/doctor/picture/a.png", (string)detail["imgUrl"]);
            // A device id that no ward reference knows still gets an answer, with an empty
            // department list.
            Assert.Empty((JArray)Device("WardMediaDoctorInfo", "getDeptList", "DeviceId", Unique("unknown"))["second"]["deptList"]);
        }

        [Fact]
        public void HospitalInfo_TheWardsGroupCategoriesWithSubCategories_AndTheirItems()
        {
            string[] t = AddBedTerminal("Info");
            string top = Guid.NewGuid().ToString(), sub = Guid.NewGuid().ToString(), group = Guid.NewGuid().ToString(), resource = Guid.NewGuid().ToString();
            // 'Guide' is a top category because its ParentId is empty. 'Floors' names Guide as its
            // parent. Both are enabled and belong to the terminal's ward.
            Sql("insert into wmhospitalinfocate (Id, Name, ParentId, Belong, WardCode, Category, Enable) values (@p0, 'Guide', '', '1', @p2, '2', '1'), (@p1, 'Floors', @p0, '1', @p2, '2', '1')", top, sub, t[0]);
            Sql("insert into wmhospitalinfogroup (Id, Name, IsDefault, WardCode, Belong) values (@p0, @p1, '0', @p2, '1')", group, Unique("hg"), t[0]);
            // The group holds only the top category. The sub-category reaches the terminal nested
            // inside its parent, not as a separate entry.
            Sql("insert into wmhospitalinfogroupref (Id, GroupId, CategoryId, OrderNo) values (@p0, @p1, @p2, 1)", Guid.NewGuid().ToString(), group, top);
            // The resource table's key column is spelled RescourceId. The resource's Category 2
            // comes back as the item's category.
            Sql("insert into wmresource (RescourceId, Name, Path, Category) values (@p0, 'hall.png', '/wardmedia/picture/hall.png', 2)", resource);
            Sql("insert into wmhospitalinfo (Id, Name, CategoryId, ResourceId, Remark, OrderNo) values (@p0, 'Hall', @p1, @p2, 'ground floor', '1')", Guid.NewGuid().ToString(), top, resource);

            // Single() asserts that exactly one category sits at the first level: the sub-category
            // must not appear beside its parent.
            JToken cate = Device("WardMediaHospital", "getHospitalInfoCateList", "DeviceId", t[2])["second"]["infoCateList"].Single();
            Assert.Equal(top, (string)cate["cateId"]);
            Assert.Equal("Floors", (string)cate["infoCateList"].Single()["name"]);
            JToken item = Device("WardMediaHospital", "getHospitalInfoItemList", "DeviceId", t[2], "cateId", top)["second"]["infoItemList"].Single();
            Assert.Equal("Hall", (string)item["infoName"]);
            // The resource's stored relative path is answered with the site prefix in front.
            Assert.Equal(Site + "/wardmedia/picture/hall.png", (string)item["resourcePath"]);
            Assert.Equal(2, (int)item["category"]);
        }

        [Fact]
        public void Inpatients_RoomsAndBedsOfTheTerminalsWard_ByBedRoomAndHospitalNumber()
        {
            string[] t = AddBedTerminal("Patients");
            // The host device is the room's entry, because it is the ward reference in the room
            // that has no bed. totalCount counts rooms, here 1.
            JObject rooms = (JObject)Device("WardMediaInpatient", "getRoomMacs", "DeviceId", t[2], "start", "0", "limit", "10")["second"];
            Assert.Equal(1, (int)rooms["totalCount"]);
            Assert.Equal(t[3], (string)rooms["roomMacs"].Single()["deviceId"]);

            // Both beds of the ward come back in their OrderNo order, including Bed 2, which has
            // no terminal and no patient.
            JArray beds = (JArray)Device("WardMediaInpatient", "getBedMacs", "DeviceId", t[2], "start", "0", "limit", "10")["second"]["bedMacs"];
            Assert.Equal(new[] { "Bed 1", "Bed 2" }, beds.Select(b => (string)b["bed"]));
            // beds[0] is Bed 1, which carries both the bed terminal's device id and AddWard's
            // inpatient.
            Assert.Equal(t[2], (string)beds[0]["deviceId"]);
            Assert.Equal(t[4], (string)beds[0]["inpatient"]["inHospitalId"]);

            // Looks the patient up by room name and bed name rather than by hospital number.
            JToken bed = Device("WardMediaInpatient", "getBedInpatients", "DeviceId", t[2], "room", t[5], "bed", "Bed 1")["second"]["bedMacs"].Single();
            Assert.Equal("Li Lei", (string)bed["inpatient"]["patientName"]);
            Assert.Equal(t[4], (string)Device("WardMediaInpatient", "getInpatientsBy", "DeviceId", t[2], "wardCode", t[0], "room", t[5], "bed", "Bed 1")["second"]["inpatients"].Single()["inHospitalId"]);
            // Bed 2 has no inpatient, so the query answers an empty list.
            Assert.Empty((JArray)Device("WardMediaInpatient", "getInpatientsBy", "DeviceId", t[2], "bed", "Bed 2")["second"]["inpatients"]);
            JToken patient = Device("WardMediaInpatient", "getInpatientByInHospitalId", "DeviceId", t[2], "inHospitalId", t[4])["second"]["inpatient"];
            // wardName is the name given to AddBedTerminal, which AddWard stored as the ward's
            // name.
            Assert.Equal("Patients", (string)patient["wardName"]);
            Assert.Equal("Bed 1", (string)patient["bed"]);
        }

        [Fact]
        public void LiveChannels_OfTheWardsGroup_WithTheirStreamAddresses()
        {
            string[] t = AddBedTerminal("Live");
            string server = Guid.NewGuid().ToString(), channel = Guid.NewGuid().ToString(), cate = Guid.NewGuid().ToString(), group = Guid.NewGuid().ToString();
            // The streaming server's protocol, Ip, Port and PublishPath, together with the
            // channel's Path, make up the channel URL asserted below. The order is protocol "://"
            // Ip ":" Port, then PublishPath, then Path.
            Sql("insert into wmchannelserver (Id, Name, Ip, Port, PublishPath, Type, Protocol, Enable) values (@p0, 'srv', '10.77.0.2', '1935', '/live/', '1', 'rtmp', '1')", server);
            Sql("insert into wmchannelcategory (Id, Name, OrderNo) values (@p0, 'News', '3')", cate);
            Sql("insert into wmchannel (Id, ChannelName, ChannelCateId, ServerId, Enable, Path) values (@p0, 'CCTV', @p1, @p2, '1', 'cctv1')", channel, cate, server);
            // The channel reaches the terminal only through this group of its ward and the
            // group-channel link row below it.
            Sql("insert into wmchannelgroup (Id, Name, Belong, WardCode, IsDefault) values (@p0, @p1, '1', @p2, '0')", group, Unique("cg"), t[0]);
            Sql("insert into wmchannelgroupref (Id, GroupId, ChannelId, OrderNo) values (@p0, @p1, @p2, 1)", Guid.NewGuid().ToString(), group, channel);

            JToken listed = Device("WardMediaLive", "getChannelList", "DeviceId", t[2])["second"]["channelList"].Single();
            // cateName is taken from the channel's category row.
            Assert.Equal("News", (string)listed["cateName"]);
            Assert.Equal("rtmp://10.77.0.2:1935/live/cctv1", (string)listed["channelUrl"]);
            // getChannelUrl looks the channel up by its id and answers the channel record.
            Assert.Equal("CCTV", (string)Device("WardMediaLive", "getChannelUrl", "DeviceId", t[2], "ChannelId", channel)["second"]["channel"]["channelName"]);
        }

        [Fact]
        public void Modules_OfTheGroupBoundToTheTerminal_InTheGroupsOrder()
        {
            string[] t = AddBedTerminal("Modules");
            string group = Guid.NewGuid().ToString();
            Sql("insert into wmtvmodulegroup (Id, Name, IsDefault) values (@p0, @p1, '0')", group, Unique("mg"));
            // Module ids are given as stored ids. The terminal sees module codes without the
            // prefix ('vod', 'live'), in the link rows' OrderNo order.
            Sql("insert into wmtvmodulegroupref (Id, GroupId, ModuleId, OrderNo) values (@p0, @p1, 'wmtvmodule-vod', 1), (@p2, @p1, 'wmtvmodule-live', 2)", Guid.NewGuid().ToString(), group, Guid.NewGuid().ToString());
            // Binds the group to the bed terminal's player row, which it finds from the device id.
            Sql("insert into wmtvmodulegrouptv (Id, GroupId, TelevisionId) select @p0, @p1, Id from player where DeviceId = @p2", Guid.NewGuid().ToString(), group, t[2]);
            // A group bound directly to the terminal decides its module list.
            Assert.Equal(new[] { "vod", "live" }, Device("WardMediaModule", "getModuleList", "DeviceId", t[2])["second"]["moduleList"].Select(m => (string)m["moduleCode"]));

            // The ward's other terminal, with no group of its own, gets the ward's group before a default group bound to another device.
            string ward = Guid.NewGuid().ToString();
            // Making the bound group the default lets the next assertion show that a ward's own
            // group ranks above a default group.
            Sql("update wmtvmodulegroup set IsDefault = '1' where Id = @p0", group);
            // The ward's own group has no bound terminal and offers only 'live'.
            Sql("insert into wmtvmodulegroup (Id, Name, IsDefault, WardCode) values (@p0, @p1, '0', @p2)", ward, Unique("mg"), t[0]);
            Sql("insert into wmtvmodulegroupref (Id, GroupId, ModuleId, OrderNo) values (@p0, @p1, 'wmtvmodule-live', 1)", Guid.NewGuid().ToString(), ward);
            // t[3], the host, has no group bound to it, so it receives the ward's group.
            Assert.Equal(new[] { "live" }, Device("WardMediaModule", "getModuleList", "DeviceId", t[3])["second"]["moduleList"].Select(m => (string)m["moduleCode"]));

            // A group of the same ward bound to another terminal comes after the ward's unbound one.
            Sql("update wmtvmodulegroup set IsDefault = '0', WardCode = @p1 where Id = @p0", group, t[0]);
            // The first group now belongs to the same ward, is no longer default, and is still
            // bound to t[2]. The host still receives the unbound ward group's single module.
            Assert.Equal(new[] { "live" }, Device("WardMediaModule", "getModuleList", "DeviceId", t[3])["second"]["moduleList"].Select(m => (string)m["moduleCode"]));
        }

        [Fact]
        public void Monitors_OfTheTerminalsWard_NoneForAnUnknownDevice()
        {
            string[] t = AddBedTerminal("Monitors");
            // The monitor belongs to the terminal's ward, so the terminal finds it through its
            // ward reference.
            Sql("insert into wmavcmonitor (Id, WardCode, MonitorName, Address, OrderNo) values (@p0, @p1, 'Corridor', 'rtsp://10.77.0.2/cam1', '1')", Guid.NewGuid().ToString(), t[0]);
            JToken monitor = Device("WardMediaMonitor", "getMonitorsByDeviceId", "DeviceId", t[2])["second"]["monitors"].Single();
            Assert.Equal("rtsp://10.77.0.2/cam1", (string)monitor["address"]);
            // For an unknown device the envelope still reports success in "first", and the monitor
            // list is empty.
            JObject unknown = Device("WardMediaMonitor", "getMonitorsByDeviceId", "DeviceId", Unique("unknown"));
            Assert.True((bool)unknown["first"]);
            Assert.Empty((JArray)unknown["second"]["monitors"]);
        }

        [Fact]
        public void Questionnaire_PublishedOnesAreRead_AnswersCountInTheAdminStatistics_AnUnpublishedOneRefusesThem()
        {
            string[] t = AddBedTerminal("Survey");
            string published = Guid.NewGuid().ToString(), draft = Guid.NewGuid().ToString(), question = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            string good = Guid.NewGuid().ToString(), bad = Guid.NewGuid().ToString(), draftOption = Guid.NewGuid().ToString();
            // The published questionnaire has state 2 and check_state 2, while the draft has 1 and
            // 1. Only the first may be listed or answered.
            Sql("insert into wmquestionaire (questionaireId, name, startWord, state, check_state, CreateTime) values (@p0, @p1, 'Hello', 2, 2, now()), (@p2, @p3, 'Draft', 1, 1, now())", published, Unique("q"), draft, Unique("q"));
            Sql("insert into wmquestion (questionId, questionaireId, question, optionType, OrderNo) values (@p0, @p1, 'Food?', 1, 1), (@p2, @p3, 'Room?', 1, 1)", question, published, other, draft);
            // 'Good' and 'Bad' belong to the published questionnaire's question. draftOption
            // belongs to the draft's question and is used to trigger the refusal.
            Sql("insert into wmquestionoption (Id, questionId, questionOption, OrderNo) values (@p0, @p1, 'Good', 1), (@p2, @p1, 'Bad', 2), (@p3, @p4, 'Fine', 1)", good, question, bad, draftOption, other);

            Assert.Contains(Device("WardMediaQuestionnaire", "getQuestionnaires", "DeviceId", t[2])["second"]["questionnaireList"], q => (string)q["id"] == published);
            Assert.DoesNotContain(Device("WardMediaQuestionnaire", "getQuestionnaires", "DeviceId", t[2])["second"]["questionnaireList"], q => (string)q["id"] == draft);
            JToken read = Device("WardMediaQuestionnaire", "getQuestionnaireDetail", "DeviceId", t[2], "QuestionnaireId", published)["second"]["questionnaire"];
            // Options come back in OrderNo order, so 'Good' comes before 'Bad'.
            Assert.Equal(new[] { "Good", "Bad" }, read["questionList"].Single()["questionOptionList"].Select(o => (string)o["option"]));

            // InterfaceAnswer is a JSON object whose OptionIdList names the chosen options. Here
            // it chooses 'Bad'.
            JObject answered = Device("WardMediaQuestionnaire", "submitQuestionnaireAnswer", "DeviceId", t[2], "InterfaceAnswer", new JObject { ["OptionIdList"] = new JArray(bad) }.ToString());
            Assert.True((bool)answered["flag"]);
            // An option of the unpublished questionnaire is refused: flag is false, and the
            // refusal text is given in "text".
            JObject refused = Device("WardMediaQuestionnaire", "submitQuestionnaireAnswer", "DeviceId", t[2], "InterfaceAnswer", new JObject { ["OptionIdList"] = new JArray(draftOption) }.ToString());
            Assert.False((bool)refused["flag"]);
            Assert.Equal("问卷当前不是发布状态，无法提交答案", (string)refused["text"]);
            // After one accepted answer and one refused answer, the published questionnaire's
            // Count column is 1.
            Assert.Equal(1L, Convert.ToInt64(Scalar("select Count from wmquestionaire where questionaireId = @p0", published)));

            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                // Statistics for today, filtered to the terminal's ward. The single 'Bad' answer
                // from t[2] gives counts 0 for 'Good' and 1 for 'Bad'.
                JToken stats = Call(admin, "QuestionnaireResponder", "statisticsquestionaireinfo", "questionaireinfoId", published, "starttime", today, "endtime", today, "wardcode", t[0])["second"]["questionaireQuestions"][0];
                Assert.Equal(new[] { 0, 1 }, stats["questionOptions"].Select(o => (int)o["number"]));
            }
        }

        [Fact]
        public void Calls_TheTerminalCallsItsHost_ReportsTheCall_AndUploadsItsRecording_WhichTheCallLogLists()
        {
            string[] t = AddBedTerminal("Calls");
            // The bed terminal's callable device is its host, the player named in its ward
            // reference's HostId.
            Assert.Equal(t[3], (string)Device("WardMediaRtcResponder", "getDevicesToCall", "DeviceId", t[2])["second"]["playerInfoList"].Single()["deviceId"]);
            // From the host's side, the bed terminal is listed along with the name of its bed.
            JToken bed = Device("WardMediaRtcResponder", "getDevicesToCall", "DeviceId", t[3])["second"]["playerInfoList"].Single();
            Assert.Equal(t[2], (string)bed["deviceId"]);
            Assert.Equal("Bed 1", (string)bed["bed"]);

            // The serial becomes the recording's file name, and the uploaded file is matched to a
            // call log row by that name.
            string serial = Guid.NewGuid().ToString();
            string recording = Path.Combine(Path.GetTempPath(), serial + ".wav");
            File.WriteAllBytes(recording, new byte[] { 1, 2, 3, 4 });
            using (var terminal = new WebClientSession())
                Assert.StartsWith("{\"first\":true", terminal.Upload("sw.aspx?responderID=WardMediaRecordFile&action=upload", new[] { recording }, "deviceId", t[2]).Replace(" ", "").Replace("\n", "").Replace("\r", ""));
            File.Delete(recording);
            // The upload alone leaves a call log row keyed by the serial, holding the recording's
            // stored path. The call log itself is only sent afterwards.
            string stored = (string)Scalar("select RecordFile from rtccalllog where SerialNo = @p0", serial);
            // Recordings are filed under a folder named for today's date as year/month/day.
            Assert.StartsWith("/callvideo/" + DateTime.Now.ToString("yyyy/MM/dd") + "/", stored);
            // The stored path is relative to the record directory, and the saved file holds
            // exactly the four uploaded bytes.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes("/opt/wmrecord" + stored));

            // The log entry uses the same serial as the recording. The admin listing below shows
            // the recording on this entry, so the log and the upload refer to one call.
            var call = new JObject { ["SerialNo"] = serial, ["FromDevice"] = t[2], ["ToDevice"] = t[3], ["CallType"] = 1, ["CallTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["State"] = 2 };
            JObject uploaded = Device("WardMediaRtcResponder", "uploadRtcCallLog", "DeviceId", t[2], "rtcCallLog", new JArray(call).ToString());
            Assert.True((bool)uploaded["second"]["flag"]);
            // A truncated JSON array fails to parse: both the envelope's "first" and its "flag"
            // come back false.
            JObject broken = Device("WardMediaRtcResponder", "uploadRtcCallLog", "DeviceId", t[2], "rtcCallLog", "[{");
            Assert.False((bool)broken["first"]);
            Assert.False((bool)broken["second"]["flag"]);

            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                // Single() asserts that exactly one call of this ward and type is listed for
                // today.
                JToken listed = Call(admin, "CallLogResponder", "getcalllog", "start", "0", "limit", "10", "wardCode", t[0], "callType", "1", "startDate1", today, "startDate2", today)["second"].Single();
                Assert.Equal(serial, (string)listed["serialNo"]);
                // toName is the host player's name, taken from the device id in ToDevice.
                Assert.Equal("Nurse desk", (string)listed["toName"]);
                Assert.Equal(stored, (string)listed["recordFile"]);
            }
        }

        [Fact]
        public void SystemConfig_IsTheTerminalsWardsItems()
        {
            string[] t = AddBedTerminal("Config");
            // A configuration item belongs to a ward through parentCode, which holds the ward
            // code.
            Sql("insert into wmdictionary (Id, parentCode, dicCode, dicValue) values (@p0, @p1, 'volume', '30')", Guid.NewGuid().ToString(), t[0]);
            JToken item = Device("WardMediaSystemConfig", "getSystemConfig", "DeviceId", t[2])["second"]["systemConfig"].Single();
            Assert.Equal("volume", (string)item["dicCode"]);
            Assert.Equal("30", (string)item["dicValue"]);
        }

        [Fact]
        public void ThirdParty_ThePositioningSystemsAnswerForAPatient_HoldsThePatientsRecord_AnUnknownPatientIsRefused()
        {
            string[] t = AddBedTerminal("Positions");
            // Starts in the test binaries' folder and climbs parent by parent until it reaches the
            // folder holding the web project, so that the site's Web.config can be read.
            DirectoryInfo root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "RendaDex.Media.Web.BehindCode"))) root = root.Parent;
            XDocument config = XDocument.Load(Path.Combine(root.FullName, "RendaDex.Media.Web.BehindCode", "web", "Web.config"));
            // Single() requires exactly one appSettings entry with this key. Its value is the port
            // the site calls for patient positions.
            int port = int.Parse(config.Descendants("add").Single(a => (string)a.Attribute("key") == "ThirdPartyRPCServerPort").Attribute("value").Value);
            // Only the seeded patient's hospital number has a position.
            var positions = new Dictionary<string, JObject> { [t[4]] = new JObject { ["location"] = "Ward 3, corridor" } };
            // The callback answers the position object for a known hospital number and null for
            // any other. A null id is looked up as the empty string. The server is disposed when
            // the block ends.
            using (new InstantServer(port, id => positions.ContainsKey(id ?? "") ? positions[id] : null))
            {
                // This responder takes no action field: the hospital number alone selects the
                // answer.
                string text = new HttpClient().GetStringAsync(Site + "/sw.aspx?responderID=WardMediaThirdPartyResponder&inHospitalId=" + t[4]).Result;
                JObject answer = JObject.Parse(text);
                // The answer combines the position from the third-party call with the patient's
                // record from the database.
                Assert.Equal("Ward 3, corridor", (string)answer["second"]["location"]);
                Assert.Equal("Li Lei", (string)answer["second"]["inpatient"]["patientName"]);

                // An unknown hospital number is refused: "first" is false, and the message is
                // given in "fourth".
                JObject unknown = JObject.Parse(new HttpClient().GetStringAsync(Site + "/sw.aspx?responderID=WardMediaThirdPartyResponder&inHospitalId=" + Unique("H")).Result);
                Assert.False((bool)unknown["first"]);
                Assert.Equal("未查询到相关患者数据", (string)unknown["fourth"]);
            }
        }

        [Fact]
        public void Vod_TheWardsCategories_ReviewedFilmsWithTheirVideosOnTheVideoServer_AndPlayCounts()
        {
            string[] t = AddBedTerminal("Vod");
            string cate = Guid.NewGuid().ToString(), group = Guid.NewGuid().ToString(), film = Guid.NewGuid().ToString(), draft = Guid.NewGuid().ToString(), video = Guid.NewGuid().ToString();
            // A server of type 2 using http. The film's resource path is built from its protocol,
            // Ip and Port in front of the resource's path.
            Sql("insert into wmchannelserver (Id, Name, Ip, Port, Type, Protocol, Enable) values (@p0, 'vod', '10.77.0.2', '8080', '2', 'http', '1')", Guid.NewGuid().ToString());
            Sql("insert into wmvodcate (Id, Name, Belong, WardCode, Enable) values (@p0, 'Health', '1', @p1, '1')", cate, t[0]);
            Sql("insert into wmvodgroup (Id, Name, Belong, WardCode, IsDefault) values (@p0, @p1, '1', @p2, '0')", group, Unique("vg"), t[0]);
            Sql("insert into wmvodgroupref (Id, GroupId, VodCateId, OrderNo) values (@p0, @p1, @p2, 1)", Guid.NewGuid().ToString(), group, cate);
            Sql("insert into wmresource (RescourceId, Name, Path, Category, Duration) values (@p0, 'film.mp4', '/wardmedia/video/film.mp4', 1, 61.5)", video);
            // Both films share the category and the video. Only 'Walking', with CheckState '2',
            // counts as reviewed. 'Unreviewed', with '1', is left out of the list.
            Sql("insert into wmfilm (Id, VodCateId, FilmName, FilmRescourceId, Director, Enable, CheckState, OrderNo) values (@p0, @p1, 'Walking', @p2, 'D', '1', '2', '1'), (@p3, @p1, 'Unreviewed', @p2, 'D', '1', '1', '2')", film, cate, video, draft);
            // The film-to-video link is what fills the film's resourcePaths.
            Sql("insert into wmfilmvideoref (Id, FilmId, FilmResourceId, OrderNo) values (@p0, @p1, @p2, '0')", Guid.NewGuid().ToString(), film, video);

            Assert.Equal(cate, (string)Device("WardMediaVod", "getVodCateList", "DeviceId", t[2])["second"]["vodCateList"].Single()["vodCateId"]);
            // total counts listed films, so it is 1 even though the category holds two.
            JObject films = (JObject)Device("WardMediaVod", "getFilmList", "DeviceId", t[2], "VodCateId", cate, "curPage", "1", "pageSize", "10")["second"];
            Assert.Equal(1, (int)films["total"]);
            Assert.Equal("Walking", (string)films["filmList"].Single()["filmName"]);

            // submitPlayCount answers flag at the top level of the envelope, not under "second".
            Assert.True((bool)Device("WardMediaVod", "submitPlayCount", "DeviceId", t[2], "FilmId", film, "VideoId", video)["flag"]);
            JToken info = Device("WardMediaVod", "getFilmInfo", "DeviceId", t[2], "FilmId", film)["second"]["film"];
            Assert.Equal("http://10.77.0.2:8080/wardmedia/video/film.mp4", (string)info["resourcePaths"].Single());
            // One submitted play gives playCount "1".
            Assert.Equal("1", (string)info["playCount"]);
            // The resource Duration of 61.5 comes back as 61, with the fraction dropped.
            Assert.Equal(61L, (long)info["duration"]);
        }
    }
}
