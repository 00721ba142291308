/*
 * Two plain statistics records: a serializable StatisticResultModel in the DB namespace and an
 * unmarked StatisticsModel in the parent namespace. Their data overlaps but their types differ;
 * for example, Date is a DateTime where LogDate is a string. Neither class converts to the other.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class StatisticResultModel
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Src { get; set; }
        public long Times { get; set; }
        public long Duration { get; set; }
        public DateTime Date { get; set; }

        public string AdListId { get; set; }
        public string AdListName { get; set; }
    }
}
namespace RendaDex.Media.Model
{
    public class StatisticsModel
    {
        public string LogDate { get; set; }

        public string Url { get; set; }

        public string Type { get; set; }

        public string AdListId { get; set; }

        public long Len { get; set; }

        public string AdListName { get; set; }

        public long Times { get; set; }
    }
}
