/*
 * Turns tab-delimited log lines uploaded by a device into DataTable rows and inserts them through
 * the logs and debugs DAOs. It also wraps the DAO queries that read, count and clear those logs.
 * Each upload method splits every line on a double tab, takes a timestamp from the first field and
 * skips lines whose field count or timestamp does not fit. Statistic and action uploads group rows
 * by the table name the logs DAO derives from each row's timestamp, so one batch can reach several
 * tables. Debug and error uploads share one instance-level table, and every write runs inside a
 * RepeatableRead transaction that is committed before true is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.Service
{
    public class LogsService : BaseService
    {
        #region constants
        /// <summary>
        /// Captures the first run of 14 consecutive digits in a string as group d; UploadDebug
        /// applies it to the uploaded filename and uses only the first four digits of the match.
        /// </summary>
        private const string FileNameDateMatch = @"(?<d>\d{14})";
        #endregion

        #region private fields
        private ILogsDAO daoLogs;
        private IDebugsDAO daoDebugs;
        /// <summary>
        /// Rebuilt by UploadModel on every call from the table name for the current time, so it
        /// holds only that call's rows.
        /// </summary>
        private DataTable tableLog;
        /// <summary>
        /// Created once in the constructor and shared by UploadDebug and UploadError, which both
        /// clear and refill it, so its rows belong to whichever of those calls ran last on this
        /// instance.
        /// </summary>
        private DataTable tableDebug;
        private IPlayerAttributeDAO attrDAO;
        #endregion

        #region constructor
        public LogsService()
        {
            // Each DAO is looked up by name and cast with as, so a lookup that yields another type
            // leaves the field null; daoDebugs is dereferenced a few lines down, so that case
            // surfaces during construction.
            daoLogs = GetDAO("LogsDAO") as ILogsDAO;
            daoDebugs = GetDAO("DebugsDAO") as IDebugsDAO;
            attrDAO = GetDAO("PlayerAttributeDAO") as IPlayerAttributeDAO;
            tableDebug = daoDebugs.NewMemoryTable();            
        }
        #endregion

        #region public functions
        /// <summary>
        /// 上传播放统计信息
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="logs"></param>
        /// <returns></returns>
        public bool UploadStatistic(string deviceID, ICollection<string> logs)
        {
            // A null collection is the only case reported as false; an empty one goes on, opens a
            // transaction with nothing to insert and returns true.
            if (logs == null)
            {
                return false;
            }

            DataRow row = null;
            // d is overwritten by every TryParse, and a failed parse sets it to DateTime.MinValue,
            // so it is only read after isOK confirms a successful parse.
            DateTime d = DateTime.Now;
            long len = 0;
            bool isOK = false;
            string[] values;
            // Keyed by the table name the logs DAO gives for a row's timestamp; each key gets its
            // own in-memory table from NewMemoryTable so its rows match that table, and a batch
            // spanning several tables writes to each of them.
            Dictionary<string, DataTable> tables = new Dictionary<string, DataTable>();
            string tableName;

            using (DbConnection cn = GetConnection())
            {
                #region 过滤数据, 并按日期拆分统计表
                foreach (string s in logs)
                {
                    // StringSplitOptions.None keeps empty fields, so positions stay fixed: a line
                    // with an empty program field still yields the same number of parts.
                    values = s.Split(new string[] { "\t\t" }, StringSplitOptions.None);
                    // Four fields means no length value was sent; five adds the length. Any other
                    // count drops the line silently.
                    if (values == null || (values.Length != 4 && values.Length != 5))
                    {
                        continue;
                    }

                    isOK = false;
                    // A comma after the first character means only the first 19 characters, the
                    // length of a yyyy-MM-dd HH:mm:ss stamp, are parsed and the rest is dropped; a
                    // comma at position 0 or no comma sends the whole field to the parser.
                    if (values[0].IndexOf(',') > 0)
                    {
                        if (DateTime.TryParse(values[0].Substring(0, 19), out d))
                        {
                            isOK = true;                            
                        }
                    }
                    else
                    {
                        if (DateTime.TryParse(values[0], out d))
                        {
                            isOK = true;                            
                        }
                    }

                    // Lines whose timestamp does not parse add no row, so the stored count can be
                    // lower than the number of lines sent.
                    if (isOK)
                    {
                        tableName = daoLogs.TableName(d);
                        if (!tables.ContainsKey(tableName))
                        {
                            tables.Add(tableName, daoLogs.NewMemoryTable(tableName));
                        }
                        row = tables[tableName].NewRow();
                        row["logdate"] = d;
                        row["category"] = "statistic";
                        row["itemtype"] = values[1];
                        row["programID"] = values[2];
                        row["item"] = values[3];
                        len = 0;
                        // The fifth field is read as a double and rounded to whole units;
                        // Math.Round defaults to banker's rounding, so 2.5 becomes 2 and 3.5
                        // becomes 4. A missing or unparseable field leaves len at 0.
                        if (values.Length == 5)
                        {
                            double dLen = 0;
                            if (double.TryParse(values[4], out dLen))
                            {
                                len = (long)Math.Round(dLen, 0);
                            }
                        }
                        row["len"] = len;
                        row["deviceID"] = deviceID;
                        tables[tableName].Rows.Add(row);
                    }
                }
                #endregion

                // All rows are prepared before the connection is opened; the state check avoids
                // calling Open on a connection that GetConnection already opened, which would
                // throw.
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                // CreateTable is called for each key before its Insert, all within one
                // transaction; if any DAO call throws, Commit is never reached and the exception
                // propagates instead of a false result.
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (KeyValuePair<string, DataTable> kvp in tables)
                    {
                        daoLogs.CreateTable(kvp.Key, cn);
                        daoLogs.Insert(kvp.Value, cn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 上传Debug日志
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="filename"></param>
        /// <param name="logs"></param>
        /// <returns></returns>
        public bool UploadDebug(string deviceID, string filename, ICollection<string> logs)
        {
            // Clearing happens before the null check, so even a call that returns false empties
            // the rows left by an earlier debug or error upload.
            tableDebug.Clear();
            if (logs == null)
            {
                return false;
            }

            DataRow row = null;
            string[] values;
            DateTime d = DateTime.MinValue;
            bool isOK = false;

            using (DbConnection cn = GetConnection())
            {
                #region 数据过滤
                foreach (string s in logs)
                {
                    row = tableDebug.NewRow();
                    // At least three fields are required and extra fields are allowed, because the
                    // split parts are only used for the timestamp; the whole original line is
                    // stored as content.
                    values = s.Split(new string[] { "\t\t" }, StringSplitOptions.None);
                    if (values == null || values.Length < 3)
                    {
                        continue;
                    }

                    isOK = false;
                    if (values[0].IndexOf(',') > 0)
                    {
                        if (DateTime.TryParse(values[0].Substring(0, 19), out d))
                        {
                            isOK = true;
                        }
                    }
                    else if (values[0].Length == 14)
                    {
                        // For a 14-character first field without a usable comma, the first four
                        // digits of the filename's first 14-digit run, a '-' and the field are
                        // joined and that string is parsed; a filename without such a run drops
                        // the line.
                        Regex regex = new Regex(FileNameDateMatch);
                        var matches = regex.Matches(filename);
                        if (matches.Count > 0)
                        {
                            string datetime = matches[0].Groups["d"].Value.Substring(0, 4);
                            if (DateTime.TryParse(string.Format("{0}-{1}", datetime, values[0]), out d))
                            {
                                isOK = true;
                            }
                        }
                    }
                    else
                    {
                        if (DateTime.TryParse(values[0], out d))
                        {
                            isOK = true;
                        }
                    }

                    if (isOK)
                    {
                        // item holds the filename, which keeps entries from different files of one
                        // device apart; content keeps the full unsplit line.
                        row["debugdate"] = d;
                        row["item"] = filename;
                        row["content"] = s;
                        row["deviceID"] = deviceID;
                        tableDebug.Rows.Add(row);
                    }
                }
                #endregion
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The whole shared table goes to the DAO in one call; when no line parsed, it
                    // is called with an empty table and the method still returns true.
                    daoDebugs.Insert(tableDebug, cn);
                    trans.Commit();
                    return true;
                }
            }
        }        

        /// <summary>
        /// 上传Error日志
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="filename"></param>
        /// <param name="logs"></param>
        /// <returns></returns>
        public bool UploadError(string deviceID, string filename, ICollection<string> logs)
        {
            // Writes through the same table and the same debugs DAO as UploadDebug, with the same
            // columns, so the filename stored in item is what separates error rows from debug
            // rows.
            tableDebug.Clear();
            if (logs == null)
            {
                return false;
            }

            DataRow row = null;
            string[] values;
            DateTime d = DateTime.MinValue;
            bool isOK = false;

            using (DbConnection cn = GetConnection())
            {
                #region 数据过滤
                foreach (string s in logs)
                {
                    row = tableDebug.NewRow();
                    // RemoveEmptyEntries drops empty fields, so a line with an empty field between
                    // two double tabs gives two parts here where UploadDebug's None option gives
                    // three; two non-empty fields are enough.
                    values = s.Split(new string[] { "\t\t" }, StringSplitOptions.RemoveEmptyEntries);
                    if (values == null || values.Length < 2)
                    {
                        continue;
                    }

                    isOK = false;
                    // There is no filename-based year fallback here; a first field without a comma
                    // must parse as a timestamp on its own.
                    if (values[0].IndexOf(',') > 0)
                    {
                        if (DateTime.TryParse(values[0].Substring(0, 19), out d))
                        {
                            isOK = true;
                        }
                    }                    
                    else
                    {
                        if (DateTime.TryParse(values[0], out d))
                        {
                            isOK = true;
                        }
                    }

                    if (isOK)
                    {
                        row["debugdate"] = d;
                        row["item"] = filename;
                        row["content"] = s;
                        row["deviceID"] = deviceID;
                        tableDebug.Rows.Add(row);
                    }
                }
                #endregion
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    daoDebugs.Insert(tableDebug, cn);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 上传Model日志
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="category"></param>
        /// <param name="logs"></param>
        /// <returns></returns>
        public bool UploadModel(string deviceID, string category, ICollection<string> logs)
        {
            if (logs == null)
            {
                return false;
            }

            // The target table is chosen from the time of the call, not from anything in the
            // lines, so the whole batch lands in one table.
            string tableName = daoLogs.TableName(DateTime.Now);
            tableLog = daoLogs.NewMemoryTable(tableName);
            DataRow row = null;

            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                #region 数据中转
                foreach (string s in logs)
                {
                    // Each line is stored whole as item under the caller's category with no
                    // splitting or filtering; logdate reads the clock separately for every row, so
                    // stamps within one batch can differ slightly.
                    row = tableLog.NewRow();
                    row["logdate"] = DateTime.Now;
                    row["category"] = category;
                    row["item"] = s;
                    row["deviceID"] = deviceID;
                    tableLog.Rows.Add(row);
                }
                #endregion
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    daoLogs.CreateTable(tableName, cn);
                    daoLogs.Insert(tableLog, cn);
                    trans.Commit();
                    return true;
                }
            }
        }        
        #endregion
        /// <summary>
        /// Works like UploadStatistic but takes the category from the caller, requires exactly five
        /// fields and always parses only the first 19 characters of the timestamp field, whether or
        /// not a comma follows.
        /// </summary>
        public bool UploadAction(string deviceID, string category, ICollection<string> logs)
        {
            if (logs == null)
            {
                return false;
            }

            DataRow row = null;            
            DateTime d = DateTime.Now;
            long len = 0;            
            string[] values;
            Dictionary<string, DataTable> tables = new Dictionary<string, DataTable>();
            string tableName;

            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }

                #region 数据中转
                foreach (string s in logs)
                {
                    values = s.Split(new string[] { "\t\t" }, StringSplitOptions.None);                    
                    if (values == null || values.Length != 5)
                    {
                        continue;
                    }
                    // Lines whose timestamp does not parse are skipped before any table is chosen
                    // for them.
                    if (!DateTime.TryParse(values[0].Substring(0, 19), out d))
                    {
                        continue;
                    }
                    tableName = daoLogs.TableName(d);
                    if (!tables.ContainsKey(tableName))
                    {
                        tables.Add(tableName, daoLogs.NewMemoryTable(tableName));                        
                    }
                    row = tables[tableName].NewRow();
                    row["logdate"] = d;
                    row["category"] = category;
                    row["itemtype"] = values[1];
                    row["programID"] = values[2];
                    row["item"] = values[3];
                    // The length must be an integer string: long.TryParse rejects "12.5" and 0 is
                    // stored, whereas UploadStatistic would round it to 12.
                    if (!long.TryParse(values[4], out len))
                    {
                        len = 0;
                    }
                    row["len"] = len;
                    row["deviceID"] = deviceID;
                    tables[tableName].Rows.Add(row);
                }
                #endregion
                // Commit runs only after every grouped table has been created and filled.
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (KeyValuePair<string, DataTable> kvp in tables)
                    {
                        daoLogs.CreateTable(kvp.Key, cn);
                        daoLogs.Insert(kvp.Value, cn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 查找硬件信息（最后一次上传的）
        /// </summary>
        /// <param name="deviceIds">需要查找的播放器的Id列表</param>
        /// <returns></returns>
        public List<Tuple<string,string>> FindHardwareInfo(List<string> deviceIds)
        {
            // Reads run without a transaction; the connection is opened only if needed and
            // disposed when the method returns, as in the other read methods below.
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return daoLogs.FindHardwareInfo(deviceIds, cn);
            }
        }

        /// <summary>
        /// 创建统计表
        /// </summary>
        /// <param name="name">统计表名称</param>
        /// <returns></returns>
        public bool CreateTable(string name)
        {
            // Exposes the DAO's CreateTable on its own connection outside any transaction and
            // returns the DAO's result unchanged.
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return daoLogs.CreateTable(name, cn);
            }
        }

        public List<LogModel> Find(List<string> deviceIds, string type, DateTime start, DateTime end)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return daoLogs.Find(deviceIds, type, start, end, cn);
            }
        }

        /// <summary>
        /// totalCount is filled by the DAO through the out parameter next to the page chosen by
        /// start and limit.
        /// </summary>
        public List<LogModel> FindPage(List<string> deviceIds, string type, DateTime startDate, DateTime endDate, int start, int limit, out int totalCount)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return daoLogs.FindPage(deviceIds, type, startDate, endDate, start, limit, out totalCount, cn);
            }
        }

        /// <summary>
        /// The DAO takes start before the filenames, the reverse of this method's parameter order.
        /// </summary>
        public List<string> FindRecentDebugs(string deviceId, string[] filenames, DateTime start)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return daoDebugs.FindRecent(deviceId, start, filenames, cn);
            }
        }

        /// <summary>
        /// Both UploadDebug and UploadError write through the debugs DAO, and that is the DAO whose
        /// Clear runs here for the given device, inside a committed transaction.
        /// </summary>
        public void ClearDebugAndErrorLogs(string deviceId)
        {            
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    daoDebugs.Clear(deviceId, cn);                    
                    trans.Commit();
                }
            }
        }

        public int GetAllRecordCount()
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return daoLogs.GetAllRecordCount(cn);                
            }
        }
    }
}
