/*
 * Accepts face recognition results uploaded by players and serves statistics and detail queries
 * over them. Text records go into date-named log tables and pictures into dated folders on disk.
 * UploadFace parses each tab-separated line and groups the rows by the table name the DAO derives
 * from each line's date, using in-memory DataTables. Only then does it open the connection and
 * create and fill each table in one transaction. UploadFacePicture writes each posted stream to
 * disk after checking that the resolved path stays under the expected folders, and the query
 * methods hand their filters to IFaceLogDAO, with paged ones running a count before fetching the
 * page.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization.Json;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model;
using RendaDex.Media.Model.BLL;
using RendaDex.Media.IDAO;
using RendaDex.Media.NetWork;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Service
{
    public class FaceLogService:BaseService
    {
        IFaceLogDAO daoFaceLog;

        public FaceLogService()
        {
            // The `as` cast leaves daoFaceLog null if GetDAO returns an object of another type.
            daoFaceLog = GetDAO("FaceLogDAO") as IFaceLogDAO;
        }

        /// <summary>
        /// 播放器上传人脸识别日志
        /// </summary>
        /// <param name="deviceID">设备编号</param>
        /// <param name="logs">人脸识别日志</param>
        public bool UploadFace(string deviceID, ICollection<string> logs)
        {
            // A null collection returns false; an empty or fully malformed one still returns true
            // after an empty commit.
            if (logs == null)
            {
                return false;
            }
            DataRow dr = null;
            DateTime logdate = DateTime.Now;
            // Every row gets the lower-cased name of UploadType.Face as its category.
            string category = UploadType.Face.ToString().ToLower();
            string gender = null;
            string agestring = null;
            bool flag = false;
            string[] dataspan = null;
            string tablename = null;
            // One in-memory table per target table name, so lines whose dates map to different
            // tables are inserted separately.
            Dictionary<string, DataTable> dts = new Dictionary<string, DataTable>();
            string logmessage = null;
            using (DbConnection conn = GetConnection())
            {
                foreach (var item in logs)
                {
                    // Fields are separated by two tabs; a line must give exactly 7 parts, in order
                    // date, programId, itemType, item, gender, ageString and batchNo, or it is
                    // skipped.
                    dataspan = item.Split(new string[] { "\t\t" }, StringSplitOptions.None);
                    if (dataspan == null || dataspan.Length != 7)
                    {
                        continue;
                    }
                    flag = false;
                    // A date holding a comma after its first character is cut to its first 19
                    // characters, dropping the milliseconds after the comma; a line whose date
                    // does not parse is skipped.
                    if (dataspan[0].IndexOf(',') > 0)
                    {
                        if (DateTime.TryParse(dataspan[0].Substring(0, 19), out logdate))
                        {
                            flag = true;
                        }
                    }
                    else if (DateTime.TryParse(dataspan[0], out logdate))
                    {
                        flag = true;
                    }
                    if (!flag)
                    {
                        continue;
                    }

                    // The table name depends on the parsed date, so it is taken only after parsing
                    // succeeds.
                    tablename = daoFaceLog.TableName(logdate);

                    if (!dts.ContainsKey(tablename))
                    {
                        // NewMemoryTable supplies the columns the row assignments below rely on.
                        dts.Add(tablename, daoFaceLog.NewMemoryTable(tablename));
                    }

                    dr = dts[tablename].NewRow();
                    dr["logdate"] = logdate;
                    logmessage = dataspan[3];
                    //logdate字符串格式例子：2012-08-30 13:23:43,312
                    if (logmessage.Length > 1000)
                    {
                        // A message longer than 1000 characters keeps its first 999, e.g. 1500
                        // characters become 999; exactly 1000 is kept whole.
                        logmessage = logmessage.Substring(0, 999);
                    }
                    // Each row gets a new GUID in hyphenated "D" form as its id.
                    dr["id"] = Guid.NewGuid().ToString("D");
                    dr["category"] = category;
                    dr["programId"] = dataspan[1];
                    dr["itemType"] = dataspan[2];
                    dr["item"] = logmessage;

                    gender = dataspan[4];
                    dr["gender"] = gender;
                    agestring = dataspan[5];
                    dr["ageString"] = agestring;
                    dr["batchNo"] = dataspan[6];
                    // deviceId comes from the argument, not the line, so all rows of one call
                    // share it.
                    dr["deviceId"] = deviceID;

                    dts[tablename].Rows.Add(dr);
                }
                // Opening is put off until every line has been parsed.
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction transaction = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (KeyValuePair<string, DataTable> kvp in dts)
                    {
                        // Each table is created before its rows are inserted, inside the one
                        // transaction; an exception skips the Commit.
                        daoFaceLog.CreateTable(kvp.Key, conn);
                        daoFaceLog.Insert(kvp.Value, conn);
                    }
                    transaction.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        public bool UploadFacePicture(string deviceID, string logDate, Dictionary<string, MemoryStream> PostFiles_ms)
        {
            try
            {
                DateTime logD = DateTime.MinValue;
                // logDate must be 14 digits in yyyyMMddHHmmss form, e.g. "20120830132343";
                // otherwise false is returned before any file is touched.
                if (string.IsNullOrEmpty(logDate) || !DateTime.TryParseExact(logDate, "yyyyMMddHHmmss", new System.Globalization.CultureInfo("zh-CN"), System.Globalization.DateTimeStyles.None, out logD))
                {
                    return false;
                }

                foreach (var itm in PostFiles_ms)
                {
                    try
                    {
                        // The parts are the fixed folder, the device ID and the year, month and
                        // day, with month and day zero-padded, so the example date gives "2012",
                        // "08" and "30".
                        string[] content = new string[] { "\\opt\\FaceLogPicture", deviceID, logD.Year.ToString().PadRight(4, '0'), logD.Month.ToString().PadLeft(2, '0'), logD.Day.ToString().PadLeft(2, '0') };
                        string webpath = Path.Combine(content);
                        // baseDir and dayDir end with a separator so that the prefix tests below
                        // match whole folder names; a sibling folder such as FaceLogPictureX does
                        // not start with FaceLogPicture plus a separator.
                        string baseDir = AsDirectoryPrefix(Path.GetFullPath(string.Format("{0}\\{1}", Directory.GetParent(FileHelper.AssemblyFolder), content[0])));
                        string dayDir = AsDirectoryPrefix(Path.GetFullPath(string.Format("{0}\\{1}", Directory.GetParent(FileHelper.AssemblyFolder), webpath)));
                        // The file name is the dictionary key; GetFullPath collapses ".." segments
                        // in the device ID or key before the checks below.
                        string pngPath = Path.GetFullPath(string.Format("{0}\\{1}\\{2}", Directory.GetParent(FileHelper.AssemblyFolder), webpath, itm.Key));
                        // A file whose resolved path leaves the day folder, or whose day folder
                        // leaves the base folder, is skipped without error and the result can
                        // still be true.
                        if (!dayDir.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)
                            || !pngPath.StartsWith(dayDir, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        string directory = Path.GetDirectoryName(pngPath);
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }


                        // FileMode.Create overwrites an existing file of the same name.
                        using (var fs = new FileStream(pngPath, FileMode.Create))
                        {
                            var pngPic = itm.Value;
                            pngPic.WriteTo(fs);
                            //写入刷新
                            fs.Flush();
                            //释放内存
                            pngPic.Close();
                            // A written stream is closed and disposed here, so callers cannot
                            // reuse it; streams of skipped files are left open.
                            pngPic.Dispose();
                        }
                    }
                    catch
                    { 
                        
                    }
                }
                // Failures for single files are swallowed by the inner catch, so true means only
                // that the date parsed and the loop ran to its end.
                return true;
            }
            catch
            {
                // Reached when something outside the per-file handling throws, e.g. a null
                // PostFiles_ms in the foreach.
                return false;
            }
        }

        private static string AsDirectoryPrefix(string dir)
        {
            // Trailing separators are trimmed before one is appended, so "C:\a\" and "C:\a" both
            // give "C:\a\".
            return dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 统计日志
        /// </summary>
        public List<FaceLogStatisticModel> FindStatistic(List<String> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return daoFaceLog.FindStatistic(deviceIds, type, startDate, endDate, minAge, maxAge, conn);
            }
        }

        /// <summary>
        /// 统计节目日志
        /// </summary>
        public List<FaceLogStatModel> FindStat(List<String> deviceIds,List<String> resources, DateTime startDate, DateTime endDate,int minAge, int maxAge)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return daoFaceLog.FindStat(deviceIds, resources, startDate, endDate, minAge, maxAge, conn);
            }
        }

        /// <summary>
        /// 分页统计节目日志
        /// </summary>
        public List<FaceLogStatModel> FindStatPage(List<String> deviceIds, List<String> resources, DateTime startDate, DateTime endDate,int minAge, int maxAge, int start,int limit, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // totalCount comes from a separate count query with the same device, resource,
                // date and age filters; the page query then adds start and limit.
                totalCount = daoFaceLog.GetStatCount(deviceIds, resources, startDate, endDate, minAge, maxAge, conn);
                return daoFaceLog.FindStatPage(deviceIds, resources, startDate, endDate, minAge, maxAge, start, limit, conn);
            }
        }

        /// <summary>
        /// 分页统计人脸识别记录
        /// </summary>
        public List<FaceLogStatisticModel> FindStatisticPage(List<String> deviceIds,string type, DateTime startDate, DateTime endDate,int minAge, int maxAge,int start, int limit, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Same count-then-page order, here filtered by type instead of resources.
                totalCount = daoFaceLog.GetStatisticCount(deviceIds, type, startDate, endDate, minAge, maxAge, conn);
                return daoFaceLog.FindStatisticPage(deviceIds, type, startDate, endDate, minAge, maxAge, start, limit, conn);
            }
        }

        /// <summary>
        /// 查询日志详情
        /// </summary>
        public List<FaceLogModel> FindDetail(List<String> deviceIds, string type, DateTime startDate, DateTime endDate, int minAge, int maxAge)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }

                return daoFaceLog.FindDetail(deviceIds, type, startDate, endDate, minAge, maxAge, conn);
            }
        }
        /// <summary>
        /// 分页查询日志详情
        /// </summary>
        public List<FaceLogModel> FindDetailPage(List<String> deviceIds, string type, DateTime startDate,DateTime endDate, int minAge, int maxAge, int start,int limit, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                totalCount = daoFaceLog.GetDetailCount(deviceIds, type, startDate, endDate, minAge, maxAge, conn);
                return daoFaceLog.FindDetailPage(deviceIds, type, startDate, endDate, minAge, maxAge, start, limit, conn);
            }
        }

        /// <summary>
        /// 统计识别的人数
        /// </summary>
        public int GetAllRecordCount()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // Takes no filters, so the DAO's count covers all face records.
                return daoFaceLog.GetAllRecordCount(conn);
            }
        }

        /// <summary>
        /// 统计人脸精准投放统计-年龄
        /// </summary>
        public List<StatModel> FaceStatAge(List<string> deviceIds, DateTime startDate, DateTime endDate)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                // The four FaceStat methods take the same device and date filters and differ only
                // in which DAO grouping they call.
                return daoFaceLog.FaceStatAge(deviceIds,startDate,endDate,conn);
            }
        }
        /// <summary>
        /// 统计人脸精准投放统计-播放器组
        /// </summary>
        public List<StatModel> FaceStatPlayer(List<string> deviceIds, DateTime startDate, DateTime endDate)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                return daoFaceLog.FaceStatPlayer(deviceIds, startDate, endDate, conn);
            }
        }

        /// <summary>
        /// 统计人脸精准投放统计-日期
        /// </summary>
        public List<StatModel> FaceStatTimeGroup(List<string> deviceIds, DateTime startDate, DateTime endDate)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                return daoFaceLog.FaceStatTimeGroup(deviceIds, startDate, endDate, conn);
            }
        }

        /// <summary>
        /// 统计人脸精准投放统计-全部
        /// </summary>
        public List<StatModel> FaceStatItemType(List<string> deviceIds, DateTime startDate, DateTime endDate)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                return daoFaceLog.FaceStatItemType(deviceIds, startDate, endDate, conn);
            }
        }

    }
}
