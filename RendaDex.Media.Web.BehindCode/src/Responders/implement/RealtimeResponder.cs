/*
 * Serves realtime statistics requests. Process reads the action parameter and, after a permission
 * check, hands the request to a handler that reports hardware snapshots or summed action counts
 * for the requested devices. Each handler first builds the set of players the session user may
 * see: groups from UserService, a default group and ungrouped players. It then keeps only
 * requested device ids found there and reads either LogsService results or per-day text files
 * under a configured folder, with one subfolder per URL-encoded device id. Every handler wraps its
 * work in a try block and finishes by passing a ResponseModel to ResponseWrite, with First
 * reporting success and Second holding the result list.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    public class RealtimeResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Pairs a length and a count; the constructor sets only these two and leaves both ad list
        /// fields as empty strings.
        /// </summary>
        class ValueItem
        {
            public long len = 0;
            public long times = 0;

            public string adListId = String.Empty;
            public string adListName = String.Empty;

            public ValueItem(long len, long times)
            {
                this.len = len;
                this.times = times;
            }
        }

        #region IResponder 成员

        public string ID
        {
            get { return "realtime"; }
        }

        /// <summary>
        /// Dispatches on the action parameter: findinfo goes to FindHardwareInfo and actioninfo to
        /// FindStatistics, each only when CheckPermission returns true; any other or missing action
        /// falls to default and leaves the response untouched.
        /// </summary>
        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            HttpResponse response = HttpContext.Current.Response;
            string action = request.Params.Get("action");
            switch (action)
            {
                case "findinfo":
                    if (CheckPermission("statistics_View", true))
                        FindHardwareInfo(request, response);
                    break;
                case "actioninfo":
                    if (CheckPermission("statistics_View", true))
                        FindStatistics(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds hardware snapshots from files rather than from the log service. For each
        /// requested device the user may see, it reads one file per day from startDate through
        /// endDate inclusive, so a three-day range gives up to three entries per device. Each entry
        /// is named after its player and has " %" appended to cpu, and days with no file or a blank
        /// first line add nothing.
        /// </summary>
        private void FindInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {

                //统计情况输出目录
                string dirStatElem = SystemPathConfiguration.GetByName("realtimeStatistic");
                dirStatElem = request.MapPath(dirStatElem);
                //统计结果项
                string source = request.Params.Get("data");

                // Parse throws on a missing or malformed date, which lands in the catch and sends
                // First = false.
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");

                string destFile = "";

                var list = JsonHelper.DeserializeObject<List<string>>(source);

                var groups = new List<GroupModel>();
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService uService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                // Accounts listed in SystemUserConfiguration, and requests with no session user,
                // see every group; other users see only the groups FindGroup returns for their id.
                if (user != null)
                {
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        groups = uService.FindAllGroup();
                    }
                    else
                    {
                        groups = uService.FindGroup(user.Id);
                    }
                }
                else { groups = uService.FindAllGroup(); }
                // Adding the defaultGroup id puts players of that group in scope for every user.
                groups.Add(new GroupModel() { Id = "defaultGroup" });
                PlayerService pService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> gIdList = new List<string>();
                foreach (GroupModel gItem in groups)
                {
                    gIdList.Add(gItem.Id);
                }
                List<PlayerModel> pList = pService.FindByGroup(gIdList);


                // Players with an empty group id are appended too, so ungrouped devices pass the
                // device filter below for every user.
                pList.AddRange(pService.GetPlayerListByGroupId(""));

                List<HardwareModel> results = new List<HardwareModel>();

                HardwareModel model = null;

                foreach (var o in list)
                {
                    // Requested ids that match no visible player are skipped without any error in
                    // the response.
                    if (pList.Exists(item => item.DeviceId == o))
                    {
                        // URL-encoding turns characters such as '/' into %xx sequences, so the id
                        // stays a single folder name; the folders on disk have to use the same
                        // encoding to be found.
                        var deviceIdNew = HttpUtility.UrlEncode(o);
                        //开始日期与结束日期逐个进行累加
                        for (DateTime day = startDate; day <= endDate; day = day.AddDays(1))
                        {
                            //组织输出目录
                            destFile = day.ToString("yyyy-MM-dd") + ".txt";
                            // For each day the path becomes the statistics folder, then the
                            // encoded id folder, then a yyyy-MM-dd.txt file.
                            destFile = Path.Combine(dirStatElem, deviceIdNew, destFile);
                            model = ReadFromFileF(destFile);
                            if (model != null)
                            {
                                // A null result from FindByDeviceId throws here and fails the
                                // whole request rather than one entry.
                                model.name = pService.FindByDeviceId(o).Name;
                                model.cpu += " %";
                                results.Add(model);
                            }
                        }
                    }
                }

                responseModel.First = true;
                responseModel.Second = results;
            }
            catch (Exception)
            {
                // On any failure the response still goes out, with First false and Second left
                // unset.
                responseModel.First = false;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Answers the findinfo action from LogsService in one batch call. Each returned pair
        /// supplies the display name in Item1 and a HardwareModel JSON string in Item2, and pairs
        /// whose JSON deserializes to null are dropped.
        /// </summary>
        private void FindHardwareInfo(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {

                //统计情况输出目录
                string dirStatElem = SystemPathConfiguration.GetByName("realtimeStatistic");
                dirStatElem = request.MapPath(dirStatElem);
                //统计结果项
                string source = request.Params.Get("data");

                // A missing or malformed date throws here and the request is answered with First =
                // false.
                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));

                var list = JsonHelper.DeserializeObject<List<string>>(source);

                var groups = new List<GroupModel>();
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService uService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (user != null)
                {
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        groups = uService.FindAllGroup();
                    }
                    else
                    {
                        groups = uService.FindGroup(user.Id);
                    }
                }
                else { groups = uService.FindAllGroup(); }
                groups.Add(new GroupModel() { Id = "defaultGroup" });
                PlayerService pService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> gIdList = new List<string>();
                foreach (GroupModel gItem in groups)
                {
                    gIdList.Add(gItem.Id);
                }
                List<PlayerModel> pList = pService.FindByGroup(gIdList);

                pList.AddRange(pService.GetPlayerListByGroupId(""));


                LogsService lService = ServiceManager.GetByType(typeof(LogsService)) as LogsService;

                // Keeps the request order of the ids and any repeats, dropping only ids not owned
                // by a visible player.
                List<string> deviceIds = list.Where(o => pList.Exists(item => item.DeviceId == o)).ToList();
                List<Tuple<string, string>> results2 = lService.FindHardwareInfo(deviceIds);
                List<HardwareModel> results = new List<HardwareModel>();
                HardwareModel model = null;

                foreach (var item in results2)
                {
                    model = JsonHelper.DeserializeObject<HardwareModel>(item.Item2);
                    if (model != null)
                    {
                        model.name = item.Item1;
                        results.Add(model);
                    }
                }
                responseModel.First = true;
                responseModel.Second = results;
            }
            catch (Exception)
            {
                responseModel.First = false;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Answers actioninfo by summing per-day action logs into one stat table across every
        /// visible device and day, then turning each distinct date, url and device name key into an
        /// ActionStatisticModel. Because the date is part of the key, a url used on two days by one
        /// device yields two results.
        /// </summary>
        private void FindStatistics(HttpRequest request, HttpResponse response)
        {
            ResponseModel responseModel = new ResponseModel();
            try
            {

                //统计情况输出目录
                string dirStatElem = SystemPathConfiguration.GetByName("realtimeStatisticDate");
                dirStatElem = request.MapPath(dirStatElem);
                //统计结果项
                string source = request.Params.Get("data");

                DateTime startDate = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endDate = DateTime.Parse(request.Params.Get("endDate"));
                // The type is copied onto every result and defaults to "button" when the parameter
                // is absent.
                string type = request.Params.Get("type") ?? "button";
                string destFile = "";

                var list = JsonHelper.DeserializeObject<List<string>>(source);

                var groups = new List<GroupModel>();
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService uService = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (user != null)
                {
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        groups = uService.FindAllGroup();
                    }
                    else
                    {
                        groups = uService.FindGroup(user.Id);
                    }
                }
                else { groups = uService.FindAllGroup(); }
                groups.Add(new GroupModel() { Id = "defaultGroup" });
                PlayerService pService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> gIdList = new List<string>();
                foreach (GroupModel gItem in groups)
                {
                    gIdList.Add(gItem.Id);
                }
                List<PlayerModel> pList = pService.FindByGroup(gIdList);

                pList.AddRange(pService.GetPlayerListByGroupId(""));

                List<ActionStatisticModel> results = new List<ActionStatisticModel>();

                // Keys are date, url and device name joined by double tabs; values are boxed long
                // totals filled in by ReadStatFromFileF.
                var stat = new Hashtable();//广告记数
                string deviceName = string.Empty;
                foreach (var o in list)
                {
                    if (pList.Exists(item => item.DeviceId == o))
                    {
                        var deviceIdNew = HttpUtility.UrlEncode(o);
                        //开始日期与结束日期逐个进行累加
                        for (DateTime day = startDate; day <= endDate; day = day.AddDays(1))
                        {
                            //组织输出目录
                            destFile = day.ToString("yyyy-MM-dd").Replace("/", "-");
                            destFile = Path.Combine(dirStatElem, deviceIdNew, destFile);
                            // The device name becomes part of each stat key, so it is looked up
                            // before the file is read.
                            deviceName = pService.FindByDeviceId(o).Name;
                            ReadStatFromFileF(destFile, stat, deviceName);
                        }
                    }
                }

                string[] items;
                long times = 0;

                #region current

                foreach (var k in stat.Keys)
                {
                    // Splitting the key on double tabs gives the date in items[0], which is not
                    // copied, the url in items[1] and the device name in items[2]; a key that
                    // splits into any other count is skipped.
                    items = k.ToString().Split(new string[] { "\t\t" }, StringSplitOptions.None);
                    if (items == null || items.Length != 3) { continue; }
                    var value = stat[k];
                    var model = new ActionStatisticModel();
                    model.type = type;
                    model.url = items[1];
                    model.name = items[2];
                    try
                    {
                        // The stored value is the long total summed by ReadStatFromFileF.
                        times = Convert.ToInt64(stat[k]);
                    }
                    catch { }
                    model.times = times;
                    results.Add(model);
                }
                // Writes each url and total to the debugger output only; the response is not
                // affected.
                Debug.WriteLine("-------Action Result：");
                foreach (var item in results)
                {
                    Debug.WriteLine("{0}\r\t{1}", item.url, item.times);
                }

                #endregion

                responseModel.First = true;
                responseModel.Second = results;
            }
            catch (Exception)
            {
                responseModel.First = false;
            }
            ResponseWrite(responseModel);
        }

        /// <summary>
        /// Quotes a value as a CSV field. Embedded quotes are doubled first, then the whole value
        /// is wrapped in quotes if it holds a comma, quote, CR or LF. For example a"b becomes
        /// "a""b" and x,y becomes "x,y", while plain text is returned unchanged.
        /// </summary>
        private string ReplaceCharacter(string value)
        {
            value = value.Replace("\"", "\"\"");
            if (value.Contains(',') || value.Contains('"') || value.Contains('\r') || value.Contains('\n'))
            {
                value = string.Format("\"{0}\"", value);
            }
            return value;
        }

        /// <summary>
        /// Returns the HardwareModel stored as JSON on the first line of the file. It returns null
        /// when the file is missing, the first line is blank, or reading or parsing throws.
        /// </summary>
        private HardwareModel ReadFromFileF(string destFile)
        {
            HardwareModel hModel = null;
            try
            {
                if (!File.Exists(destFile)) return null;
                using (StreamReader inReader = File.OpenText(destFile))
                {
                    //硬件参数
                    string line = inReader.ReadLine();
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        hModel = JsonHelper.DeserializeObject<HardwareModel>(line);
                        if (null != hModel)
                        {
                            Debug.WriteLine(hModel.mainboard);
                        }
                    }
                }
            }
            catch { }
            return hModel;
        }

        /// <summary>
        /// Adds the lines of one day file into stat. Each line must hold date, url and length
        /// separated by double tabs, and lines with any other field count are skipped. Reading
        /// stops at the end of the file or at the first blank line, and a length that does not
        /// parse counts as 0. An I/O error ends the read for this file, but totals already added
        /// stay in stat.
        /// </summary>
        private void ReadStatFromFileF(string destFile, Hashtable stat, string name)
        {
            try
            {
                if (!File.Exists(destFile)) return;
                using (StreamReader inReader = File.OpenText(destFile))
                {
                    string line = string.Empty;

                    while (!string.IsNullOrWhiteSpace(line = inReader.ReadLine()))
                    {
                        string[] tmp = line.Split(new string[] { "\t\t" }, StringSplitOptions.None);
                        if (tmp == null || tmp.Length != 3) { continue; }
                        string date = tmp[0];
                        string url = tmp[1];
                        long len = 0;
                        try
                        {
                            len = Convert.ToInt64(tmp[2]);
                        }
                        catch { }

                        // The key carries the device name so counts from different devices stay
                        // apart; for example two lines with date d, url /a and lengths 5 and 3
                        // from device P give one key d, /a, P holding 8.
                        string key = string.Format("{0}\t\t{1}\t\t{2}", date, url, name);
                        if (stat[key] == null)
                        {
                            stat[key] = len;
                        }
                        else
                        {
                            // A later line with the same key adds its length to the stored total,
                            // which is stored back as a long.
                            stat[key] = Convert.ToInt32(stat[key]) + len;
                        }
                    }
                }
            }
            catch { }
        }
    }
    #endregion
}
