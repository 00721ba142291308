/*
 * Decides whether the machine should be shut down or started now, based on a list of DutyTime
 * entries. The list can be filled from strings that match DutyTime.regex, or set directly.
 * CanCloseMachine answers true in two cases: an enabled entry for today has its off time within 30
 * seconds of now, or enabled entries exist and none of them contains the current moment.
 * CanOpenMachine is simply the negation of that answer.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace RendaDex.Media.Model
{
    /// <summary>
    /// 值班时间组
    /// </summary>
    public class DutyTimeGroup
    {
        //有效时间为10分钟
        private const int VALID_SPAN = 10;
        //一周的分钟数
        private const int WEEK_MIN = 10080;
        //一天的分钟数
        private const int DAY_MIN = 1440;
        /// <summary>
        /// Holds the live list that every query works on; getters hand out this same reference, and
        /// setters replace it.
        /// </summary>
        private List<DutyTime> DutyTimeList;

        /// <summary>
        /// Puts each entry on its own line ending in "\r\n", so an empty group gives "" and two
        /// entries give "a\r\nb\r\n".
        /// </summary>
        public override string ToString()
        {
            string result = "";
            foreach (DutyTime dt in DutyTimeList)
            {
                result += dt.ToString() + "\r\n";
            }
            return result;
        }

        public DutyTimeGroup()
        {
            DutyTimeList = new List<DutyTime>();
        }

        /// <summary>
        /// 转换为List
        /// </summary>
        /// <returns></returns>
        public List<string> GetStringList()
        {
            List<string> result = new List<string>();
            foreach (DutyTime dt in DutyTimeList)
            {
                result.Add(dt.ToString());
            }
            return result;
        }

        public void SetList(List<string> list)
        {
            // Replaces the whole list; strings that fail the DutyTime pattern are dropped rather
            // than reported.
            DutyTimeList = ToDutyTimeList(list);
        }

        /// <summary>
        /// Returns the field itself, so edits the caller makes to the list change this group.
        /// </summary>
        public List<DutyTime> GetDutyTimeList()
        {
            return DutyTimeList;
        }
        public void SetDutyTimeList(List<DutyTime> list)
        {
            DutyTimeList = list;
        }

        /// <summary>
        /// Builds a DutyTime only for items that match DutyTime.regex; for example, with three
        /// strings of which one does not match, the result holds two entries.
        /// </summary>
        private List<DutyTime> ToDutyTimeList(List<string> list)
        {
            List<DutyTime> result = new List<DutyTime>();
            Regex regex = new Regex(DutyTime.regex);
            DutyTime dt;
            foreach (string item in list)
            {
                if (regex.IsMatch(item))
                {
                    dt = new DutyTime(item);
                    result.Add(dt);
                }
            }
            return result;
        }

        public void Remove(DutyTime ob)
        {
            DutyTimeList.Remove(ob);
        }
        #region 排序


        /// <summary>
        /// Pairs a DutyTime with an integer key, so that List.Sort can order entries by that key.
        /// </summary>
        class sortTime : IComparable<sortTime>
        {
            public DutyTime DutyTime { get; set; }
            public int value { get; set; }
            public sortTime(DutyTime dt, int v)
            {
                DutyTime = dt;
                value = v;
            }
            #region IComparable<sortTime> 成员

            /// <summary>
            /// Orders pairs by ascending value: a key of 5 sorts before a key of 12.
            /// </summary>
            public int CompareTo(sortTime other)
            {
                return value - other.value;
            }

            #endregion
        }

        /// <summary>
        /// Keys each entry by DutyTime.GetABC_Off for the current time of day and returns the pairs
        /// in ascending key order.
        /// </summary>
        private List<sortTime> SortDutyTimes_off(List<DutyTime> tryDutytimes, DateTime now)
        {
            TimeSpan span = now.TimeOfDay;
            List<sortTime> sorts = new List<sortTime>();
            foreach (DutyTime item in tryDutytimes)
            {
                sorts.Add(new sortTime(item, item.GetABC_Off(span)));
            }
            sorts.Sort();
            return sorts;
        }
        /// <summary>
        /// Same as the off variant, but uses GetABC_On; the span is the time since midnight of now.
        /// </summary>
        private List<sortTime> SortDutyTimes_on(List<DutyTime> tryDutytimes, DateTime now)
        {
            TimeSpan span = now - new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            List<sortTime> sorts = new List<sortTime>();
            foreach (DutyTime item in tryDutytimes)
            {
                sorts.Add(new sortTime(item, item.GetABC_On(span)));
            }
            sorts.Sort();
            return sorts;
        }
        #endregion
        /// <summary>
        /// 该关机了
        /// </summary>
        public bool CanCloseMachine()
        {
            // With no entries at all, the machine is never told to close, so CanOpenMachine
            // returns true.
            if (DutyTimeList.Count == 0)
                return false;
            DateTime now = DateTime.Now;
            int currentSecond = (int)now.TimeOfDay.TotalSeconds;//当天过了多少秒
            int currentWeek = (int)now.DayOfWeek;
            // DayOfWeek gives Sunday as 0; mapping it to 7 makes Monday to Sunday run from 1 to 7
            // when checked against TimeGroupNum.
            currentWeek = currentWeek == 0 ? 7 : currentWeek;//当天是星期几

            //排序
            List<sortTime> sorts = SortDutyTimes_off(DutyTimeList, now);

            // First pass: an enabled entry for today whose off minute is within 30 seconds of now
            // triggers a close. For example, TotalOffMin 1080 is 64800 s, and at 17:59:40 (64780
            // s) the gap is 20.
            int i = 0;
            for (; i < sorts.Count; i++)
            {
                //===不在值班时间里
                if (sorts[i].DutyTime.IsEnable == true && sorts[i].DutyTime.TimeGroupNum.Contains(currentWeek) && Math.Abs((sorts[i].DutyTime.TotalOffMin * 60) - currentSecond) <= 30)
                {
                    return true;
                }
            }

            // Second pass: counts the enabled entries and stops at the first enabled one that
            // contains now.
            bool inTime = false;
            int enableTimeCount = 0;//设置了多少个时间
            for (i = 0; i < DutyTimeList.Count; i++)
            {
                DutyTime dt = DutyTimeList[i];

                if (dt.IsEnable)
                    enableTimeCount++;
                if (dt.IsEnable && dt.IsIn(now))
                {
                    inTime = true;
                    break;
                }
            }

            // Closes only when at least one enabled entry exists and the current moment falls
            // outside all of them; when every entry is disabled, the result is false.
            if (!inTime && DutyTimeList.Count > 0 && enableTimeCount > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 该开机了
        /// </summary>
        /// <returns></returns>
        public bool CanOpenMachine()
        {
            // The exact inverse of CanCloseMachine, so the two can never both be true.
            return !CanCloseMachine();
        }
    }
}
