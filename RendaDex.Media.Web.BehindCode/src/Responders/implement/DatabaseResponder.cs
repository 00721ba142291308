/*
 * Handles database maintenance requests: it lists, creates, restores and deletes .sql backup
 * files, and it checks, repairs and optimizes tables. Process lowercases the action parameter,
 * checks CommonPermission and passes the request to one private handler. That handler fills a
 * ResponseModel and writes it back through ResponseWrite. Backup and Recovery read the connection
 * settings from DatabaseService.GetBaseDir and run the mariadb tools through ExecuteCommand; the
 * table operations call DatabaseService methods instead. First is false after a caught exception,
 * and in Backup and Recovery also after a failed command or a bad file name, while table handlers
 * report a rejected argument or failed operation as First true with Second false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using NLog;
using RendaDex.Media.Model;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Model.Web;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Model.BLL;
using RendaDex.Media.Service;
namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class DatabaseResponder : BaseResponder, IResponder
    {
        public string ID
        {
            get { return "DatabaseResponder"; }
        }

        public void Process()
        {
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;
            // The action parameter must be present, since ToLower is called on it directly;
            // because it is lowercased, "Backup" and "BACKUP" both reach the same case.
            var action = request.Params.Get("action").ToLower();
            switch (action)
            {
                case "getbackupinfo":
                    // Each case checks CommonPermission with the same arguments first; when the
                    // check fails, no handler runs.
                    if (CheckPermission(CommonPermission, true))
                        GetBackupInfo(request, response);
                    break;
                case "backup":
                    if (CheckPermission(CommonPermission, true))
                        Backup(request, response);
                    break;
                case "recovery":
                    if (CheckPermission(CommonPermission, true))
                        Recovery(request, response);
                    break;
                case "checkalltable":
                    if (CheckPermission(CommonPermission, true))
                        CheckAllTable(request, response);
                    break;
                case "repairtable":
                    if (CheckPermission(CommonPermission, true))
                        RepairTable(request, response);
                    break;
                case "repairalltable":
                    if (CheckPermission(CommonPermission, true))
                        RepairAllTable(request, response);
                    break;
                case "optimizetable":
                    if (CheckPermission(CommonPermission, true))
                        OptimizeTable(request, response);
                    break;
                case "deletebackup":
                    if (CheckPermission(CommonPermission, true))
                        DeleteBackUp(request, response);
                    break;
                default:
                    // Any action not listed above goes to ActionNotFound with its lowercased
                    // value.
                    ActionNotFound(action);
                    break;
            }
        }

        private void GetBackupInfo(HttpRequest request, HttpResponse response)
        {
            var resp = new ResponseModel();
            try
            {              
                // Backup appends file names directly to BackupPath, so BackupPath ends in a
                // separator. For such a path GetDirectoryName yields the backup folder itself,
                // which is therefore created before DirectoryInfo lists it.
                if (!Directory.Exists(Path.GetDirectoryName(request.MapPath(WebConfiguration.BackupPath))))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(request.MapPath(WebConfiguration.BackupPath)));
                }
                
                
                var dirInfo = new DirectoryInfo(request.MapPath(WebConfiguration.BackupPath));

                List<object> lstFileInfo = new List<object>();
              
                // Only bare file names are returned, without paths; an empty folder still gives
                // First true with an empty list.
                foreach (var item in dirInfo.GetFiles("*.sql"))
                {
                    lstFileInfo.Add(new { Name = item.Name });
                }

                resp.First = true;
                resp.Second = lstFileInfo;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }
            ResponseWrite(resp);
        }

        /// <summary>
        /// Words accepted in a check pattern, compared after lowercasing; they are the option
        /// keywords of MariaDB's CHECK TABLE. CheckAllTable and the checkPattern of RepairAllTable
        /// validate against this array.
        /// </summary>
        public string[] patternArr = new string[] { "quick", "fast", "medium", "extended", "changed" };

        /// <summary>
        /// Words accepted in a repair pattern, the QUICK and EXTENDED options of REPAIR TABLE;
        /// RepairTable and the repairPattern of RepairAllTable validate against this array.
        /// </summary>
        public string[] repairPatternArr = new string[] { "quick", "extended" };

        /// <summary>
        /// Dumps the configured database to a new timestamped .sql file in the backup folder by
        /// running mariadb-dump through the shell.
        /// </summary>
        private void Backup(HttpRequest request, HttpResponse response)
        {
            var resp = new ResponseModel();

            try
            {
                var databaseService = new DatabaseService();
                string dbBackup;
                // GetBaseDir returns the database install folder and hands the connection string
                // back through dbBackup; both feed the command below.
                var baseDir = databaseService.GetBaseDir(out dbBackup);

                // Each segment is matched by a lowercase key substring and loses its "key="
                // prefix, so "port=3306" yields "3306". When several segments contain the same key
                // word, the last one wins. Recovery parses the string the same way, so the two
                // must change together.
                var baseSettingArr = dbBackup.Split(';');
                var serve = "";
                var port = "";
                var database = "";
                var user = "";
                var password = "";
                foreach (var setting in baseSettingArr)
                {
                    if (setting.Contains("server"))
                        serve = setting.Replace("server=", "");
                    if (setting.Contains("port"))
                        port = setting.Replace("port=", "");
                    if (setting.Contains("database"))
                        database = setting.Replace("database=", "");
                    if (setting.Contains("user id"))
                        user = setting.Replace("user id=", "");
                    if (setting.Contains("password"))
                        password = setting.Replace("password=", "");
                }

                // The name is the database name, an underscore and 14 digits of local time down to
                // the second. Two backups in the same second map to the same file, and the '>'
                // redirection then truncates it.
                var physicalFileName = WebConfiguration.BackupPath + database + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".sql";

                // The cd makes the dump tool resolve from the database's bin folder, and the
                // account is the connection string's. --routines and --triggers put stored routines
                // and triggers into the dump. The shell performs the '>' redirection, so the target
                // folder must already exist.
                var command = string.Format(
                  "cd {1} && mariadb-dump -h{2} -P{3} -u{6} -p{7} --routines --triggers {4} > {5}",
                  baseDir.Split(':')[0],
                  baseDir + "/bin",
                  serve,
                  port,
                  database,
                  request.MapPath(physicalFileName),
                  user,
                  password);

                //文件夹不存在就创建一个
                if (!Directory.Exists(Path.GetDirectoryName(request.MapPath(physicalFileName))))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(request.MapPath(physicalFileName)));
                }

                // Unlike the table handlers, First here is the command's outcome, and Fourth
                // carries the stderr text on failure.
                var execuResult = ExecuteCommand(command);
                resp.First = execuResult.Result;
                resp.Fourth = execuResult.Message;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp);
        }

        /// <summary>
        /// Restores the configured database from a named backup file by feeding the file to the
        /// mariadb client on stdin.
        /// </summary>
        private void Recovery(HttpRequest request, HttpResponse response)
        {
            var resp = new ResponseModel();

            try
            {

                // The name is relative to the backup folder, as listed by GetBackupInfo.
                var physicalFileName = request.Params.Get("fileName");

                // The pattern allows only letters, digits, underscore, hyphen and dot, so the name
                // holds no separators or spaces before it is placed into the shell command.
                if (string.IsNullOrEmpty(physicalFileName) || !Regex.IsMatch(physicalFileName, @"^[\w\-.]+$"))
                {
                    resp.First = false;
                    resp.Fourth = Translate("argumentnotright");
                    ResponseWrite(resp);
                    return;
                }

                var databaseService = new DatabaseService();
                string dbBackup;
                var baseDir = databaseService.GetBaseDir(out dbBackup);

                var baseSettingArr = dbBackup.Split(';');
                var serve = "";
                var port = "";
                var database = "";
                var user = "";
                var password = "";
                foreach (var setting in baseSettingArr)
                {
                    if (setting.Contains("server"))
                        serve = setting.Replace("server=", "");
                    if (setting.Contains("port"))
                        port = setting.Replace("port=", "");
                    if (setting.Contains("database"))
                        database = setting.Replace("database=", "");
                    if (setting.Contains("user id"))
                        user = setting.Replace("user id=", "");
                    if (setting.Contains("password"))
                        password = setting.Replace("password=", "");
                }

                // The file's existence is not checked here. If it is missing, the shell's '<'
                // redirection fails, writes to stderr, and ExecuteCommand reports failure.
                var fileName = WebConfiguration.BackupPath + physicalFileName;

                var command = string.Format(
                   "cd {1} && mariadb -h{2} -P{3} -u{6} -p{7} {4} < {5}",
                    baseDir.Split(':')[0],
                    baseDir + "/bin",
                    serve,
                    port,
                    database,
                    request.MapPath(fileName),
                    user,
                    password);

                // The restore runs the backup's SQL against the database named in the connection
                // string.
                var execuResult = ExecuteCommand(command);
                resp.First = execuResult.Result;
                resp.Fourth = execuResult.Message;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp);
        }

        private void CheckAllTable(HttpRequest request, HttpResponse response)
        {
            var resp = new ResponseModel();

            try
            {
                // A missing pattern becomes "", which skips validation.
                var pattern = request.Params["pattern"] == null ? "" : request.Params["pattern"];

                var patternStr = pattern.ToLower();

                var patternSplitArr = patternStr.Split(' ');

                // The pattern is split on single spaces and every word must be in patternArr.
                // "quick changed" passes, but "quick  changed" with two spaces yields an empty
                // word and is rejected. Except also removes duplicates, so "quick quick" passes.
                if (pattern != "" && patternSplitArr.Except(patternArr).Any())
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Fourth = string.Format("{0}, {1}（quick fast medium extended changed）", Translate("patternnotright"), Translate("mustbeoneof"));
                    ResponseWrite(resp);
                    return;
                }

                var databaseService = new DatabaseService();
                // The service receives the pattern as sent, not the lowercased copy.
                // RepairAllTable treats the returned entries as names of tables to repair.
                var resultList = databaseService.CheckAllTable(pattern);

                resp.First = true;
                resp.Second = resultList;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp);
        }

        private void RepairTable(HttpRequest request, HttpResponse response)
        {
            var resp = new ResponseModel();

            try
            {
                var pattern = request.Params["pattern"] == null ? "" : request.Params["pattern"];

                var patternStr = pattern.ToLower();
                var patternSplitArr = patternStr.Split(' ');

                // Same validation as CheckAllTable, but against repairPatternArr.
                if (pattern != "" && patternSplitArr.Except(repairPatternArr).Any())
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Fourth = string.Format("{0}, {1}（quick extended）", Translate("patternnotright"), Translate("mustbeoneof"));
                    ResponseWrite(resp);
                    return;
                }

                var tableNameStr = request.Params["tableNameStr"];
                var tableNameCombin = "";

                // A missing tableNameStr throws at Split, which ends in the catch with First
                // false.
                var tableNameArr = tableNameStr.Split(',');

                foreach (var item in tableNameArr)
                {
                    // Each name is trimmed, its backticks are doubled and it is wrapped in
                    // backticks, so " a, b`c" becomes "`a`,`b``c`" after the trailing comma is
                    // removed.
                    tableNameCombin += "`" + item.Trim().Replace("`", "``") + "`,";
                }

                var databaseService = new DatabaseService();
                var repairResult = databaseService.RepairTable(tableNameCombin.TrimEnd(','), pattern);

                // Only the results whose OperationResult is false are kept; their table names are
                // joined for the message.
                var failureResultList = repairResult.Where(o => !o.OperationResult).ToList();
                var failureResult = "";

                foreach (var item in failureResultList)
                {
                    failureResult += item.TableName + ",";
                }

                // A partial failure still gives First true, with Second false, the failed results
                // in Third and their names in Fourth.
                if (failureResult != "")
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Third = failureResultList;
                    resp.Fourth = failureResult.TrimEnd(',') + "，" + Translate("repairfailed");
                    ResponseWrite(resp);
                    return;
                }

                resp.First = true;
                resp.Second = true;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp);
        }

        private void RepairAllTable(HttpRequest request, HttpResponse response)
        {
            var resp = new ResponseModel();

            try
            {
                // The check pattern is validated against patternArr and the repair pattern against
                // repairPatternArr, each in the same way as in CheckAllTable.
                var checkPattern = request.Params["checkPattern"] == null ? "" : request.Params["checkPattern"];

                var checkPatternStr = checkPattern.ToLower();

                var checkPatternSplitArr = checkPatternStr.Split(' ');

                if (checkPattern != "" && checkPatternSplitArr.Except(patternArr).Any())
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Fourth = string.Format("checkPattern {0}, {1}（quick fast medium extended changed）", Translate("argumentnotright"), Translate("mustbeoneof"));
                    ResponseWrite(resp);
                    return;
                }

                var repairPattern = request.Params["repairPattern"] == null ? "" : request.Params["repairPattern"];
                var repairPatternStr = repairPattern.ToLower();
                var repairPatternSplitArr = repairPatternStr.Split(' ');
                if (repairPattern != "" && repairPatternSplitArr.Except(repairPatternArr).Any())
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Fourth = string.Format("repairPattern {0}, {1}（quick extended）", Translate("argumentnotright"), Translate("mustbeoneof"));
                    ResponseWrite(resp);
                    return;
                }

                var tableNameCombin = "";
                var databaseService = new DatabaseService();
                // The check runs first, and its result decides which tables are repaired.
                var checkResult = databaseService.CheckAllTable(checkPattern);

                // No entries means there is nothing to repair; this is reported as First true and
                // Second false, not as an error.
                if (checkResult == null || checkResult.Count == 0)
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Fourth = Translate("nothingneedrepair");
                    ResponseWrite(resp);
                    return;
                }

                foreach (var item in checkResult)
                {
                    tableNameCombin += "`" + item + "`,";
                }

                // Every listed table is repaired in one call.
                var repairResult = databaseService.RepairTable(tableNameCombin.TrimEnd(','), repairPattern);

                var failureResultList = repairResult.Where(o => !o.OperationResult).ToList();
                var failureResult = "";
                foreach (var item in failureResultList)
                {
                    failureResult += item.TableName + ",";
                }

                // Unlike RepairTable, Third is not set here, so the caller receives the failed
                // names only inside Fourth.
                if (failureResult != "")
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Fourth = failureResult.TrimEnd(',') + "，" + Translate("repairfailed");
                    ResponseWrite(resp);
                    return;
                }

                resp.First = true;
                resp.Second = true;

            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp);
        }

        private void OptimizeTable(HttpRequest request, HttpResponse response)
        {
            var resp = new ResponseModel();

            try
            {
                // type may be "all" to optimize without naming tables; otherwise tableNameStr
                // lists the tables.
                var type = request.Params["type"];
                var tableNameStr = request.Params["tableNameStr"];

                // Both values blank is rejected first. The next check therefore runs only when at
                // least one is set: if tableNameStr is blank, type is set, so type.ToLower cannot
                // meet null. For example, type "ALL" with no tables passes; type "x" with no
                // tables is rejected.
                if (String.IsNullOrWhiteSpace(type) && String.IsNullOrWhiteSpace(tableNameStr))
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Fourth = string.Format("{0}、{1}", Translate("optimizetype"), Translate("tablenamecantallbaempty"));
                    ResponseWrite(resp);
                    return;
                }

                if (String.IsNullOrWhiteSpace(tableNameStr) && type.ToLower() != "all")
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Fourth = string.Format("{0}: {1}", Translate("error"), Translate("optimizetype"));
                    ResponseWrite(resp);
                    return;
                }

                

                var databaseService = new DatabaseService();

                // Both raw values go to the service; type may still be null when table names are
                // given.
                var optimizeTable = databaseService.OptimizeTable(type, tableNameStr);

                // As in RepairTable, failures keep First true and return the failed results in
                // Third.
                var failureResultList = optimizeTable.Where(o => !o.OperationResult).ToList();
                var failureResult = "";

                foreach (var item in failureResultList)
                {
                    failureResult += item.TableName + ",";
                }

                if (failureResult != "")
                {
                    resp.First = true;
                    resp.Second = false;
                    resp.Third = failureResultList;
                    resp.Fourth = string.Format("{0}, {1}", failureResult.TrimEnd(','), tr("optimizationfailed"));
                    ResponseWrite(resp);
                    return;
                }

                resp.First = true;
                resp.Second = true;
            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp);

        }

        private void DeleteBackUp(HttpRequest request, HttpResponse response)
        {
            var resp = new ResponseModel();

            try
            {
                // names is a JSON array of file names relative to the backup folder.
                var names = JsonHelper.DeserializeObject<List<string>>(request.Params.Get("names"));
                
               

                var baseDir = request.MapPath(WebConfiguration.BackupPath);



                // The trailing separator keeps the prefix test below exact. Without it, a root of
                // "/data/backup" would also match "/data/backup2/x.sql".
                var rootDir = Path.GetFullPath(baseDir);
                if (!rootDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !rootDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    rootDir += Path.DirectorySeparatorChar;
                }

                foreach (var n in names)
                {
                    // Empty and absolute names are skipped silently.
                    if (string.IsNullOrEmpty(n) || Path.IsPathRooted(n))
                    {
                        continue;
                    }

                    // GetFullPath resolves ".." segments, so "../x.sql" lands outside the root and
                    // fails the next test. Names that point into subfolders stay inside and pass.
                    var fileName = Path.GetFullPath(baseDir + n);

                    // The prefix test ignores case.
                    if (!fileName.StartsWith(rootDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Names of missing files are ignored, and First is true whether or not
                    // anything was deleted.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }

                resp.First = true;


            }
            catch (Exception ex)
            {
                nlog.Error(ex);
                resp.First = false;
                resp.Fourth = ex.Message;
            }

            ResponseWrite(resp);
        }

        /// <summary>
        /// 同步调用执行cmd命令
        /// </summary>
        /// <param name="command">要执行的命令</param>
        public BusinessResultModel ExecuteCommand(string command)
        {
            // Starting the shell and writing to it both run inside the try, so a failure to start
            // also comes back as Result false with the exception message.
            var resultModel = new BusinessResultModel();
            try
            {
                // Runs the command in the shell by writing it to stdin. Success is judged only from
                // stderr; stdout is not read.
                var myPro = new Process();
                //指定启动进程是调用的应用程序
                var psi = new ProcessStartInfo("/bin/sh");
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardError = true;
                myPro.StartInfo = psi;
                myPro.Start();

                // "; exit" closes the shell after the command whatever its result, so WaitForExit
                // can return.
                myPro.StandardInput.WriteLine(command + " ; exit ");
                myPro.StandardInput.AutoFlush = true;
                myPro.WaitForExit();

                // Stderr is read only after the process has exited, and it is the only input to
                // the result below.
                var errorMsg = myPro.StandardError.ReadToEnd();

                // mariadb and mariadb-dump write warnings to stderr even when they succeed. Stderr text
                // containing "Warning" is therefore counted as success.
                if (!String.IsNullOrWhiteSpace(errorMsg) && !errorMsg.Contains("Warning"))
                {
                    // The raw stderr text becomes the message that Backup and Recovery put into
                    // Fourth.
                    resultModel.Result = false;
                    resultModel.Message = errorMsg;
                    return resultModel;
                }

                // Message is not assigned on success.
                resultModel.Result = true;
                return resultModel;
            }
            catch (Exception ex)
            {
                resultModel.Result = false;
                resultModel.Message = ex.Message;
                return resultModel;
            }

        }
    }
}
