/*
 * Drives the ward media administration site through logged-in sessions and checks what each admin
 * action stores and answers. Fixtures are written straight into the database with Sql, and single
 * values are read back with Scalar. Both bind their values by position as @p0, @p1 and so on, and
 * the device tests also use them. AddWard builds the standard ward that most tests start from.
 * Spreadsheet builders and upload helpers prepare the files for the import and upload actions.
 * Most tests follow the same order: create through the API, read back through a list action, check
 * that a duplicate or invalid request is refused, then delete and confirm the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using RendaDex.DBUtility;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// Ward media administration through the site: ward pickers and spare beds by the user's ward
    /// rights, ward configuration items and the NTP address, doctors with photos and spreadsheet imports.
    /// </summary>
    public class WardMediaTests
    {
        internal static void Sql(string sql, params object[] values)
        {
            // The connection is created from the configured provider and disposed after the single
            // statement, so statements never share a connection.
            using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbHelper.ConnectionString;
                connection.Open();
                // Parameter names come from each value's position: Sql(sql, "a", "b") binds @p0 to
                // "a" and @p1 to "b".
                DbHelper.ExecuteNonQuery(connection, CommandType.Text, sql, values.Select((v, i) => DbHelper.MakeInParameter("@p" + i, v)).ToArray());
            }
        }

        /// <summary>
        /// A ward with one department and two beds, the first taken by an inpatient; answers
        /// the ward's code, the department's code and the spare bed's id.
        /// </summary>
        internal static string[] AddWard(string name)
        {
            // Codes are made with Unique, and row ids are new GUIDs. The returned codes and ids
            // are what tests look rows up by.
            string ward = Unique("W"), dept = Unique("D"), wardId = Guid.NewGuid().ToString(), deptId = Guid.NewGuid().ToString();
            string taken = Guid.NewGuid().ToString(), spare = Guid.NewGuid().ToString();
            // The ward's name is exactly the given name. Tests compare wardName in answers against
            // it.
            Sql("insert into wmward (Id, WardCode, WardName, OrderNo) values (@p0, @p1, @p2, '1')", wardId, ward, name);
            // The department's name is the ward name plus " dept", so AddWard("Doctors") gives
            // "Doctors dept".
            Sql("insert into wmdept (Id, DeptCode, DeptName, OrderNo) values (@p0, @p1, @p2, '1')", deptId, dept, name + " dept");
            // Links the department to the ward. Department lists that are filtered by ward follow
            // this link.
            Sql("insert into wmwarddeptref (Id, WardId, DeptId) values (@p0, @p1, @p2)", Guid.NewGuid().ToString(), wardId, deptId);
            // Bed 1 gets the id kept in taken and Bed 2 the id kept in spare. OrderNo makes Bed 1
            // list first.
            Sql("insert into wmwardbed (Id, WardCode, Bed, OrderNo) values (@p0, @p1, 'Bed 1', '1'), (@p2, @p1, 'Bed 2', '2')", taken, ward, spare);
            // Puts an inpatient with a fresh hospital number into Bed 1, which leaves Bed 2 as the
            // ward's only spare bed.
            Sql("insert into wminpatient (Id, inHospitalId, WardCode, BedId, InTime) values (@p0, @p1, @p2, @p3, now())", Guid.NewGuid().ToString(), Unique("H"), ward, taken);
            // Index 0 is the ward code, 1 the department code, 2 the spare bed's id.
            return new[] { ward, dept, spare };
        }

        /// <summary>
        /// Sends one responder action through the session. fields are names and values in turn,
        /// appended after responderID and action.
        /// </summary>
        internal static JObject Call(WebClientSession web, string responder, string action, params string[] fields)
        {
            // Call(web, "WmWard", "selectward", "start", "0") posts responderID=WmWard,
            // action=selectward and start=0.
            return web.Json("sw.aspx", new[] { "responderID", responder, "action", action }.Concat(fields).ToArray());
        }

        /// <summary>
        /// A user of the site whose ward rights are the given wards.
        /// </summary>
        private static string AddUserWithWards(WebClientSession admin, params string[] wards)
        {
            // Users are created with at least one group, so a new group is made first. Its id is
            // read from second.id of the answer.
            JObject group = Call(admin, "group", "add", "data", new JObject { ["name"] = Unique("g"), ["parentId"] = "" }.ToString());
            string account = Unique("u");
            // baseInformation is a JSON object, and groupIds, roleIds and wardCodes are JSON
            // arrays. The ward codes given here become the user's ward rights. No roles are
            // assigned.
            Assert.True((bool)Call(admin, "user", "create", "baseInformation", new JObject { ["account"] = account, ["name"] = account, ["password"] = "Abc123!x", ["state"] = "1" }.ToString(),
                "groupIds", new JArray((string)group["second"]["id"]).ToString(), "roleIds", "[]", "wardCodes", new JArray(wards).ToString())["first"]);
            // Answers the account name so the caller can log in with it.
            return account;
        }

        [Fact]
        public void UserCreatedWithTwoWards_SeesJustThoseWards_AndGetWardNamesThem()
        {
            // The third ward is created but not granted. It must not appear in the new user's
            // list.
            string[] first = AddWard("First"), second = AddWard("Second");
            AddWard("Third");
            using (var admin = new WebClientSession())
            using (var user = new WebClientSession())
            {
                Assert.True(admin.Login());
                string account = AddUserWithWards(admin, first[0], second[0]);
                Assert.True(user.Login(account, "Abc123!x"));
                // selectward answers only the wards the logged-in user has rights to. The answer's
                // order is not fixed, so both sides are sorted before comparing.
                JArray wards = (JArray)Call(user, "WmWard", "selectward", "start", "0", "limit", "100")["second"];
                Assert.Equal(new[] { first[0], second[0] }.OrderBy(w => w), wards.Select(w => (string)w["wardCode"]).OrderBy(w => w));

                // Finds the new user's id by filtering the admin's user page on the account name.
                string userId = (string)((JArray)Call(admin, "user", "getpage", "start", "0", "limit", "10", "name", account)["second"]).Single()["id"];
                JArray named = (JArray)Call(admin, "user", "getward", "userId", userId)["second"];
                // getward names the granted wards. Sorting the names gives "First" then "Second".
                Assert.Equal(new[] { "First", "Second" }, named.Select(w => (string)w["wardName"]).OrderBy(n => n));
            }
        }

        [Fact]
        public void WardPickersAndSpareBeds_KeepToTheUsersWardRights()
        {
            string[] mine = AddWard("Mine"), other = AddWard("Other");
            using (var admin = new WebClientSession())
            using (var user = new WebClientSession())
            {
                Assert.True(admin.Login());
                // For the administrator the picker starts with an "all" pseudo entry, then lists
                // every ward, including wards made by other tests.
                JArray all = (JArray)Call(admin, "WmWard", "selectbypermission", "start", "0", "limit", "100000")["second"];
                Assert.Equal("all", (string)all[0]["wardCode"]);
                Assert.Contains(all, w => (string)w["wardCode"] == other[0]);

                // Creates a user whose only ward right is "Mine" and logs in as that user.
                Assert.True(user.Login(AddUserWithWards(admin, mine[0]), "Abc123!x"));
                JArray wards = (JArray)Call(user, "WmWard", "selectward", "start", "0", "limit", "100")["second"];
                Assert.Equal(new[] { mine[0] }, wards.Select(w => (string)w["wardCode"]));
                // Without a ward argument, selectdept answers the departments of every ward the
                // user has rights to.
                Assert.Equal(new[] { mine[1] }, ((JArray)Call(user, "WmWard", "selectdept")["second"]).Select(d => (string)d["deptCode"]));
                Assert.Equal(new[] { mine[1] }, ((JArray)Call(user, "WmWard", "selectdeptbyward", "wardCode", mine[0])["second"]).Select(d => (string)d["deptCode"]));

                // Only Bed 2 is spare, because AddWard put its inpatient in Bed 1.
                JArray beds = (JArray)Call(user, "WmWard", "selectsparebed", "wardCode", mine[0])["second"];
                Assert.Equal(new[] { mine[2] }, beds.Select(b => (string)b["id"]));
                // Both the spare-bed query and the department query for the ungranted ward come
                // back empty rather than failing.
                Assert.Empty((JArray)Call(user, "WmWard", "selectsparebed", "wardCode", other[0])["second"]);
                Assert.Empty((JArray)Call(user, "WmWard", "selectdeptbyward", "wardCode", other[0])["second"]);
            }
        }

        [Fact]
        public void WardConfigurationItems_AreAddedOncePerWard_Modified_Deleted_AndNtpAddressIsTheSetting()
        {
            string ward = AddWard("Config")[0];
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                // parentCode ties the item to the ward. The pair of ward and dicCode must be
                // unique.
                string item = new JObject { ["parentCode"] = ward, ["dicCode"] = "volume", ["dicValue"] = "30" }.ToString();
                using (var anonymous = new WebClientSession())
                    Assert.Equal("sw_no_login", (string)Call(anonymous, "WmSystemConfigResponder", "adddictionarybyward", "data", item)["success"]);
                Assert.True((bool)Call(admin, "WmSystemConfigResponder", "adddictionarybyward", "data", item)["second"]);
                // Adding the same code to the same ward again is refused: "first" is false, and
                // the reason is given in "fourth".
                JObject again = Call(admin, "WmSystemConfigResponder", "adddictionarybyward", "data", item);
                Assert.False((bool)again["first"]);
                Assert.Equal("已存在病区配置项", (string)again["fourth"]);

                // Querying with the ward code as dicCode answers the items whose parentCode is
                // that ward, here exactly the one added.
                JObject added = (JObject)((JArray)Call(admin, "WmSystemConfigResponder", "getdictionarybycode", "dicCode", ward)["second"]).Single();
                Assert.Equal("30", (string)added["dicValue"]);
                // The listed object is sent back to the modify action with only dicValue changed,
                // so its id selects the row to update.
                added["dicValue"] = "45";
                Assert.True((bool)Call(admin, "WmSystemConfigResponder", "modifydictionarybyid", "data", added.ToString())["second"]);
                Assert.Equal("45", (string)Call(admin, "WmSystemConfigResponder", "getdictionarybycode", "dicCode", ward)["second"][0]["dicValue"]);
                // ids is a JSON array of item ids. After the delete, the ward has no items left.
                Assert.True((bool)Call(admin, "WmSystemConfigResponder", "deletedictionarybyward", "ids", new JArray((string)added["id"]).ToString())["first"]);
                Assert.Empty((JArray)Call(admin, "WmSystemConfigResponder", "getdictionarybycode", "dicCode", ward)["second"]);

                // The NTP address is answered from the site's setting, not from the database.
                Assert.Equal("10.77.0.2", (string)Call(admin, "WmSystemConfigResponder", "ntpserverinfo")["second"]["ntp_server_ip"]);
            }
        }

        /// <summary>
        /// A blank 4×4 bitmap encoded as PNG. Tests compare the bytes the server serves with a
        /// fresh call's bytes, so they rely on every call encoding to the same bytes.
        /// </summary>
        private static byte[] Png()
        {
            using (var bitmap = new System.Drawing.Bitmap(4, 4))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The staff import template: its headers, then the rows; a photo anchored in a row's last column.
        /// </summary>
        private static byte[] Template(string[][] rows, int photoRow = -1)
        {
            // Builds the staff import sheet: eight header cells in row 0, then one row per data
            // row starting at row 1.
            var book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("人员");
            string[] headers = { "工号", "姓名", "职称", "人员类型", "科室", "病区", "性别", "简介" };
            IRow head = sheet.CreateRow(0);
            for (int c = 0; c < headers.Length; c++) head.CreateCell(c).SetCellValue(headers[c]);
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < rows[r].Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            // The default photoRow of -1, like 0 for the header row, adds no picture. A photoRow
            // of 1 is the first data row.
            if (photoRow > 0)
            {
                IDrawing drawing = sheet.CreateDrawingPatriarch();
                IClientAnchor anchor = book.GetCreationHelper().CreateClientAnchor();
                // The anchor covers one cell, columns 8 to 9 and rows photoRow to photoRow + 1.
                // With photoRow 1 that is cell I2, just right of the eight filled columns.
                anchor.Col1 = 8; anchor.Row1 = photoRow; anchor.Col2 = 9; anchor.Row2 = photoRow + 1;
                drawing.CreatePicture(anchor, book.AddPicture(Png(), PictureType.PNG));
            }
            using (var stream = new MemoryStream())
            {
                // The workbook is written to memory and its bytes are returned for upload.
                book.Write(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Posts the sheet as the multipart field "file" to the doctor import action and parses the
        /// JSON envelope of the answer.
        /// </summary>
        private static JObject Import(WebClientSession web, byte[] file)
        {
            var content = new MultipartFormDataContent { { new ByteArrayContent(file), "file", "staff.xlsx" } };
            return JObject.Parse(web.Send("sw.aspx?responderID=DoctorInfo&action=addlistdoctor", content).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Doctors_AddedWithAPhoto_OncePerDepartment_AndImportedFromTheTemplate_AreListedAndDeleted()
        {
            string[] ward = AddWard("Doctors");
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                // The photo goes up in the multipart field "Image". The answer's "second" holds
                // the stored relative path.
                var photo = new MultipartFormDataContent { { new ByteArrayContent(Png()), "Image", "face.png" } };
                JObject uploaded = JObject.Parse(admin.Send("sw.aspx?responderID=DoctorInfo&action=uploaddoctorimage", photo).Content.ReadAsStringAsync().Result);
                string photoPath = (string)uploaded["second"];
                Assert.StartsWith("/wardmedia/doctor/picture/", photoPath);
                // The site serves the stored photo back byte for byte.
                Assert.Equal(Png(), new HttpClient().GetByteArrayAsync(WebClientSession.Site + photoPath).Result);

                // HeadImgPath refers to the photo already uploaded. The add action stores that
                // path and does not upload again.
                var doctor = new JObject { ["DoctorName"] = "Dr One", ["DoctorCode"] = Unique("E"), ["DeptCode"] = ward[1], ["WardCode"] = ward[0], ["DoctorType"] = "1", ["HeadImgPath"] = photoPath };
                Assert.True((bool)Call(admin, "DoctorInfo", "adddoctor", "data", doctor.ToString())["first"]);
                // The same doctor code in the same department is refused, with the reason in
                // "fourth".
                JObject twice = Call(admin, "DoctorInfo", "adddoctor", "data", doctor.ToString());
                Assert.False((bool)twice["first"]);
                Assert.Equal("同一个医护人员不允许在同一个科室重复", (string)twice["fourth"]);

                string imported = Unique("E");
                // The second row has no code and is skipped without failing the import. photoRow 1
                // anchors the picture beside the first data row.
                JObject result = Import(admin, Template(new[] {
                    new[] { imported, "Dr Two", "Chief", "2", ward[1], ward[0], "F", "Imported" },
                    new[] { "", "skipped: no code" } }, photoRow: 1));
                // The answer is passed as the assertion message, so a refused import shows the
                // server's reason.
                Assert.True((bool)result["first"], result.ToString());

                JObject page = Call(admin, "DoctorInfo", "getdoctor", "start", "0", "limit", "10", "wardCode", ward[0]);
                // "third" is the total: the doctor added by hand and the one imported. The skipped
                // row is not counted.
                Assert.Equal(2, (int)page["third"]);
                JObject first = (JObject)page["second"].Single(d => (string)d["doctorCode"] == (string)doctor["DoctorCode"]);
                Assert.Equal(photoPath, (string)first["headImgPath"]);
                Assert.Equal("Doctors dept", (string)first["deptName"]);
                JObject second = (JObject)page["second"].Single(d => (string)d["doctorCode"] == imported);
                Assert.Equal("Chief", (string)second["doctorTitle"]);
                // The picture anchored in the sheet is saved as the imported doctor's photo under
                // the doctor picture folder, and the site serves it.
                Assert.StartsWith("/wardmedia/doctor/picture/", (string)second["headImgPath"]);
                Assert.NotEmpty(new HttpClient().GetByteArrayAsync(WebClientSession.Site + (string)second["headImgPath"]).Result);

                // Deletes every doctor listed for the ward. Afterwards the ward's total is 0.
                Assert.True((bool)Call(admin, "DoctorInfo", "deletedoctor", "ids", new JArray(page["second"].Select(d => (string)d["id"])).ToString())["first"]);
                Assert.Equal(0, (int)Call(admin, "DoctorInfo", "getdoctor", "start", "0", "limit", "10", "wardCode", ward[0])["third"]);
            }
        }

        [Fact]
        public void DoctorImport_RefusesTheEmptyTemplate_AMissingColumn_AndAnUnknownWard()
        {
            string[] ward = AddWard("Refused");
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                // The site answers the path of its own blank template. The path is escaped before
                // being appended to the site prefix. Importing the template unfilled is refused as
                // having no staff data.
                string template = (string)Call(admin, "DoctorInfo", "downloadpersonnelimporttemplate")["second"];
                JObject empty = Import(admin, new HttpClient().GetByteArrayAsync(WebClientSession.Site + Uri.EscapeUriString(template)).Result);
                Assert.Equal("上传的文件没有人员数据，请录入数据后上传", (string)empty["fourth"]);

                // A sheet whose only header is the name column is refused because the code column
                // is missing.
                var book = new XSSFWorkbook();
                book.CreateSheet("x").CreateRow(0).CreateCell(0).SetCellValue("姓名");
                var stream = new MemoryStream();
                book.Write(stream);
                // The refusal names the missing column.
                Assert.Equal("工号 列不存在", (string)Import(admin, stream.ToArray())["fourth"]);

                // A row naming a ward code that does not exist is refused, and the message repeats
                // the code.
                JObject unknown = Import(admin, Template(new[] { new[] { Unique("E"), "Dr X", "", "1", ward[1], "NOWARD", "M", "" } }));
                Assert.Equal("病区【NOWARD】不存在,请重新输入", (string)unknown["fourth"]);
            }
        }

        [Fact]
        public void LiveChannels_WithCategoryAndServer_AreGroupedPerWard_OneGroupAWard()
        {
            string ward = AddWard("Live")[0];
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string cat = Unique("cat"), server = Unique("srv"), channel = Unique("ch");
                // Categories are read back by name filter to get their id, since add answers only
                // success.
                Assert.True((bool)Call(admin, "LiveResponder", "addCategory", "data", new JObject { ["Name"] = cat, ["OrderNo"] = "1" }.ToString())["first"]);
                string catId = (string)Call(admin, "LiveResponder", "getAllCategory", "start", "0", "limit", "10", "categoryName", cat)["second"][0]["id"];
                // Asks for the next order number for server type 3. The test expects "1".
                Assert.Equal("1", (string)Call(admin, "LiveResponder", "getMaxOrderNoByServerInfo", "serverType", "3")["second"][0]["orderNo"]);
                Assert.True((bool)Call(admin, "LiveResponder", "addServerInfo", "data", new JObject { ["Name"] = server, ["Ip"] = "10.77.0.2", ["Port"] = "1935", ["Type"] = "1", ["Protocol"] = "rtmp", ["Enable"] = "1" }.ToString())["first"]);
                string serverId = (string)Call(admin, "LiveResponder", "getAllServerInfo", "start", "0", "limit", "10", "serverName", server, "serverType", "1")["second"][0]["id"];
                // A channel refers to its category and server by id. Path is appended to the
                // server's address when a URL is built.
                Assert.True((bool)Call(admin, "LiveResponder", "addChannelInfo", "data", new JObject { ["ChannelName"] = channel, ["ChannelCateId"] = catId, ["ServerId"] = serverId, ["Path"] = "live/" + channel, ["Enable"] = "1" }.ToString())["first"]);
                // The channel list joins in the category's and the server's names.
                JObject added = (JObject)Call(admin, "LiveResponder", "getAllChannelInfo", "start", "0", "limit", "10", "channelName", channel)["second"].Single();
                Assert.Equal(cat, (string)added["channelCateName"]);
                Assert.Equal(server, (string)added["serverName"]);

                // Belong "1" with a WardCode makes this a ward group. A second group for the same
                // ward is refused below.
                var group = new JObject { ["Name"] = Unique("grp"), ["Belong"] = "1", ["WardCode"] = ward };
                Assert.True((bool)Call(admin, "LiveResponder", "addGroup", "data", group.ToString())["first"]);
                JObject second = Call(admin, "LiveResponder", "addGroup", "data", group.ToString());
                Assert.False((bool)second["first"]);
                Assert.Equal("全院/同一病区只允许创建一个分组", (string)second["fourth"]);
                string groupId = (string)Call(admin, "LiveResponder", "getAllGroup", "start", "0", "limit", "10", "groupName", (string)group["Name"])["second"].Single()["id"];

                // Until saved into the group, the channel is listed as selectable. Afterwards it
                // is listed as selected and no longer as selectable.
                Assert.Contains(Call(admin, "LiveResponder", "getCanSelectedChannel", "groupId", groupId)["second"], c => (string)c["id"] == (string)added["id"]);
                Assert.True((bool)Call(admin, "LiveResponder", "saveGroupChannelRel", "groupId", groupId, "channelIds", new JArray((string)added["id"]).ToString())["first"]);
                Assert.Equal((string)added["id"], (string)Call(admin, "LiveResponder", "getAlreadySelectedChannel", "groupId", groupId)["second"].Single()["id"]);
                Assert.DoesNotContain(Call(admin, "LiveResponder", "getCanSelectedChannel", "groupId", groupId)["second"], c => (string)c["id"] == (string)added["id"]);
                // groupNames in the channel list names the groups that hold the channel.
                Assert.Equal((string)group["Name"], (string)Call(admin, "LiveResponder", "getAllChannelInfo", "start", "0", "limit", "10", "channelName", channel)["second"][0]["groupNames"]);

                // Deleting the channel also removes it from the group's selection. The group is
                // deleted last.
                Assert.True((bool)Call(admin, "LiveResponder", "deleteChannelInfo", "ids", new JArray((string)added["id"]).ToString())["first"]);
                Assert.Empty((JArray)Call(admin, "LiveResponder", "getAlreadySelectedChannel", "groupId", groupId)["second"]);
                Assert.True((bool)Call(admin, "LiveResponder", "deleteGroup", "ids", new JArray(groupId).ToString())["first"]);
            }
        }

        internal static object Scalar(string sql, params object[] values)
        {
            using (DbConnection connection = DbHelper.Provider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbHelper.ConnectionString;
                connection.Open();
                return DbHelper.ExecuteScalar(connection, CommandType.Text, sql, values.Select((v, i) => DbHelper.MakeInParameter("@p" + i, v)).ToArray());
            }
        }

        [Fact]
        public void ModuleGroups_TakeModulesInOrder_AndATelevisionIsBoundToOneGroup()
        {
            string ward = AddWard("Modules")[0];
            string tv = Guid.NewGuid().ToString();
            // A bare player with no ward reference, used only for group binding.
            Sql("insert into player (Id, Name, DeviceId) values (@p0, @p1, @p2)", tv, Unique("tv"), Unique("dev"));
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                JObject modules = Call(admin, "ModuleResponder", "getallmoduleinfo", "start", "0", "limit", "100");
                JObject live = (JObject)modules["second"].Single(m => (string)m["moduleCode"] == "live");
                var photo = new MultipartFormDataContent { { new ByteArrayContent(Png()), "Image", "icon.png" } };
                // The modify action takes a fresh object with capitalized keys. The id and name
                // are carried over from the listed module, and the test sets Enable and OrderNo
                // itself.
                live = new JObject { ["Id"] = live["id"], ["ModuleCode"] = "live", ["ModuleName"] = live["moduleName"], ["Enable"] = 1, ["OrderNo"] = 1 };
                // The icon is uploaded first. Its stored path becomes moduleIcon, and the listing
                // must then report that path.
                live["moduleIcon"] = (string)JObject.Parse(admin.Send("sw.aspx?responderID=ModuleResponder&action=upModuleImage", photo).Content.ReadAsStringAsync().Result)["second"];
                Assert.True((bool)Call(admin, "ModuleResponder", "modifyModuleInfo", "data", live.ToString())["first"]);
                Assert.Equal((string)live["moduleIcon"], (string)Call(admin, "ModuleResponder", "getallmoduleinfo", "start", "0", "limit", "100")["second"].Single(m => (string)m["moduleCode"] == "live")["moduleIcon"]);

                string name = Unique("mg");
                // A ward module group starts out with isDefault "0", as asserted below.
                Assert.True((bool)Call(admin, "ModuleResponder", "addModuleGroup", "data", new JObject { ["Name"] = name, ["Belong"] = "1", ["WardCode"] = ward }.ToString())["first"]);
                JObject group = (JObject)Call(admin, "ModuleResponder", "getAllModuleGroup", "start", "0", "limit", "10", "groupName", name)["second"].Single();
                Assert.Equal("Modules", (string)group["wardName"]);
                Assert.Equal("0", (string)group["isDefault"]);
                string vod = (string)modules["second"].Single(m => (string)m["moduleCode"] == "vod")["id"];
                // ModuleIds lists vod before live, and the selected modules come back in that
                // order.
                Assert.True((bool)Call(admin, "ModuleResponder", "saveGroupModuleRel", "groupId", (string)group["id"], "ModuleIds", new JArray(vod, (string)live["Id"]).ToString())["first"]);
                Assert.Equal(new[] { "vod", "live" }, Call(admin, "ModuleResponder", "getModuleAlreadySelectedChannel", "groupId", (string)group["id"])["second"].Select(m => (string)m["moduleCode"]));
                // A module already in the group is no longer offered as selectable.
                Assert.DoesNotContain(Call(admin, "ModuleResponder", "getModuleCanSelectedChannel", "groupId", (string)group["id"])["second"], m => (string)m["moduleCode"] == "vod");

                // The television is bound to the first group, then a second group of the same ward
                // is created and the television is bound to that one.
                Assert.True((bool)Call(admin, "ModuleResponder", "saveModuleGroupTelevisionRel", "groupId", (string)group["id"], "televisionIds", new JArray(tv).ToString())["first"]);
                Assert.True((bool)Call(admin, "ModuleResponder", "addModuleGroup", "data", new JObject { ["Name"] = name + "b", ["Belong"] = "1", ["WardCode"] = ward }.ToString())["first"]);
                string other = (string)Call(admin, "ModuleResponder", "getAllModuleGroup", "start", "0", "limit", "10", "groupName", name + "b")["second"].Single()["id"];
                Assert.True((bool)Call(admin, "ModuleResponder", "saveModuleGroupTelevisionRel", "groupId", other, "televisionIds", new JArray(tv).ToString())["first"]);
                // The binding table's GroupId for the player reads as the second group, so the
                // television moved to it.
                Assert.Equal(other, (string)Scalar("select GroupId from wmtvmodulegrouptv where TelevisionId = @p0", tv));
            }
        }

        [Fact]
        public void Questionnaire_IsPublishedOnlyOnceReviewed_AndCountsTheWardsAnswers()
        {
            string ward = AddWard("Survey")[0];
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string name = Unique("q");
                // Questions and their options are nested in the one add request. Ids are assigned
                // by the server and read back through getquestionaireinfo.
                var data = new JObject
                {
                    ["name"] = name, ["startWord"] = "Hello", ["endWord"] = "Thanks",
                    ["questionaireQuestions"] = new JArray(new JObject
                    {
                        ["question"] = "Food?", ["optionType"] = 1,
                        ["questionOptions"] = new JArray(new JObject { ["questionOption"] = "Good" }, new JObject { ["questionOption"] = "Bad" })
                    })
                };
                Assert.True((bool)Call(admin, "QuestionnaireResponder", "addquestionaireinfo", "data", data.ToString())["second"]);
                // A checkState and state of "0" filter on nothing. The new questionnaire is found
                // by name alone.
                JObject listed = (JObject)Call(admin, "QuestionnaireResponder", "getallwmquestionaireinfo", "start", "0", "limit", "10", "questionaireName", name, "checkState", "0", "state", "0")["second"].Single();
                string id = (string)listed["id"];

                // Publishing before review is refused, with the reason in "fourth".
                Assert.Equal("当前问卷未审核，请审核后发布", (string)Call(admin, "QuestionnaireResponder", "publishquestionaireinfostate", "questionaireinfoId", id, "state", "2")["fourth"]);
                // Reviews the questionnaire with checkState 2. Its answer is not checked, and the
                // publish that follows proves it took effect.
                Call(admin, "QuestionnaireResponder", "checkstatequestionaireinf", "questionaireinfoId", id, "checkState", "2", "checkWord", "ok");
                // Once reviewed, publishing answers the text "true" in "fourth", and the listed
                // state becomes 2.
                Assert.Equal("true", (string)Call(admin, "QuestionnaireResponder", "publishquestionaireinfostate", "questionaireinfoId", id, "state", "2")["fourth"]);
                Assert.Equal(2, (int)Call(admin, "QuestionnaireResponder", "getallwmquestionaireinfo", "start", "0", "limit", "10", "questionaireName", name, "checkState", "2", "state", "2")["second"][0]["state"]);

                JObject info = (JObject)Call(admin, "QuestionnaireResponder", "getquestionaireinfo", "questionaireinfoId", id)["second"];
                JToken question = info["questionaireQuestions"][0];
                // Options come back in their original order, so index 0 is 'Good' and index 1 is
                // 'Bad'.
                string good = (string)question["questionOptions"][0]["id"], bad = (string)question["questionOptions"][1]["id"];
                // inWard is a player id placed in the ward. elsewhere has no ward reference at
                // all.
                string inWard = Guid.NewGuid().ToString(), elsewhere = Guid.NewGuid().ToString();
                Sql("insert into wmtvwardref (Id, PlayerId, WardCode) values (@p0, @p1, @p2)", Guid.NewGuid().ToString(), inWard, ward);
                // Four answers: two 'Good' and one 'Bad' from inWard, and one 'Bad' from
                // elsewhere.
                foreach (var answer in new[] { new[] { good, inWard }, new[] { good, inWard }, new[] { bad, inWard }, new[] { bad, elsewhere } })
                    Sql("insert into wmquestionaireanswer (Id, QuestionId, OptionId, PlayerId, CreateTime) values (@p0, @p1, @p2, @p3, now())", Guid.NewGuid().ToString(), (string)question["questionId"], answer[0], answer[1]);

                string today = DateTime.Now.ToString("yyyy-MM-dd");
                // Filtered to the ward, only inWard's three answers count, giving 'Good' 2, 'Bad'
                // 1 and countNumber 3.
                JToken stats = Call(admin, "QuestionnaireResponder", "statisticsquestionaireinfo", "questionaireinfoId", id, "starttime", today, "endtime", today, "wardcode", ward)["second"]["questionaireQuestions"][0];
                Assert.Equal(new[] { 2, 1 }, stats["questionOptions"].Select(o => (int)o["number"]));
                Assert.Equal(3, (int)stats["countNumber"]);
                // With wardcode "all", every answer counts, including the one from the player
                // outside any ward, so countNumber is 4.
                Assert.Equal(4, (int)Call(admin, "QuestionnaireResponder", "statisticsquestionaireinfo", "questionaireinfoId", id, "starttime", today, "endtime", today, "wardcode", "all")["second"]["questionaireQuestions"][0]["countNumber"]);

                info["name"] = name + " v2";
                info.Remove("questionaireQuestions");
                // Keeps the questionId and the options but changes the question text. The update
                // logs the change from the old text to the new.
                info["questionaireQuestions"] = new JArray(new JObject { ["questionId"] = question["questionId"], ["question"] = "Meals?", ["optionType"] = 1, ["questionOptions"] = question["questionOptions"] });
                Assert.True((bool)Call(admin, "QuestionnaireResponder", "updatequestionaireinfo", "data", info.ToString())["second"]);
                JObject edited = (JObject)Call(admin, "QuestionnaireResponder", "getallwmquestionaireinfo", "start", "0", "limit", "10", "questionaireName", name, "checkState", "0", "state", "0")["second"].Single();
                // Editing sends the questionnaire back to checkState 1, so it needs review again.
                Assert.Equal(1, (int)edited["checkState"]);
                Assert.Equal(1L, Convert.ToInt64(Scalar("select count(1) from wmquestionairelog where QuestionaireId = @p0 and FromContent = 'Food?' and ToContent = 'Meals?'", id)));

                // This state update with the id removes the questionnaire from the list.
                Assert.True((bool)Call(admin, "QuestionnaireResponder", "updatequestionaireinfostate", "ids", new JArray(id).ToString())["second"]);
                Assert.Empty((JArray)Call(admin, "QuestionnaireResponder", "getallwmquestionaireinfo", "start", "0", "limit", "10", "questionaireName", name, "checkState", "0", "state", "0")["second"]);
            }
        }

        [Fact]
        public void Inpatient_IsAdmittedToASpareBed_MovedToAnother_AndDischarged()
        {
            string[] ward = AddWard("Inpatients");
            string thirdBed = Guid.NewGuid().ToString(), tv = Guid.NewGuid().ToString(), device = Unique("dev");
            // A third bed, with a television bound to it through the ward reference, is the move
            // target below.
            Sql("insert into wmwardbed (Id, WardCode, Bed, OrderNo) values (@p0, @p1, 'Bed 3', '3')", thirdBed, ward[0]);
            Sql("insert into player (Id, Name, DeviceId) values (@p0, @p1, @p2)", tv, Unique("tv"), device);
            Sql("insert into wmtvwardref (Id, PlayerId, WardCode, BedId) values (@p0, @p1, @p2, @p3)", Guid.NewGuid().ToString(), tv, ward[0], thirdBed);
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string number = Unique("H");
                // Admits the patient to the spare Bed 2 (ward[2]).
                var patient = new JObject { ["inHospitalId"] = number, ["patientName"] = "Li Lei", ["sex"] = "M", ["deptCode"] = ward[1], ["bedId"] = ward[2] };
                Assert.True((bool)Call(admin, "WmInpatientResponder", "addinpatientinfo", "data", patient.ToString())["first"]);
                // A second patient with a new hospital number cannot be admitted to the now
                // occupied bed.
                patient["inHospitalId"] = Unique("H");
                Assert.False((bool)Call(admin, "WmInpatientResponder", "addinpatientinfo", "data", patient.ToString())["first"]);
                // The occupied bed drops out of the spare-bed list.
                Assert.DoesNotContain(Call(admin, "WmWard", "selectsparebed", "wardCode", ward[0])["second"], b => (string)b["id"] == ward[2]);

                JObject admitted = (JObject)Call(admin, "WmInpatientResponder", "getinpatientsby", "inHospitalId", number)["second"]["inpatients"].Single();
                // The admission answers the bed's name and the department's name from AddWard.
                Assert.Equal("Bed 2", (string)admitted["bed"]);
                Assert.Equal("Inpatients dept", (string)admitted["deptName"]);

                // switchwardbed moves the inpatient, identified by row id, to Bed 3.
                Assert.True((bool)Call(admin, "WmInpatientResponder", "switchwardbed", "data", new JObject { ["id"] = admitted["id"], ["bedId"] = thirdBed }.ToString())["first"]);
                // A query by the device id of the television bound to Bed 3 now finds the moved
                // patient.
                Assert.Equal("Bed 3", (string)Call(admin, "WmInpatientResponder", "getinpatientsby", "DeviceId", device)["second"]["inpatients"].Single()["bed"]);
                JObject page = Call(admin, "WmInpatientResponder", "getbedmacs", "wardCode", ward[0], "start", "0", "limit", "10");
                // "third" counts the ward's beds, here 3.
                Assert.Equal(3, (int)page["third"]);
                JToken card = page["second"].Single(b => (string)b["bedId"] == thirdBed);
                Assert.Equal(device, (string)card["deviceId"]);
                Assert.Equal(number, (string)card["inpatient"]["inHospitalId"]);
                // Moving the patient out frees Bed 2, so it is spare again.
                Assert.Contains(Call(admin, "WmWard", "selectsparebed", "wardCode", ward[0])["second"], b => (string)b["id"] == ward[2]);

                // Discharging works once. A second discharge of the same inpatient is refused.
                Assert.True((bool)Call(admin, "WmInpatientResponder", "outhospital", "data", new JObject { ["id"] = admitted["id"] }.ToString())["first"]);
                Assert.False((bool)Call(admin, "WmInpatientResponder", "outhospital", "data", new JObject { ["id"] = admitted["id"] }.ToString())["first"]);
                Assert.Empty((JArray)Call(admin, "WmInpatientResponder", "getinpatientsby", "inHospitalId", number)["second"]["inpatients"]);
                // After discharge, the bed card for Bed 3 has a null inpatient.
                Assert.Null(Call(admin, "WmInpatientResponder", "getbedmacs", "wardCode", ward[0], "start", "0", "limit", "10")["second"].Single(b => (string)b["bedId"] == thirdBed)["inpatient"]);
            }
        }

        [Fact]
        public void UserCards_NameADoctor_OneCardANumber()
        {
            string[] ward = AddWard("Cards");
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string doctorName = Unique("Dr ");
                // The doctor's unique name is the search term used to find both the doctor and the
                // doctor's card.
                Assert.True((bool)Call(admin, "DoctorInfo", "adddoctor", "data", new JObject { ["DoctorName"] = doctorName, ["DoctorCode"] = Unique("E"), ["DeptCode"] = ward[1], ["WardCode"] = ward[0], ["DoctorType"] = "1" }.ToString())["first"]);
                string doctorId = (string)Call(admin, "UserCard", "getalldoctor", "param", doctorName)["second"].Single()["id"];

                var card = new JObject { ["cardNo"] = Unique("C"), ["doctorId"] = doctorId };
                // A card number can be used only once. Adding it again is refused, and this
                // responder gives the reason in "success", not in "fourth".
                Assert.True((bool)Call(admin, "UserCard", "addusercard", "data", card.ToString())["first"]);
                JObject twice = Call(admin, "UserCard", "addusercard", "data", card.ToString());
                Assert.False((bool)twice["first"]);
                Assert.Equal("当前卡号已存在，卡号变更请选择修改！", (string)twice["success"]);

                JObject listed = (JObject)Call(admin, "UserCard", "getallusercard", "param", doctorName)["second"].Single();
                // The card list joins in the doctor's ward name.
                Assert.Equal("Cards", (string)listed["wardName"]);
                listed["cardNo"] = Unique("C");
                // The listed card is sent back with a new number, and the listing then shows that
                // number.
                Assert.True((bool)Call(admin, "UserCard", "updateusercard", "data", listed.ToString())["first"]);
                Assert.Equal((string)listed["cardNo"], (string)Call(admin, "UserCard", "getallusercard", "param", doctorName)["second"].Single()["cardNo"]);
            }
        }

        /// <summary>
        /// Builds an FTP request for the given method with the site's fixed FTP credentials.
        /// </summary>
        private static FtpWebRequest Ftp(string url, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Credentials = new NetworkCredential("rendadex", "rendadex");
            return request;
        }

        [Fact]
        public void VodFilm_WithACategoryInAGroup_AndItsVideoUploadedToTheFtpServer_IsListedReviewedAndDeleted()
        {
            string ward = AddWard("Vod")[0];
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string cate = Unique("cate");
                // A ward category, a ward group and the link between them are built before a film
                // can be filed under the category.
                Assert.True((bool)Call(admin, "OnDemandResponder", "addCategoryInfo", "data", new JObject { ["Name"] = cate, ["WardCode"] = ward, ["Belong"] = "1", ["OrderNo"] = "1" }.ToString())["first"]);
                string cateId = (string)Call(admin, "OnDemandResponder", "getAllCategoryInfo", "start", "0", "limit", "10", "categoryName", cate)["second"].Single()["id"];
                string group = Unique("vg");
                Assert.True((bool)Call(admin, "OnDemandResponder", "addGroupInfo", "data", new JObject { ["Name"] = group, ["WardCode"] = ward, ["Belong"] = "1" }.ToString())["first"]);
                string groupId = (string)Call(admin, "OnDemandResponder", "getAllGroupInfo", "start", "0", "limit", "10", "groupName", group)["second"].Single()["id"];
                Assert.Contains(Call(admin, "OnDemandResponder", "getCanSelectedOnDemand", "groupId", groupId)["second"], c => (string)c["id"] == cateId);
                Assert.True((bool)Call(admin, "OnDemandResponder", "saveGroupOnDemandRel", "groupId", groupId, "channelIds", new JArray(cateId).ToString())["first"]);
                Assert.Equal(cateId, (string)Call(admin, "OnDemandResponder", "getAlreadySelectedOnDemand", "groupId", groupId)["second"].Single()["id"]);

                // 4096 bytes counting 0 to 255 over and over.
                byte[] video = Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray();
                var upload = new MultipartFormDataContent { { new ByteArrayContent(video), "Video", "film.mp4" } };
                // The action answers the FTP address the file should go to in "second" and the new
                // resource's id in "fifth". The test then uploads the bytes to that address
                // itself.
                JObject uploaded = JObject.Parse(admin.Send("sw.aspx?responderID=OnDemandResponder&action=upFTPVideoInfo", upload).Content.ReadAsStringAsync().Result);
                string ftpUrl = (string)uploaded["second"], resourceId = (string)uploaded["fifth"];
                Assert.StartsWith("ftp://10.77.0.2/wardmedia/video/", ftpUrl);
                FtpWebRequest put = Ftp(ftpUrl, WebRequestMethods.Ftp.UploadFile);
                using (Stream stream = put.GetRequestStream()) stream.Write(video, 0, video.Length);
                // Disposing the response completes the FTP upload.
                using (put.GetResponse()) { }

                string film = Unique("film");
                var data = new JObject { ["Name"] = film, ["CategoryId"] = cateId, ["FilmResourceId"] = resourceId, ["Director"] = "D", ["OrderNo"] = "1" };
                Assert.True((bool)Call(admin, "OnDemandResponder", "addWmFilmInfo", "data", data.ToString())["first"]);
                // A second film with the same name in the same category is refused.
                Assert.Equal("该类别已经存在相同名字的电影", (string)Call(admin, "OnDemandResponder", "addWmFilmInfo", "data", data.ToString())["fourth"]);
                JObject listed = (JObject)Call(admin, "OnDemandResponder", "getAllVideoInfo", "start", "0", "limit", "10", "videoName", film)["second"].Single();
                Assert.Equal(cate, (string)listed["categoryName"]);
                // A new film starts with checkState "1" and state "0".
                Assert.Equal("1", (string)listed["checkState"]);
                Assert.Equal("0", (string)listed["state"]);
                // Once uploaded, the resource reports stateCode 2.
                Assert.Equal(2, (int)Call(admin, "OnDemandResponder", "getVideoState", "id", resourceId)["second"]["stateCode"]);

                // Reviewing with checkState 2 takes a JSON array of film ids, and the listing then
                // shows checkState "2".
                Assert.True((bool)Call(admin, "OnDemandResponder", "checkVideoInfo", "ids", new JArray((string)listed["id"]).ToString(), "checkState", "2", "checkWord", "ok")["second"]);
                Assert.Equal("2", (string)Call(admin, "OnDemandResponder", "getAllVideoInfo", "start", "0", "limit", "10", "videoName", film)["second"][0]["checkState"]);

                // Splits the address after its last slash, so ".../video/x.mp4" gives the folder
                // ".../video/" and the file "x.mp4".
                string folder = ftpUrl.Substring(0, ftpUrl.LastIndexOf('/') + 1), file = ftpUrl.Substring(folder.Length);
                // The listing keeps only the last path segment of each entry, so it holds plain
                // file names whether or not the server lists paths.
                Func<string[]> listing = () =>
                {
                    using (var list = (FtpWebResponse)Ftp(folder, WebRequestMethods.Ftp.ListDirectory).GetResponse())
                    using (var reader = new StreamReader(list.GetResponseStream()))
                        return reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(Path.GetFileName).ToArray();
                };
                Assert.Contains(file, listing());
                Assert.True((bool)Call(admin, "OnDemandResponder", "deleteVideoInfo", "ids", new JArray((string)listed["id"]).ToString())["first"]);
                Assert.Empty((JArray)Call(admin, "OnDemandResponder", "getAllVideoInfo", "start", "0", "limit", "10", "videoName", film)["second"]);
                // Deleting the film also removes its video from the FTP folder.
                Assert.DoesNotContain(file, listing());
            }
        }

        [Fact]
        public void VodFilms_UploadedToACategory_GetTheirDurationAndTheirVideoOnTheFtpServer()
        {
            string ward = AddWard("Films")[0];
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string cate = Unique("cate"), film = Unique("film"), source = Path.Combine(Path.GetTempPath(), film + ".mp4");
                Assert.True((bool)Call(admin, "OnDemandResponder", "addCategoryInfo", "data", new JObject { ["Name"] = cate, ["WardCode"] = ward, ["Belong"] = "1", ["OrderNo"] = "1" }.ToString())["first"]);
                string cateId = (string)Call(admin, "OnDemandResponder", "getAllCategoryInfo", "start", "0", "limit", "10", "categoryName", cate)["second"].Single()["id"];
                // ffmpeg renders a 2-second test pattern at 160×120 and 10 frames a second into a
                // temporary file. The test waits for ffmpeg to exit before reading the file.
                using (var ffmpeg = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/bin/ffmpeg", "-y -loglevel error -f lavfi -i testsrc=duration=2:size=160x120:rate=10 \"" + source + "\"") { UseShellExecute = false }))
                    ffmpeg.WaitForExit();
                var upload = new MultipartFormDataContent { { new ByteArrayContent(File.ReadAllBytes(source)), "Video", film + ".mp4" } };
                File.Delete(source);
                // CategoryId travels in the query string, and the video travels as the multipart
                // field "Video".
                Assert.True((bool)JObject.Parse(admin.Send("sw.aspx?responderID=OnDemandResponder&action=upFTPVideoInfos&CategoryId=" + cateId, upload).Content.ReadAsStringAsync().Result)["first"]);

                // The media server's converter converts it, puts it on the FTP server and reports it.
                JToken listed = null;
                // Polls at most 40 times, 500 ms apart (about 20 seconds), stopping as soon as the
                // film's state is "2". The sleep sits in the loop's increment, so it runs after
                // each unsuccessful check.
                for (int i = 0; i < 40 && (listed == null || (string)listed["state"] != "2"); i++, System.Threading.Thread.Sleep(500))
                    listed = Call(admin, "OnDemandResponder", "getAllVideoInfo", "start", "0", "limit", "10", "videoName", film)["second"].Single();
                Assert.Equal("2", (string)listed["state"]);
                // The 2-second clip's duration is reported as "00:00:02".
                Assert.Equal("00:00:02", (string)listed["duration"]);
                // path is the file's location on the FTP server and is appended to the FTP host.
                using (WebResponse got = Ftp("ftp://10.77.0.2" + (string)listed["path"], WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (var mp4 = new MemoryStream())
                {
                    got.GetResponseStream().CopyTo(mp4);
                    // Bytes 4 to 7 of an MP4 file hold the type of its first box, "ftyp".
                    Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(mp4.ToArray(), 4, 4));
                }
            }
        }

        /// <summary>
        /// Posts one file in the named multipart field to the given responder and action, then
        /// parses the JSON envelope of the answer.
        /// </summary>
        private static JObject Upload(WebClientSession web, string responder, string action, string field, string name, byte[] file)
        {
            var content = new MultipartFormDataContent { { new ByteArrayContent(file), field, name } };
            return JObject.Parse(web.Send("sw.aspx?responderID=" + responder + "&action=" + action, content).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void HospitalInfo_CategoryTreeItemsWithAPicture_AndAGroupOfCategories()
        {
            string ward = AddWard("Info")[0];
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string top = Unique("cat");
                // An empty ParentId makes a top category. The sub-category below names it as its
                // parent.
                Assert.True((bool)Call(admin, "HospitalInfoResponder", "addCategory", "data", new JObject { ["Name"] = top, ["ParentId"] = "", ["Belong"] = "1", ["WardCode"] = ward, ["OrderNo"] = "1" }.ToString())["first"]);
                string topId = (string)Call(admin, "HospitalInfoResponder", "GetHospitalAllCategoryInfo", "start", "0", "limit", "10", "hospitalInfoName", top)["second"].Single()["id"];
                Assert.True((bool)Call(admin, "HospitalInfoResponder", "addCategory", "data", new JObject { ["Name"] = top + "-sub", ["ParentId"] = topId, ["Belong"] = "1", ["WardCode"] = ward }.ToString())["first"]);
                // The category tree nests the sub-category under its parent's children.
                JToken node = Call(admin, "HospitalInfoResponder", "loadHospitalInfoCategory")["second"]["children"].Single(c => (string)c["id"] == topId);
                Assert.Equal(top + "-sub", (string)node["children"].Single()["name"]);

                // The upload answers the stored path in "second" and the resource id in "fifth".
                // The item then refers to the resource by that id.
                JObject picture = Upload(admin, "HospitalInfoResponder", "uploadImageInfo", "Image", "hall.png", Png());
                Assert.Equal(Png(), new HttpClient().GetByteArrayAsync(WebClientSession.Site + (string)picture["second"]).Result);
                Assert.True((bool)Call(admin, "HospitalInfoResponder", "addHospitalInfo", "data", new JObject { ["Name"] = "Hall", ["CategoryId"] = topId, ["ResourceId"] = picture["fifth"], ["OrderNo"] = "1" }.ToString())["first"]);
                // The groupid parameter filters items by category id.
                JObject item = (JObject)Call(admin, "HospitalInfoResponder", "getAllHospitalInfo", "start", "0", "limit", "10", "groupid", topId)["second"].Single();
                Assert.Equal((string)picture["second"], (string)item["path"]);
                Assert.Equal(top, (string)item["categoryName"]);

                string group = Unique("hg");
                Assert.True((bool)Call(admin, "HospitalInfoResponder", "addGroupInfo", "data", new JObject { ["Name"] = group, ["WardCode"] = ward, ["Belong"] = "1", ["IsDefault"] = "0" }.ToString())["first"]);
                string groupId = (string)Call(admin, "HospitalInfoResponder", "getAllGroupInfo", "start", "0", "limit", "10", "groupName", group)["second"].Single()["id"];
                Assert.Contains(Call(admin, "HospitalInfoResponder", "getCanSelectedHospitalInfo", "groupId", groupId)["second"], c => (string)c["id"] == topId);
                Assert.True((bool)Call(admin, "HospitalInfoResponder", "saveGroupHospitalInfoRel", "groupId", groupId, "cateIds", new JArray(topId).ToString())["first"]);
                Assert.Equal(topId, (string)Call(admin, "HospitalInfoResponder", "getAlreadySelectedHospitalInfo", "groupId", groupId)["second"].Single()["id"]);
                // Marks the group as default, which the group listing then shows as isDefault "1".
                Assert.True((bool)Call(admin, "HospitalInfoResponder", "uodategroupinfoisdefaul", "Id", groupId)["first"]);
                Assert.Equal("1", (string)Call(admin, "HospitalInfoResponder", "getAllGroupInfo", "start", "0", "limit", "10", "groupName", group)["second"][0]["isDefault"]);

                // Deleting the category also removes its items and its place in the group.
                Assert.True((bool)Call(admin, "HospitalInfoResponder", "deleteCategory", "ids", new JArray(topId).ToString())["first"]);
                Assert.Equal(0, (int)Call(admin, "HospitalInfoResponder", "getAllHospitalInfo", "start", "0", "limit", "10", "groupid", topId)["third"]);
                Assert.Empty((JArray)Call(admin, "HospitalInfoResponder", "getAlreadySelectedHospitalInfo", "groupId", groupId)["second"]);
            }
        }

        [Fact]
        public void RichTextItem_WithAnUploadedPicture_AndAVideoSentToTheFtpServer()
        {
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                JObject picture = Upload(admin, "HospitalInfoRichTextResponder", "uploadRichTextImageInfo", "Image", "ward.png", Png());
                // Rich text pictures are stored under their own folder, and the site serves the
                // bytes back.
                Assert.StartsWith("/wardmedia/RichTextImg/", (string)picture["second"]);
                Assert.Equal(Png(), new HttpClient().GetByteArrayAsync(WebClientSession.Site + (string)picture["second"]).Result);
                // This action answers only an FTP address. The test uploads the three bytes there
                // itself and then finds the file in the folder's listing.
                JObject video = Upload(admin, "HospitalInfoRichTextResponder", "upFTPVideoInfo", "Video", "tour.mp4", new byte[] { 1, 2, 3 });
                string ftpUrl = (string)video["second"];
                FtpWebRequest put = Ftp(ftpUrl, WebRequestMethods.Ftp.UploadFile);
                using (Stream stream = put.GetRequestStream()) stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                using (put.GetResponse()) { }
                using (var list = (FtpWebResponse)Ftp(ftpUrl.Substring(0, ftpUrl.LastIndexOf('/') + 1), WebRequestMethods.Ftp.ListDirectory).GetResponse())
                    Assert.Contains(Path.GetFileName(ftpUrl), new StreamReader(list.GetResponseStream()).ReadToEnd());
                // A file ending in .txt is refused as an unsupported video format.
                Assert.Equal("不支持该格式视频", (string)Upload(admin, "HospitalInfoRichTextResponder", "upFTPVideoInfo", "Video", "tour.txt", new byte[] { 1 })["fourth"]);

                string name = Unique("rt");
                // The content refers to the uploaded picture and video by their stored addresses
                // and is stored verbatim.
                string html = "<p><img src=\"" + (string)picture["second"] + "\"/><video src=\"" + ftpUrl + "\"/></p>";
                Assert.True((bool)Call(admin, "HospitalInfoRichTextResponder", "addHospitalInfoRichText", "data", new JObject { ["Name"] = name, ["Content"] = html }.ToString())["first"]);
                // richName is sent as a JSON string literal, so JsonString adds the quotes.
                JObject added = (JObject)Call(admin, "HospitalInfoRichTextResponder", "getAllHospitalInfoRichText", "richName", JsonString(name))["second"].Single();
                Assert.Equal(html, (string)added["content"]);
                // Modifying by id replaces the content. Deleting by id leaves nothing to list
                // under the name.
                Assert.True((bool)Call(admin, "HospitalInfoRichTextResponder", "modifyHospitalInfoRichText", "data", new JObject { ["Id"] = added["id"], ["Name"] = name, ["Content"] = "<p/>" }.ToString())["first"]);
                Assert.Equal("<p/>", (string)Call(admin, "HospitalInfoRichTextResponder", "getAllHospitalInfoRichText", "richName", JsonString(name))["second"][0]["content"]);
                Assert.True((bool)Call(admin, "HospitalInfoRichTextResponder", "deleteHospitalInfoRichTextlst", "ids", new JArray((string)added["id"]).ToString())["first"]);
                Assert.Empty((JArray)Call(admin, "HospitalInfoRichTextResponder", "getAllHospitalInfoRichText", "richName", JsonString(name))["second"]);
            }
        }

        /// <summary>
        /// Serializes a string as a compact JSON literal: rt1 becomes "rt1" with the quotes
        /// included.
        /// </summary>
        private static string JsonString(string value)
        {
            return new JValue(value).ToString(Newtonsoft.Json.Formatting.None);
        }

        [Fact]
        public void CallLog_ListsTheWardsCallsOfTheDays_AndItsRecordingIsDownloadedFromTheRecordDirOnly()
        {
            string ward = AddWard("Calls")[0];
            string caller = Guid.NewGuid().ToString(), device = Unique("dev"), serial = Unique("s"), record = Unique("rec") + ".wav";
            Sql("insert into player (Id, Name, DeviceId) values (@p0, 'Bed tv', @p1)", caller, device);
            Sql("insert into wmtvwardref (Id, PlayerId, WardCode) values (@p0, @p1, @p2)", Guid.NewGuid().ToString(), caller, ward);
            // Two calls from the same device: one today with a recording, one three days back
            // without. Only today's call falls in today's date range.
            Sql("insert into rtccalllog (SerialNo, FromDevice, ToDevice, CallType, CallTime, State, RecordFile) values (@p0, @p1, 'nurse', 1, now(), 2, @p2), (@p3, @p1, 'nurse', 1, now() - interval 3 day, 2, null)",
                serial, device, "/" + record, Unique("s"));
            // The recording file is named like RecordFile without its leading slash, so the stored
            // path, read relative to the record directory, points at this file.
            Directory.CreateDirectory("/opt/wmrecord");
            File.WriteAllBytes(Path.Combine("/opt/wmrecord", record), new byte[] { 7, 8, 9 });
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                JObject page = Call(admin, "CallLogResponder", "getcalllog", "start", "0", "limit", "10", "wardCode", ward, "callType", "1", "startDate1", today, "startDate2", today);
                JObject call = (JObject)page["second"].Single();
                Assert.Equal(serial, (string)call["serialNo"]);
                // fromName is the calling player's name, found through FromDevice. wardName is
                // found through the player's ward reference.
                Assert.Equal("Bed tv", (string)call["fromName"]);
                Assert.Equal("Calls", (string)call["wardName"]);

                Assert.True((bool)Call(admin, "CallLogResponder", "recordfileexist", "path", (string)call["recordFile"])["first"]);
                // Download is posted as field pairs, and the answer's body is the recording's
                // three bytes.
                Assert.Equal(new byte[] { 7, 8, 9 }, admin.Send("sw.aspx", "responderID", "CallLogResponder", "action", "downloadrecordfile", "path", (string)call["recordFile"]).Content.ReadAsByteArrayAsync().Result);
                // A relative path that climbs out of the record directory is reported as not
                // existing.
                Assert.False((bool)Call(admin, "CallLogResponder", "recordfileexist", "path", "../../etc/passwd")["first"]);
            }
        }

        [Fact]
        public void NlogRecords_AreListedNewestFirst_ByState()
        {
            string message = Unique("m");
            // Two unread rows, a and then b, and one row in state 1. Every row carries the unique
            // prefix so that other log rows can be filtered out.
            Sql("insert into wmnlog (Logged, Level, Logger, Message, State) values (now(), 'Error', 'wm', @p0, 0), (now(), 'Warn', 'wm', @p1, 0), (now(), 'Error', 'wm', @p2, 1)", message + "a", message + "b", message + "c");
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                JArray unread = (JArray)Call(admin, "WmNlogResponder", "getwmnlog", "state", "0")["second"];
                // State "0" lists only the unread rows, with b, inserted after a, first.
                Assert.Equal(new[] { message + "b", message + "a" }, unread.Select(r => (string)r["message"]).Where(m => m.StartsWith(message)));
                // An empty state lists all three rows.
                Assert.Equal(3, ((JArray)Call(admin, "WmNlogResponder", "getwmnlog", "state", "")["second"]).Count(r => ((string)r["message"]).StartsWith(message)));
            }
        }

        [Fact]
        public void ARespondersError_IsLoggedToWmnlog_AndListed()
        {
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                // Takes the highest log id before the call. DefaultIfEmpty gives 0 when the log is
                // empty, and Max would otherwise throw on no rows.
                long mark = ((JArray)Call(admin, "WmNlogResponder", "getwmnlog", "state", "")["second"]).Select(r => (long)r["id"]).DefaultIfEmpty(0).Max();
                // A start date that cannot be read makes getcalllog fail, with "first" false.
                Assert.False((bool)Call(admin, "CallLogResponder", "getcalllog", "start", "0", "limit", "10", "startDate1", "no day", "startDate2", "2026-01-01")["first"]);
                // The failure is logged as a new Error row, with an id above the mark and an
                // exception that names the failing method.
                Assert.Contains((JArray)Call(admin, "WmNlogResponder", "getwmnlog", "state", "0")["second"], r => (long)r["id"] > mark && (string)r["level"] == "Error" && ((string)r["exception"]).Contains("WmCallLogResponder.GetCallLog"));
            }
        }

        /// <summary>
        /// Builds the ward import sheet with three headers. With no rows it holds only the header
        /// row, which the empty-file check uses.
        /// </summary>
        private static byte[] WardTemplate(params string[][] rows)
        {
            var book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("病区");
            string[] headers = { "病区编号", "病区名称", "病区类型" };
            IRow head = sheet.CreateRow(0);
            for (int c = 0; c < headers.Length; c++) head.CreateCell(c).SetCellValue(headers[c]);
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < rows[r].Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (var stream = new MemoryStream())
            {
                book.Write(stream);
                return stream.ToArray();
            }
        }

        [Fact]
        public void Wards_DepartmentsRoomsBedsAndHosts_AreMade_ATerminalIsBoundToABed_AndWardsImportedFromTheTemplate()
        {
            string tv = Guid.NewGuid().ToString(), host = Guid.NewGuid().ToString(), ward = Unique("W"), dept = Unique("D");
            // Two player rows: the bed television and the host. Their row ids, not their device
            // ids, are what the binding actions take.
            Sql("insert into player (Id, Name, DeviceId) values (@p0, @p1, @p2), (@p3, @p4, @p5)", tv, Unique("tv"), Unique("dev"), host, Unique("host"), Unique("dev"));
            using (var admin = new WebClientSession())
            {
                Assert.True(admin.Login());
                Assert.True((bool)Call(admin, "WmAreaResponder", "addwmwardinfo", "data", new JObject { ["WardCode"] = ward, ["WardName"] = "Area " + ward, ["OrderNo"] = "1" }.ToString())["first"]);
                string wardId = (string)Call(admin, "WmAreaResponder", "getallwmwardinfo", "start", "0", "limit", "10", "areaName", "Area " + ward)["second"].Single()["id"];
                Assert.True((bool)Call(admin, "WmAreaResponder", "addwmdeptinfo", "data", new JObject { ["DeptCode"] = dept, ["DeptName"] = "Dept " + dept }.ToString())["first"]);
                string deptId = (string)Call(admin, "WmAreaResponder", "getallwmdeptinfo", "start", "0", "limit", "10", "deptName", "Dept " + dept)["second"].Single()["id"];
                // The department is linked to the ward by their row ids. The ward listing then
                // joins in the department's name.
                Assert.True((bool)Call(admin, "WmAreaResponder", "savewmwardrel", "wmWardId", wardId, "wmDeptIds", new JArray(deptId).ToString())["first"]);
                Assert.Equal(deptId, (string)Call(admin, "WmAreaResponder", "getalreadyselecteddept", "wardCodeId", wardId)["second"].Single()["id"]);
                Assert.Equal("Dept " + dept, (string)Call(admin, "WmAreaResponder", "getallwmwardinfo", "start", "0", "limit", "10", "areaName", "Area " + ward)["second"][0]["deptName"]);

                Assert.True((bool)Call(admin, "WmAreaResponder", "addwmwardroominfo", "data", new JObject { ["WardCode"] = ward, ["Room"] = "305" }.ToString())["first"]);
                JObject twice = Call(admin, "WmAreaResponder", "addwmwardroominfo", "data", new JObject { ["WardCode"] = ward, ["Room"] = "305" }.ToString());
                // A room name may be used only once per ward, and the duplicate is refused with
                // the reason in "fourth".
                Assert.Equal("同一个病区房号不允许重复", (string)twice["fourth"]);
                JObject room = (JObject)Call(admin, "WmAreaResponder", "getallwmwardroominfo", "start", "0", "limit", "10", "wardCode", ward)["second"].Single();
                // No OrderNo was sent, and the room's orderNo comes back as its name, "305".
                Assert.Equal("305", (string)room["orderNo"]);
                Assert.True((bool)Call(admin, "WmAreaResponder", "addwmwardbedinfo", "data", new JObject { ["WardCode"] = ward, ["Bed"] = "305-1", ["OrderNo"] = "1" }.ToString())["first"]);
                // A bed name may be used only once per ward.
                Assert.Equal("同一个病区床号不允许重复", (string)Call(admin, "WmAreaResponder", "addwmwardbedinfo", "data", new JObject { ["WardCode"] = ward, ["Bed"] = "305-1" }.ToString())["fourth"]);
                string bedId = (string)Call(admin, "WmAreaResponder", "getallwmwardbedinfo", "start", "0", "limit", "10", "wardCode", ward)["second"].Single()["id"];
                // Puts the listed beds into the room given by data.Id. The bed listing then names
                // the room.
                Assert.True((bool)Call(admin, "WmAreaResponder", "modifywmwardroombedref", "wardCode", ward, "bedIds", new JArray(bedId).ToString(), "data", new JObject { ["Id"] = room["id"] }.ToString())["first"]);
                Assert.Equal("305", (string)Call(admin, "WmAreaResponder", "getallwmwardbedinfo", "start", "0", "limit", "10", "wardCode", ward)["second"][0]["roomName"]);

                // The deviceId parameter carries the player's row id. The binding lists it as
                // playerId, together with the bed's and the room's names.
                Assert.True((bool)Call(admin, "WmAreaResponder", "addwmplayerwardbedrefinfo", "deviceId", tv, "wardCode", ward, "bedId", bedId)["first"]);
                JObject bound = (JObject)Call(admin, "WmAreaResponder", "getallwmplayerwardrefinfo", "start", "0", "limit", "10", "wardCode", ward)["second"].Single();
                Assert.Equal(tv, (string)bound["playerId"]);
                Assert.Equal("305-1", (string)bound["bedName"]);
                Assert.Equal("305", (string)bound["room"]);
                // The host is bound in the same way, with hostDeviceId also carrying a player row
                // id.
                Assert.True((bool)Call(admin, "WmAreaResponder", "addwmplayerwardhostrefinfo", "deviceId", tv, "wardCode", ward, "hostDeviceId", host)["first"]);
                Assert.Equal(host, (string)Call(admin, "WmAreaResponder", "getallwmwardhostinfo", "start", "0", "limit", "10", "wardCode", ward)["second"].Single()["playerId"]);
                // Removing the television's binding empties the ward's binding list.
                Assert.True((bool)Call(admin, "WmAreaResponder", "delwmplayerwardref", "deviceIds", new JArray(tv).ToString())["first"]);
                Assert.Empty((JArray)Call(admin, "WmAreaResponder", "getallwmplayerwardrefinfo", "start", "0", "limit", "10", "wardCode", ward)["second"]);

                // Adding a monitor answers success in "second". The monitor listing joins in the
                // ward's name.
                Assert.True((bool)Call(admin, "WmAreaResponder", "addwmmonitor", "data", new JObject { ["WardCode"] = ward, ["MonitorName"] = "Cam 1", ["Address"] = "rtsp://10.77.0.2/cam1" }.ToString())["second"]);
                Assert.Equal("Area " + ward, (string)Call(admin, "WmAreaResponder", "getallwmmonitorinfo", "wardCode", ward)["second"].Single()["wardName"]);

                string imported = Unique("W");
                // Imports one ward row. This responder reports success in the "success" field.
                var upload = new MultipartFormDataContent { { new ByteArrayContent(WardTemplate(new[] { imported, "Imported " + imported, "1" })), "file", "wards.xlsx" } };
                Assert.True((bool)JObject.Parse(admin.Send("sw.aspx?responderID=WmAreaResponder&action=addlistward", upload).Content.ReadAsStringAsync().Result)["success"]);
                Assert.Equal(imported, (string)Call(admin, "WmAreaResponder", "getallwmwardinfo", "start", "0", "limit", "10", "areaName", "Imported " + imported)["second"].Single()["wardCode"]);
                upload = new MultipartFormDataContent { { new ByteArrayContent(WardTemplate(new[] { imported, "Again", "1" })), "file", "wards.xlsx" } };
                // Importing the same ward code again is refused, and the message names the code.
                Assert.Equal("病区编号【" + imported + "】重复", (string)JObject.Parse(admin.Send("sw.aspx?responderID=WmAreaResponder&action=addlistward", upload).Content.ReadAsStringAsync().Result)["fourth"]);
                upload = new MultipartFormDataContent { { new ByteArrayContent(WardTemplate()), "file", "wards.xlsx" } };
                // A sheet with headers only is refused as having no ward data.
                Assert.Equal("上传的文件没有病区数据，请录入数据后上传", (string)JObject.Parse(admin.Send("sw.aspx?responderID=WmAreaResponder&action=addlistward", upload).Content.ReadAsStringAsync().Result)["fourth"]);
            }
        }
    }
}
