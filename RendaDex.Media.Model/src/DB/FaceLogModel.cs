/*
 * Defines one raw face-detection log row and three aggregate shapes built from such rows: per-item
 * play statistics, per-device and per-program face counts split by gender, and the same counts
 * without device or program. The classes hold data only; no aggregation happens here.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    public class FaceLogModel
    {
        public string Id { get; set; }
        public string DeviceId { get; set; }
        public string PlayerName { get; set; }
        public DateTime LogDate { get; set; }

        public String Category { get; set; }

        public String ProgramId { get; set; }

        public String ProgramName { get; set; }

        public String ItemType { get; set; }
        public String Item { get; set; }

        /// <summary>
        /// Gender is an int while age is kept as text in AgeString; the numeric meaning of Gender
        /// is set by the code that writes these rows.
        /// </summary>
        public int Gender { get; set; }
        public String AgeString { get; set; }
        public String BatchNo { get; set; }
        public String Bk { get; set; }
        public String Bk1 { get; set; }
        public String Bk2 { get; set; }
    }

    public class LogStatModel
    {
        public String DeviceId { get; set; }
        public String PlayerName { get; set; }
        public String ProgramId { get; set; }
        public String ProgramName { get; set; }
        public String Item { get; set; }
        public int Times { get; set; }
        public int Len { get; set; }
    }

    public class FaceLogStatModel
    {
        public String DeviceId { get; set; }
        public String PlayerName { get; set; }
        public String ProgramId { get; set; }
        public String ProgramName { get; set; }
        public String Item { get; set; }
        public String ItemType { get; set; }
        /// <summary>
        /// Total is stored separately from ManCount and WomanCount, and nothing here ties it to
        /// their sum.
        /// </summary>
        public int Total { get; set; }
        public int ManCount { get; set; }
        public int WomanCount { get; set; }
    }

    public class FaceLogStatisticModel
    {
        public String Item { get; set; }
        public String ItemType { get; set; }
        public int Total { get; set; }
        public int ManCount { get; set; }
        public int WomanCount { get; set; }
    }
}
