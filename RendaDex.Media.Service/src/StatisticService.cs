/*
 * Builds a day's playback statistics from text files on disk, with one subdirectory per device
 * under a statistics folder and one file per date inside it. The folder comes from an entry in
 * SystemPath.xml, or a default, and is mapped through the request. For each device, the day's file
 * is parsed into a shared Hashtable keyed by type and source, and lines with the same key are
 * summed. The table is then turned into result models carrying that device's id and cleared before
 * the next device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using RendaDex.Media.Model.DB;
using System.IO;
using System.Xml;
using NLog;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Running totals for one type-and-source key of one device's file: Len and Times are summed
    /// across lines, while the ad list fields hold the latest line's values.
    /// </summary>
    internal class ValueItem
    {
        public long Len;
        public long Times;
        public string DeviceId = string.Empty;
        public string AdListId = string.Empty;
        public string AdListName = string.Empty;

        public ValueItem(string deviceid, long len, long times)
        {
            this.Len = len;
            this.Times = times;
            this.DeviceId = deviceid;
        }
    }

    public class StatisticService
    {
        static NLog.Logger nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// External resources are not resolved while loading the XML because XmlResolver is null;
        /// if no item named programStatisticDate exists, the built-in default path is used.
        /// </summary>
        private static void ParsePath(HttpRequest request, out string program_stat_path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string fileName = string.Empty;
            fileName = request.MapPath("/xml/path/SystemPath.xml");
            doc.Load(fileName);
            XmlNode node = doc.SelectSingleNode("/element/item[@name='programStatisticDate']");
            if (node != null)
            {
                program_stat_path = node.Attributes["path"].Value;
                return;
            }

            program_stat_path = @"/opt/programStatistic/date";
        }

        public static List<StatisticResultModel> FindStatistics(DateTime dt, HttpRequest request)
        {
            string program_stat_path = string.Empty;
            ParsePath(request, out program_stat_path);
            // Both the configured and the default path go through MapPath, so they are read as
            // paths within the application.
            program_stat_path = request.MapPath(program_stat_path);

            string destFile = "";
            List<string> dids = DeviceIds(program_stat_path);
            Hashtable stat = new Hashtable();
            List<StatisticResultModel> list = new List<StatisticResultModel>();
            foreach (string deviceid in dids)
            {


                // The file name is the date in yyyy-MM-dd form, and the time of day is ignored.
                destFile = dt.ToString("yyyy-MM-dd").Replace("/", "-");
                destFile = Path.Combine(program_stat_path, deviceid, destFile);
                ReadStatFromFileF(destFile,deviceid, stat);
                string[] splitor = new string[] { "\t\t" };
                StatisticResultModel item = null;

                foreach (string key in stat.Keys)
                {
                    // Splitting on the same double tab the key was built with recovers its two
                    // parts.
                    string[] k = key.Split(splitor, StringSplitOptions.None);
                    //k[0]:type
                    //k[1]:path

                    ValueItem vs = stat[key] as ValueItem;

                    item = new StatisticResultModel();
                    item.Id = vs.DeviceId;
                    item.Type = k[0];
                    item.Src = k[1];
                    item.Duration = vs.Len;
                    item.Times = vs.Times;
                    item.AdListId = vs.AdListId;
                    item.AdListName = vs.AdListName;
                    item.Date = dt.Date;

                    list.Add(item);
                }

                // Clearing keeps totals per device; without it, one device's lines would be added
                // into the next device's entries.
                stat.Clear();
            }

            return list;
        }

        private static List<string> DeviceIds(string path)
        {
            List<string> ids = new List<string>();
            DirectoryInfo path_info = new DirectoryInfo(path);
            // GetDirectories throws DirectoryNotFoundException when the folder does not exist; the
            // Contains check below drops repeated names.
            DirectoryInfo[] items = path_info.GetDirectories();
            if (items != null)
            {
                foreach (DirectoryInfo d in items)
                {
                    if (!ids.Contains(d.Name))
                    {
                        ids.Add(d.Name);
                    }
                }
            }
            return ids;
        }

        private static void ReadStatFromFileF(string destFile, string deviceid, Hashtable stat)
        {
            if (!File.Exists(destFile))
                return;

            using (StreamReader reader = File.OpenText(destFile))
            {
                string line = string.Empty;
                // Reading stops at end of file or at the first empty or whitespace-only line, so
                // lines after a blank one are ignored.
                while (!string.IsNullOrWhiteSpace(line = reader.ReadLine()))
                {
                    string[] sa = line.Split(new string[] { "\t\t" }, StringSplitOptions.None);
                    if (sa != null)
                    {
                        // A 4-field line holds type, source, times and length; 6 fields add an ad
                        // list id and name; lines with any other field count are skipped.
                        if (sa.Length == 4 || sa.Length == 6)
                        {
                            string type = sa[0];
                            string src = sa[1];
                            long times = 0L;
                            long len = 0L;
                            string adListId = string.Empty;
                            string adListName = string.Empty;
                            // A field that fails to parse counts as 0, because TryParse sets its
                            // out value to 0 on failure.
                            long.TryParse(sa[2], out times);
                            long.TryParse(sa[3], out len);

                            string key = string.Format("{0}\t\t{1}", type, src);
                            ValueItem info = null;

                            if (sa.Length == 6)
                            {
                                adListId = sa[4];
                                adListName = sa[5];
                            }


                            if (stat[key] == null)
                            {
                                info = new ValueItem(deviceid, len, times);
                                info.AdListName = adListName;
                                info.AdListId = adListId;
                                stat[key] = info;
                            }
                            else
                            {
                                info = stat[key] as ValueItem;
                                // For example, video/a.mp4 lines with times 2, length 30 and then
                                // times 1, length 15 leave Times 3 and Len 45; a later 4-field
                                // line sets the ad list fields back to empty.
                                info.Len += len;
                                info.Times += times;
                                info.AdListName = adListName;
                                info.AdListId = adListId;
                            }
                        }
                    }
                }
            }
        }
    }
}
