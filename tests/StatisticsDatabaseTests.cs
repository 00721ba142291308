/*
 * Drives the admin HTTP API for statistics, face logs, the scheduler, database version and table
 * maintenance against a live database. Records are seeded through the services that players and
 * the site use, or through raw SQL. The matching responder actions are then called through
 * sw.aspx, and their JSON answers or exported CSV lines are checked. Seeded ids come from Unique,
 * so tests sharing the database count only their own rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using RendaDex.DBUtility;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using Xunit;
using static RendaDex.Media.Tests.WebClientSession;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The database's backup, restore, table maintenance and upgrade change or lock whole tables:
    /// their tests run alone, after the others.
    /// </summary>
    [CollectionDefinition("Database maintenance", DisableParallelization = true)]
    public class DatabaseMaintenanceCollection { }

    /// <summary>
    /// Statistics, face logs, the scheduler and the database's maintenance, through HTTP as the
    /// admin's browser calls them, over records written the way players and the site write them.
    /// </summary>
    [Collection("Database maintenance")]
    public class StatisticsDatabaseTests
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
        /// The assertion stops the test at once if login is refused, so every call made with the
        /// returned session runs as the admin.
        /// </summary>
        private static WebClientSession Admin()
        {
            var web = new WebClientSession();
            Assert.True(web.Login());
            return web;
        }

        /// <summary>
        /// Extra fields are name/value pairs appended after responderID and action; for example,
        /// Call(web, "scheduler", "execute", "class", "X") sends three pairs in that order.
        /// </summary>
        private static JObject Call(WebClientSession web, string responder, string action, params string[] fields)
        {
            return web.Json("sw.aspx", new[] { "responderID", responder, "action", action }.Concat(fields).ToArray());
        }

        /// <summary>
        /// The lines of an exported file, by the virtual path the export answered.
        /// </summary>
        private static string[] Download(JObject export)
        {
            // An export answers first=true with the file's virtual path in second; on failure the
            // assertion message shows the whole response.
            Assert.True((bool)export["first"], export.ToString());
            using (var client = new HttpClient())
            {
                // Splits on CRLF or LF and drops empty entries, so a trailing newline adds no
                // blank line. The header stays at index 0, which callers skip or count.
                return client.GetStringAsync(WebClientSession.Site + (string)export["second"]).Result.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Serializes the values as a JSON string array, the form the responders take for device
        /// and account lists.
        /// </summary>
        private static string Json(params string[] values)
        {
            return new JArray(values).ToString();
        }

        [Fact]
        public void Backup_ThenRestore_DropsTheRowAddedAfterIt_AndAMissingFileIsRefused()
        {
            using (var web = Admin())
            {
                // After a successful backup, the file with the greatest name in the list is taken
                // as the one just made.
                Assert.True((bool)Call(web, "DatabaseResponder", "backup")["first"]);
                string file = Call(web, "DatabaseResponder", "getbackupinfo")["second"].Select(f => (string)f["name"]).OrderBy(n => n).Last();
                string key = Unique("zz");
                // This row is added after the backup, so restoring that backup must remove it,
                // which the count of zero checks.
                Sql("insert into `sysconfig` (`TagKey`, `Value`) values (@p0, 'x')", key);

                JObject restored = Call(web, "DatabaseResponder", "recovery", "fileName", file);
                Assert.True((bool)restored["first"], restored.ToString());
                Assert.Equal(0L, Convert.ToInt64(Sql("select count(1) from `sysconfig` where `TagKey` = @p0", key)));

                // A missing file is refused with its name in fourth, and a name that climbs out of
                // the backup folder is refused as well.
                JObject missing = Call(web, "DatabaseResponder", "recovery", "fileName", "missing.sql");
                Assert.False((bool)missing["first"]);
                Assert.Contains("missing.sql", (string)missing["fourth"]);
                Assert.False((bool)Call(web, "DatabaseResponder", "recovery", "fileName", "../Web.config")["first"]);

                // Deletion takes a JSON array of file names; afterwards the file must no longer be
                // listed.
                Assert.True((bool)Call(web, "DatabaseResponder", "deletebackup", "names", Json(file))["first"]);
                Assert.DoesNotContain(file, Call(web, "DatabaseResponder", "getbackupinfo")["second"].Select(f => (string)f["name"]));
            }
        }

        [Fact]
        public void Tables_AreChecked_Repaired_AndOptimized_AndBadOptionsOrTablesAreReported()
        {
            using (var web = Admin())
            {
                // pattern carries check options separated by spaces; on a healthy database no
                // table is reported in second.
                JObject check = Call(web, "DatabaseResponder", "checkalltable", "pattern", "quick medium");
                Assert.True((bool)check["first"]);
                Assert.Empty((JArray)check["second"]);
                Assert.False((bool)Call(web, "DatabaseResponder", "checkalltable", "pattern", "quick  fast")["second"]);
                // With no table broken, repairing all tables answers the nothingneedrepair code in
                // fourth.
                Assert.Equal("nothingneedrepair", (string)Call(web, "DatabaseResponder", "repairalltable")["fourth"]);

                Assert.True((bool)Call(web, "DatabaseResponder", "repairtable", "tableNameStr", "user, role", "pattern", "quick")["second"]);
                Assert.True((bool)Call(web, "DatabaseResponder", "optimizetable", "type", "ALL")["second"]);

                // One unknown table makes the whole optimize report false, and only that table is
                // listed in third; the existing user table is not.
                JObject optimize = Call(web, "DatabaseResponder", "optimizetable", "tableNameStr", "user,nosuchtable");
                Assert.False((bool)optimize["second"]);
                Assert.Equal(new[] { "nosuchtable" }, optimize["third"].Select(t => (string)t["tableName"]));
                // type accepts ALL for every table, while a value such as some is refused.
                Assert.False((bool)Call(web, "DatabaseResponder", "optimizetable", "type", "some")["second"]);
            }
        }

        [Fact]
        public void DbVersion_IsShown_AndAnOlderDatabaseIsUpgradedByItsScript()
        {
            // web never logs in, so it reads the version anonymously and sees the upgrade refused
            // with sw_no_login; only admin performs the upgrade.
            using (var web = new WebClientSession())
            using (var admin = Admin())
            {
                Assert.Equal("1.0.0", (string)Call(web, "DbUpgrade", "getcurrentdbversion")["second"]["versionName"]);
                // The row inserted last is reported as the current version, even though it is
                // lower, and the admin's upgrade then brings the reported version back to 1.0.0.
                Sql("insert into `dbupgrade` (`VersionName`) values ('0.0.0')");
                Assert.Equal("0.0.0", (string)Call(web, "DbUpgrade", "getcurrentdbversion")["second"]["versionName"]);
                Assert.Equal("sw_no_login", (string)Call(web, "DbUpgrade", "dodbupgradestruct")["success"]);

                JObject upgraded = Call(admin, "DbUpgrade", "dodbupgradestruct");
                Assert.True((bool)upgraded["first"], upgraded.ToString());
                Assert.Equal("1.0.0", (string)upgraded["second"]["versionName"]);
                Assert.Equal("1.0.0", (string)Call(web, "DbUpgrade", "getcurrentdbversion")["second"]["versionName"]);
            }
        }

        [Fact]
        public void FaceLogs_WrittenAsPlayersDo_GiveStatistics_Detail_AndExports()
        {
            // Each line is tab-tab separated as time, program, type, file, a 1/0 flag, age and a
            // last field. The first line's time carries a fractional part. The checks below show
            // that flag 1 counts as a man and 0 as a woman.
            string device = Unique("face-");
            Assert.True(new FaceLogService().UploadFace(device, new List<string> {
                "2013-03-05 10:00:00,100\t\tprog1\t\tvideo\t\ta.mp4\t\t1\t\t25\t\tb1",
                "2013-03-05 11:00:00\t\tprog1\t\tvideo\t\ta.mp4\t\t0\t\t35\t\tb1",
                "2013-03-05 12:00:00\t\tprog1\t\timage\t\tb.jpg\t\t0\t\t60\t\tb2" }));
            string[] range = { "data", Json(device), "startDate", "2013-03-05", "endDate", "2013-03-06" };
            using (var web = Admin())
            {
                JObject stat = Call(web, "facelog", "stat", range.Concat(new[] { "resources", "[]", "limit", "10" }).ToArray());
                // The two distinct items, a.mp4 and b.jpg, give a total of 2 in third; the two
                // a.mp4 lines split into one man and one woman.
                Assert.Equal(2, (int)stat["third"]);
                JToken video = stat["second"].Single(s => (string)s["item"] == "a.mp4");
                Assert.Equal(new[] { 2, 1, 1 }, new[] { (int)video["total"], (int)video["manCount"], (int)video["womanCount"] });

                // Filtering by type image leaves only b.jpg.
                JObject byType = Call(web, "facelog", "findstatistics", range.Concat(new[] { "type", "image", "limit", "10" }).ToArray());
                Assert.Equal("b.jpg", (string)byType["second"].Single()["item"]);

                // Ages 35 and 60 fall within 30 to 70 but 25 does not, so the total is 2; limit 1
                // returns only the first row, the age-35 line.
                JObject detail = Call(web, "facelog", "detail", range.Concat(new[] { "minAge", "30", "maxAge", "70", "limit", "1" }).ToArray());
                Assert.Equal(2, (int)detail["third"]);
                Assert.Equal("35", (string)detail["second"].Single()["ageString"]);

                string[] rows = Download(Call(web, "facelog", "exportdetail", range));
                // A header plus the three uploaded lines; the last row is the image line, whose
                // flag 0 is shown as female.
                Assert.Equal(4, rows.Length);
                Assert.EndsWith(",image,b.jpg,female,60,b2", rows[3]);

                // A range outside the uploaded day finds nothing, and the responder answers
                // first=false instead of an empty list.
                JObject across = Call(web, "facelog", "detail", "data", Json(device), "startDate", "2013-02-28", "endDate", "2013-03-01");
                Assert.False((bool)across["first"]);
                // The device's lines hold two item types, video and image.
                Assert.Equal(2, Call(web, "facelog", "facestatitemtype", range)["second"].Count());
            }
        }

        [Fact]
        public void Scheduler_ListsItsEnabledTasks_AndExecutesOne_ButNoUnknownService()
        {
            string expired = Unique("msg"), live = Unique("msg");
            // One message has already expired and the other expires far in the future; running the
            // task must leave only the live one, so the count drops to 1.
            Sql("insert into `message` (`MessageId`, `ExpiredTime`) values (@p0, '2020-01-01'), (@p1, '2099-01-01')", expired, live);
            using (var web = Admin())
            {
                // gettasks answers plain text with one task per line: name, arguments and class
                // separated by tabs.
                Assert.Contains("ClearExpiredMessages\t[]\tMessageService", web.Text("sw.aspx", "responderID", "scheduler", "action", "gettasks").Split('\n'));
                // A successful execute answers an empty body rather than JSON.
                Assert.Equal("", web.Text("sw.aspx", "responderID", "scheduler", "action", "execute", "class", "MessageService", "method", "ClearExpiredMessages"));
                Assert.Equal(1L, Convert.ToInt64(Sql("select count(1) from `message` where `MessageId` in (@p0, @p1)", expired, live)));

                // An unknown class is refused, and fourth names the class that was asked for.
                JObject unknown = Call(web, "scheduler", "execute", "class", "NoSuchService", "method", "Run");
                Assert.False((bool)unknown["first"]);
                Assert.Equal("class=NoSuchService", (string)unknown["fourth"]);
            }
        }

        [Fact]
        public void YesterdaysPlays_AreSummedByTheMediaServersStatisticTask_WithinItsInterval()
        {
            // test.sh gives the media server's StatisticConfiguration an Interval of 20 s.
            string device = Unique("auto-");
            // Ten o'clock yesterday puts the play in a finished day, which the media server's
            // periodic task summarizes without any manual call.
            string played = DateTime.Today.AddDays(-1).AddHours(10).ToString("yyyy-MM-dd HH:mm:ss");
            Assert.True(new LogsService().UploadStatistic(device, new List<string> { played + "\t\tvideo\t\tprog1\t\ta.mp4\t\t12" }));
            // Polls once a second for up to 30 seconds and stops as soon as the hourly table holds
            // a row for the device; a 20-second interval fits at least one run in that wait.
            for (int i = 0; i < 30 && Convert.ToInt64(Sql("select count(1) from `statistics_hour` where `DeviceId` = @p0", device)) == 0; i++) System.Threading.Thread.Sleep(1000);
            // The summed length equals the single play's 12.
            Assert.Equal(12L, Convert.ToInt64(Sql("select `Len` from `statistics_hour` where `DeviceId` = @p0", device)));
        }

        [Fact]
        public void Statistics_OfPlays_Runtime_Online_Actions_AndSends_WithExports()
        {
            string device = Unique("stat-"), account = Unique("acc");
            // The player row uses the device id as both its name and its DeviceId.
            Sql("insert into `player` (`Id`, `Name`, `DeviceId`) values (@p0, @p1, @p1)", Guid.NewGuid().ToString(), device);
            var logs = new LogsService();
            Assert.True(logs.UploadStatistic(device, new List<string> {
                "2013-03-05 10:10:00\t\tvideo\t\tprog1\t\ta.mp4\t\t12", "2013-03-05 10:20:00\t\tvideo\t\tprog1\t\ta.mp4\t\t10", "2013-03-05 11:00:00\t\timage\t\tprog1\t\tb.jpg\t\t5" }));
            Assert.True(logs.UploadAction(device, "interactioninfo", new List<string> { "2013-03-05 12:00:00\t\tclick\t\tprog1\t\tbutton1\t\t0" }));
            Assert.True(new PlayerRuntimeService().AddOne(new PlayerRuntimeModel { Id = Guid.NewGuid().ToString(), DeviceId = device, LogDate = new DateTime(2013, 3, 5, 9, 0, 0), Runtime = 7200 }));
            // Two online spans of 3600 and 600 seconds total the 4200 that the online export and
            // statistics report.
            Sql("insert into `playeronline` (`Id`, `DeviceId`, `LogDate`, `OnlineTime`) values (uuid(), @p0, '2013-03-05 09:00:00', 3600), (uuid(), @p0, '2013-03-05 15:00:00', 600)", device);
            string userId = new UserService().Add(new UserModel { Account = account, Name = "Sender", Password = "Secret1!" }, new List<string>(), new List<string>());
            Sql("insert into `programsend` (`Id`, `Name`, `DeviceId`, `SendUserId`, `SendTime`) values (uuid(), 'Prog One', @p0, @p1, '2013-03-05 08:00:00')", device, userId);
            Sql("insert into `actionlog` (`Id`, `Account`, `UserName`, `Actions`, `Time`) values (uuid(), @p0, 'Sender', 'login', '2013-03-05 07:00:00')", account);

            // range ends at the day's last second; days runs to the next day and adds the date and
            // data type selectors that the grouped statistics take.
            string[] range = { "data", Json(device), "startDate", "2013-03-05", "endDate", "2013-03-05 23:59:59" };
            string[] days = { "treeDeviceIds", Json(device), "deviceIds", Json(device), "startDate", "2013-03-05", "endDate", "2013-03-06", "dateType", "2", "dataType", "2" };
            using (var web = Admin())
            {
                JObject plays = Call(web, "statistics", "stat", range.Concat(new[] { "resources", "[]", "limit", "10" }).ToArray());
                JToken video = plays["second"].Single(s => (string)s["item"] == "a.mp4");
                Assert.Equal(new[] { 2, 22 }, new[] { (int)video["times"], (int)video["len"] });

                // statisticdb starts the daily summary; the loop then polls findstatistics every
                // half second, for up to 30 seconds, until rows appear, and only then is the
                // export checked.
                Assert.True((bool)Call(web, "statistics", "statisticdb", "begin", "2013-03-05", "end", "2013-03-06")["first"]);
                JToken daily = null;
                for (int i = 0; i < 60 && (daily == null || !daily.Any()); i++, System.Threading.Thread.Sleep(500))
                {
                    daily = Call(web, "statistics", "findstatistics", range.Concat(new[] { "limit", "10" }).ToArray())["second"];
                }
                Assert.Equal(new[] { "2013-03-05,a.mp4,video,2,22", "2013-03-05,b.jpg,image,1,5" }, Download(Call(web, "statistics", "exportstatistics", range)).Skip(1));

                // Runtime reports the single 7200-second entry added through PlayerRuntimeService,
                // and the runtime export shows the same value.
                Assert.Equal("7200", (string)Call(web, "statistics", "runtime", range)["second"].Single()["runtime"]);
                Assert.Equal(new[] { "2013-03-05," + device + ",7200" }, Download(Call(web, "statistics", "exportruntime", range)).Skip(1));
                Assert.Equal(new[] { "2013-03-05," + device + ",4200" }, Download(Call(web, "statistics", "exportonlinetime", range)).Skip(1));
                Assert.False((bool)Call(web, "statistics", "runtime", "data", Json(device), "startDate", "2013-02-28", "endDate", "2013-03-01")["first"]);

                JToken online = Call(web, "statistics", "statonlineoffline", days.Concat(new[] { "statType", "OnLineOffLineLongStatDetails" }).ToArray())["second"];
                // The detail rows give 4200 seconds under y and 0 under n.
                Assert.Equal(new[] { "y:4200", "n:0" }, online.Select(d => (string)d["bk3"] + ":" + (int)d["count1"]));
                Assert.Equal(0.5, (double)Call(web, "statistics", "statonlineoffline", days)["second"].Single()["double1"]);

                // The action uploaded as interactioninfo is reported by its target, button1.
                Assert.Equal("button1", (string)Call(web, "statistics", "statplayeraction", days.Concat(new[] { "statType", "PlayerActionDetails" }).ToArray())["second"].Single()["bk3"]);
                Assert.Equal(1, (int)Call(web, "statistics", "statactionlog", days.Concat(new[] { "account", account }).ToArray())["second"].Single()["count1"]);
                // The send appears with the sender's account in bk1, the program name in bk3 and
                // the device in bk5.
                JToken sent = Call(web, "statistics", "statprogramsendlog", days.Concat(new[] { "accounts", Json(account), "statType", "ProgramSendDetails" }).ToArray())["second"].Single();
                Assert.Equal(new[] { account, "Prog One", device }, new[] { (string)sent["bk1"], (string)sent["bk3"], (string)sent["bk5"] });
            }
        }
    }
}
