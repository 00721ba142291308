/*
 * Feeds LogsService and FaceLogService raw log lines and reads them back by device and date range.
 * Each test uses a random device id so that only its own rows match. The searches run over the day
 * written in the lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Service;
using Xunit;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// The player-log import's services (fields separated by two tabs) on the test host's MariaDB.
    /// </summary>
    public class PlayerLogTests
    {
        /// <summary>
        /// The lines' timestamps fall on this day, so each search runs from it to the next day.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2012, 8, 30);

        private static string NewDevice()
        {
            return "00:11:" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void StatisticLines_AreFoundByDeviceAndDate()
        {
            var logs = new LogsService();
            string device = NewDevice();
            // The third line has no timestamp and is not stored, yet the upload still reports
            // true.
            Assert.True(logs.UploadStatistic(device, new List<string> {
                "2012-08-30 13:23:43,312\t\tvideo\t\tprog1\t\ta.mp4\t\t12.6",
                "2012-08-30 13:25:00\t\timage\t\tprog1\t\tb.jpg",
                "not a log line" }));

            var found = logs.Find(new List<string> { device }, null, Day, Day.AddDays(1));
            Assert.Equal(new[] { "a.mp4", "b.jpg" }, found.Select(l => l.Url));
            // Len is the duration field rounded, so 12.6 becomes 13; a line without that field
            // gets 0.
            Assert.Equal(13, found[0].Len);
            Assert.Equal(0, found[1].Len);
            // LogDate keeps the timestamp without its milliseconds.
            Assert.Equal("2012-08-30 13:23:43", found[0].LogDate);

            int total;
            // FindPage also filters by type, so only the image line counts.
            var page = logs.FindPage(new List<string> { device }, "image", Day, Day.AddDays(1), 0, 10, out total);
            Assert.Equal(1, total);
            Assert.Equal("b.jpg", page.Single().Url);
        }

        [Fact]
        public void DebugAndErrorLines_AreFoundOnceAsRecentDebugs()
        {
            var logs = new LogsService();
            string device = NewDevice();
            string debug = "2012-08-30 13:23:43,312\t\tINFO\t\tplayer started", error = "2012-08-30 13:24:00\t\tdisk full";
            Assert.True(logs.UploadDebug(device, "debug20120830132343.sw", new List<string> { debug }));
            Assert.True(logs.UploadError(device, "error20120830132400.sw", new List<string> { error }));

            // The file names pick which uploads come back. Debug and error lines are returned as
            // the raw lines that were sent.
            var found = logs.FindRecentDebugs(device, new[] { "debug20120830132343.sw", "error20120830132400.sw" }, Day);
            Assert.Equal(new[] { debug, error }, found);
        }

        [Fact]
        public void FaceLines_AreFoundInTheDetailByAge()
        {
            var faces = new FaceLogService();
            string device = NewDevice();
            Assert.True(faces.UploadFace(device, new List<string> {
                "2012-08-30 13:23:43,312\t\tprog1\t\tvideo\t\ta.mp4\t\t1\t\t25\t\tb1",
                "2012-08-30 13:24:00\t\tprog1\t\tvideo\t\ta.mp4\t\t0\t\t60\t\tb1" }));

            // The last two arguments bound the age. 20 to 30 keeps the line with age 25 and drops
            // the one with 60. The field in front of the age, 1 here, becomes Gender.
            var found = faces.FindDetail(new List<string> { device }, "video", Day, Day.AddDays(1), 20, 30);
            Assert.Equal(1, found.Single().Gender);
            Assert.Equal("25", found[0].AgeString);
            Assert.Equal(device, found[0].DeviceId);
        }
    }
}
