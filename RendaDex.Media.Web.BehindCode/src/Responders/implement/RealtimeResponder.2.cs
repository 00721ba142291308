/*
 * Serves realtime statistics for playback devices. Process reads the action parameter and hands
 * "findinfo" to FindHardwareInfo and "actioninfo" to FindStatistics; any other value, including a
 * missing one, gets no reply from this class. Each handler parses a JSON array of device ids plus
 * startDate and endDate, works out which players the session user may see, and silently drops
 * requested ids outside that set. Hardware data comes from LogsService. Action counts are read
 * from per-device, per-day text files under a configured folder and summed in one Hashtable shared
 * across all devices and days. Results are written through ResponseWrite as a ResponseModel whose
 * First is true on success and false when any step throws.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using RendaDex.Media.Web.BehindCode.DAO;
using RendaDex.Media.Web.BehindCode.Utility;
using RendaDex.Media.Web.BehindCode.Utility.WebUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 实时统计
    /// </summary>
    public class RealtimeResponder : BaseResponder, IResponder
    {
        #region IResponder 成员

        /// <summary>
        ///  ID：realtime
        /// </summary>
        public string ID
        {
            get { return "realtime"; }
        }

        public void Process()
        {
            HttpRequest request = HttpContext.Current.Request;
            System.Web.HttpResponse response = HttpContext.Current.Response;


            // The match is exact and case-sensitive, so "FindInfo" or a missing action falls
            // through the switch and nothing is written for the request.
            string action = request.Params.Get("action");
            switch (action)
            {
                case "findinfo":
                    FindHardwareInfo(request, response);
                    break;
                case "actioninfo":
                    FindStatistics(request, response);
                    break;
            }
        }

        /// <summary>
        /// Holds two long counters, len and times, set by the constructor, and two strings,
        /// adListId and adListName, that start empty.
        /// </summary>
        private class ValueItem
        {
            public long len = 0;
            public long times = 0;
            public string adListId = string.Empty;
            public string adListName = string.Empty;

            public ValueItem(long len, long times)
            {
                this.len = len;
                this.times = times;
            }

        }

        /// <summary>
        /// Reads hardware snapshots from day files rather than from the log service. For every
        /// permitted device and every day from startDate to endDate inclusive it loads
        /// "&lt;realtimeStatistic folder&gt;/&lt;encoded device id&gt;/&lt;yyyy-MM-dd&gt;.txt"
        /// through ReadFromFileF, stamps the player name on each snapshot and appends " %" to its
        /// cpu text. One bad parameter or failing lookup anywhere makes the whole reply
        /// First=false, with no partial list.
        /// </summary>
        private void FindInfo(HttpRequest request, System.Web.HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            try
            {
                // The configured value is a virtual path; MapPath turns it into the physical
                // folder that the day files are combined with.
                string dstFile = SystemPathConfiguration.GetByName("realtimeStatistic");

                dstFile = request.MapPath(dstFile);

                string data = request.Params.Get("data");
                // DateTime.Parse throws on a missing or malformed date, and the catch then answers
                // First=false.
                DateTime startTime = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endTime = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");
                string fileName = "";

                // data must be a JSON array of device id strings, for example ["dev1","dev2"].
                List<string> lst = JsonHelper.DeserializeObject<List<string>>(data);


                #region 验证是否有该终端
                List<GroupModel> lstGroup = new List<GroupModel>();
                // Visibility depends on the session user: HasAccount accounts and requests with no
                // user in session get every group, while other users get only the groups returned
                // for their id.
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (user != null)
                {
                    //如果是admin的账号查询所有组
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        lstGroup = service.FindAllGroup();
                    }
                    else
                    {
                        //当账号不是admin的时候根据id查询出对应的组
                        lstGroup = service.FindGroup(user.Id);
                    }
                }
                else
                {
                    //如果连session都没有的话查询出所有组
                    lstGroup = service.FindAllGroup();
                }
                //加入组内没有分组的终端
                lstGroup.Add(new GroupModel { Id = "defaultGroup" });

                //通过组的id查询出下面所有的终端
                PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                // Collecting the ids, including the "defaultGroup" entry added above, lets
                // FindByGroup fetch the players of all visible groups in one call.
                List<string> lstId = new List<string>();
                foreach (var item in lstGroup)
                {
                    lstId.Add(item.Id);
                }
                //通过分组查询所有终端
                List<PlayerModel> lstModel = playerService.FindByGroup(lstId);
                //查询没有分组的所有终端
                lstModel.AddRange(playerService.GetPlayerListByGroupId(""));//没有分组的终端
                #endregion

                List<HardwareModel> result1 = new List<HardwareModel>();

                HardwareModel tmp = null;

                foreach (string deviceId in lst)
                {
                    // Requested ids not found among the visible players are skipped without any
                    // error in the reply.
                    if (lstModel.Exists(item => item.DeviceId == deviceId))
                    {
                        // UrlEncode turns the id into a single folder name, so a character such as
                        // '/' in an id becomes %2f instead of an extra path level.
                        string destDevicePath = HttpUtility.UrlEncode(deviceId);

                        // The loop includes endDate: a start and an end two days apart visit three
                        // day files.
                        for (DateTime date = startTime; date <= endTime; date = date.AddDays(1))
                        {
                            fileName = date.ToString("yyyy-MM-dd") + ".txt";

                            fileName = Path.Combine(dstFile, destDevicePath, fileName);

                            // ReadFromFileF returns null for a missing, blank or unreadable file,
                            // and that day simply adds nothing.
                            tmp = ReadFromFileF(fileName);

                            if (tmp != null)
                            {
                                // The player name is looked up again for each day that yields a
                                // snapshot.
                                tmp.name = playerService.FindByDeviceId(deviceId).Name;
                                tmp.cpu += " %";
                                result1.Add(tmp);
                            }

                        }
                    }
                }

                result.First = true;
                result.Second = result1;
            }
            catch (System.Exception)
            {
                result.First = false;
            }

            ResponseWrite(result, false);
        }


        /// <summary>
        /// Answers "findinfo". After the same visibility filtering it passes the remaining ids to
        /// LogsService.FindHardwareInfo and turns each returned pair into a HardwareModel, with
        /// Item1 as the display name and Item2 as the JSON body. startDate and endDate are parsed,
        /// so a malformed date still makes the reply First=false, but the lookup receives only the
        /// ids.
        /// </summary>
        private void FindHardwareInfo(HttpRequest request, System.Web.HttpResponse response)
        {
            ResponseModel result = new ResponseModel();

            try
            {
                 string dstFile = SystemPathConfiguration.GetByName("realtimeStatistic");

                dstFile = request.MapPath(dstFile);

                string data = request.Params.Get("data");
                DateTime startTime = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endTime = DateTime.Parse(request.Params.Get("endDate"));

                List<string> lst = JsonHelper.DeserializeObject<List<string>>(data);


                #region 验证是否有该终端
                List<GroupModel> lstGroup = new List<GroupModel>();
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (user != null)
                {
                    //如果是admin的账号查询所有组
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        lstGroup = service.FindAllGroup();
                    }
                    else
                    {
                        //当账号不是admin的时候根据id查询出对应的组
                        lstGroup = service.FindGroup(user.Id);
                    }
                }
                else
                {
                    //如果连session都没有的话查询出所有组
                    lstGroup = service.FindAllGroup();
                }
                //加入组内没有分组的终端
                lstGroup.Add(new GroupModel { Id = "defaultGroup" });

                //通过组的id查询出下面所有的终端
                PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> lstId = new List<string>();
                foreach (var item in lstGroup)
                {
                    lstId.Add(item.Id);
                }
                //通过分组查询所有终端
                List<PlayerModel> lstModel = playerService.FindByGroup(lstId);
                //查询没有分组的所有终端
                lstModel.AddRange(playerService.GetPlayerListByGroupId(""));//没有分组的终端
                #endregion

                LogsService service1 = ServiceManager.GetByType(typeof(LogsService)) as LogsService;

                // The Where keeps request order and duplicates: ["a","x","a"] with only "a"
                // visible sends ["a","a"].
                List<Tuple<string, string>> HardwareInfoList = service1.FindHardwareInfo(lst.Where(id => lstModel.Exists(item => item.DeviceId == id)).ToList());

                List<HardwareModel> result1 = new List<HardwareModel>();

                HardwareModel tmp = null;
                foreach (Tuple<string, string> hardwareInfo in HardwareInfoList)
                {
                    // Entries whose JSON deserializes to null are dropped; the display name from
                    // Item1 replaces whatever name the JSON held.
                    tmp = JsonHelper.DeserializeObject<HardwareModel>(hardwareInfo.Item2);
                    if (tmp != null)
                    {
                        tmp.name = hardwareInfo.Item1;
                        result1.Add(tmp);
                    }
                }
                

                result.First = true;
                result.Second = result1;
            }
            catch (System.Exception)
            {
                result.First = false;
            }

            ResponseWrite(result, false);
        }


        /// <summary>
        /// Answers "actioninfo". For every visible device and day it merges the rows of
        /// "&lt;realtimeStatisticDate folder&gt;/&lt;encoded device id&gt;/&lt;yyyy-MM-dd&gt;" (no
        /// extension here) into one Hashtable via ReadStatFromFileF. It then turns each key into an
        /// ActionStatisticModel with url, player name and summed count.
        /// </summary>
        private void FindStatistics(HttpRequest request, System.Web.HttpResponse response)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                string dstFile = SystemPathConfiguration.GetByName("realtimeStatisticDate");

                dstFile = request.MapPath(dstFile);

                string data = request.Params.Get("data");
                DateTime startTime = DateTime.Parse(request.Params.Get("startDate"));
                DateTime endTime = DateTime.Parse(request.Params.Get("endDate"));
                string type = request.Params.Get("type");
                // A missing type labels every result "button"; the value is only copied onto the
                // output items and does not select which rows are read.
                type = type ?? "button"; //默认点击事件
                string fileName = "";

                List<string> lst = JsonHelper.DeserializeObject<List<string>>(data);

                #region 验证是否有该终端
                List<GroupModel> lstGroup = new List<GroupModel>();
                UserModel user = HttpContext.Current.Session["USER"] as UserModel;
                UserService service = ServiceManager.GetByType(typeof(UserService)) as UserService;
                if (user != null)
                {
                    //如果是admin的账号查询所有组
                    if (SystemUserConfiguration.HasAccount(user.Account))
                    {
                        lstGroup = service.FindAllGroup();
                    }
                    else
                    {
                        //当账号不是admin的时候根据id查询出对应的组
                        lstGroup = service.FindGroup(user.Id);
                    }
                }
                else
                {
                    //如果连session都没有的话查询出所有组
                    lstGroup = service.FindAllGroup();
                }
                //加入组内没有分组的终端
                lstGroup.Add(new GroupModel { Id = "defaultGroup" });

                //通过组的id查询出下面所有的终端
                PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
                List<string> lstId = new List<string>();
                foreach (var item in lstGroup)
                {
                    lstId.Add(item.Id);
                }
                //通过分组查询所有终端
                List<PlayerModel> lstModel = playerService.FindByGroup(lstId);
                //查询没有分组的所有终端
                lstModel.AddRange(playerService.GetPlayerListByGroupId(""));//没有分组的终端
                #endregion

                List<ActionStatisticModel> reault1 = new List<ActionStatisticModel>();
                // Shared by every device and day: the key is "url\t\ttype\t\tplayer name" and the
                // value is the running count. Two players with the same name add into the same
                // keys.
                Hashtable stat = new Hashtable();
                string username = "";

                foreach (string deviceId in lst)
                {
                    if (lstModel.Exists(item => item.DeviceId == deviceId))
                    {
                        string destDevicePath = HttpUtility.UrlEncode(deviceId);
                        for (DateTime date = startTime; date <= endTime; date = date.AddDays(1))
                        {
                            fileName = date.ToString(@"yyyy-MM-dd").Replace("/", "-");

                            fileName = Path.Combine(dstFile, destDevicePath, fileName);

                            // The name is fetched per day and becomes the last part of each key,
                            // so counts are grouped per player name rather than per device id.
                            username = playerService.FindByDeviceId(deviceId).Name;

                            ReadStatFromFileF(fileName, stat, username);

                        }
                    }
                }

                string[] tmp;
                long len = 0;
                foreach (string key in stat.Keys)
                {
                    // Splits on the same double-tab separator that built the key. A key that does
                    // not yield exactly three parts, for instance because a url held "\t\t", is
                    // left out.
                    tmp = key.Split(new string[] { "\t\t" }, StringSplitOptions.None);
                    if (tmp == null || tmp.Length != 3)
                    {
                        continue;
                    }
                    else
                    {
                        object value = stat[key];
                        ActionStatisticModel item = new ActionStatisticModel();
                        item.type = type;
                        item.url = tmp[0];
                        // tmp[2] is the player name. tmp[1], the type read from the file, is not
                        // copied, so item.type is the request's value.
                        item.name = tmp[2];
                        try
                        {
                            // Values were stored as sums by ReadStatFromFileF; Convert.ToInt64
                            // returns each one as the item's times.
                            len = Convert.ToInt64(stat[key]);
                        }
                        catch
                        { }
                        item.times = len;

                        reault1.Add(item);
                    }
                }

                System.Diagnostics.Debug.WriteLine("-------Action Result：");
                foreach (var item in reault1)
                {
                    System.Diagnostics.Debug.WriteLine("{0}\r\t{1}", item.url, item.times);
                }

                result.First = true;
                result.Second = reault1;
            }
            catch (System.Exception)
            {
                result.First = false;
            }

            ResponseWrite(result, false);
        }

        /// <summary>
        /// Quotes a value for CSV output. Every double quote is doubled first, then the value is
        /// wrapped in quotes if it contains a comma, quote, CR or LF. Example: a"b becomes a""b,
        /// which now contains a quote, so the result is "a""b"; plain abc is returned unchanged.
        /// </summary>
        private string ReplaceCharacter(string value)
        {
            value = value.Replace("\"", "\"\"");

            if (value.Contains(',')
                || value.Contains('\"')
                || value.Contains('\r')
                || value.Contains('\n'))
            {
                value = string.Format("\"{0}\"", value);
            }

            return value;
        }

        /// <summary>
        /// Reads only the first line of the file and deserializes it as one HardwareModel. A
        /// missing file, a blank first line or any read or parse exception yields null, which the
        /// caller treats as no data for that day.
        /// </summary>
        private HardwareModel ReadFromFileF(string destFile)
        {
            HardwareModel model = null;

            try
            {
                if (!File.Exists(destFile))
                    return null;

                using (StreamReader streamReader = File.OpenText(destFile))
                {

                    string line = streamReader.ReadLine();

                    if (!String.IsNullOrWhiteSpace(line))
                    {
                        model = JsonHelper.DeserializeObject<HardwareModel>(line);

                        if (model != null)
                        {
                            System.Diagnostics.Debug.WriteLine(model.mainboard);
                        }
                    }

                }
            }
            catch
            { }

            return model;

        }

        /// <summary>
        /// Adds one day file's rows into stat. Each row is "url\t\ttype\t\tcount", and reading
        /// stops at end of file or at the first blank line. Rows without exactly three parts are
        /// skipped, and a count that does not convert adds 0. An exception ends this file quietly,
        /// keeping whatever was already added.
        /// </summary>
        private void ReadStatFromFileF(string destFile, Hashtable stat, string name)
        {
            try
            {
                if (!File.Exists(destFile))
                    return;

                using (StreamReader streamReader = File.OpenText(destFile))
                {

                    string line = string.Empty;
                    while (!String.IsNullOrWhiteSpace(line = streamReader.ReadLine()))
                    {
                        string[] lines = line.Split(new string[] { "\t\t" }, StringSplitOptions.None);

                        if (lines == null || lines.Length != 3)
                        {
                            continue;
                        }

                        string url = lines[0];
                        string type = lines[1];

                        long len = 0;
                        try
                        {
                            len = Convert.ToInt64(lines[2]);
                        }
                        catch
                        { }

                        // Example: row "/a\t\tclick\t\t3" for player P gives key
                        // "/a\t\tclick\t\tP" with value 3; the same row in the next day's file
                        // raises it to 6.
                        string key = string.Format("{0}\t\t{1}\t\t{2}", url, type, name);

                        // The Hashtable indexer returns null for an absent key, which marks the
                        // first occurrence of a row.
                        if (stat[key] == null)
                        {
                            stat[key] = len;
                        }
                        else
                        {
                            stat[key] = Convert.ToInt32(stat[key]) + len;
                        }

                    }

                }
            }
            catch
            { }

        }

        #endregion
    }
}
