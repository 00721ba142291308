/*
 * Models a daily time window with a set of weekday numbers and an enabled flag, read from and
 * written to text like 08:30-17:00|1,2,3|true. The string constructor splits and parses the
 * pieces, and ToString rebuilds them through GetDarTime, GetRule and GetEnable. IsIn checks a
 * date's weekday first and then its minute of day. GetABC_On and GetABC_Off measure the minutes
 * from a time of day to the window's start or end.
 */
using System;
using System.Linq;

namespace RendaDex.Media.Model
{ 
  public class DutyTime
  {
    //时间规则的正则表达式
    public static string regex = @"[0-9][0-9]:[0-9][0-9]\-[0-9][0-9]:[0-9][0-9]\|([0-7],?)+\|(true|false)$";

    public DutyTime(int timeonHour, int timeonMin, int timeoffHour, int timeoffMin, int[] timeGroupNum, bool isEnable)
    {
      TimeOnHour = timeonHour;
      TimeOnMin = timeonMin;
      TimeOffHour = timeoffHour;
      TimeOffMin = timeoffMin;
      TimeGroupNum = timeGroupNum;
      IsEnable = isEnable;
    }

    /// <summary>
    /// Null or empty input leaves hours and minutes at 0, IsEnable false and TimeGroupNum null.
    /// Other input is not checked against regex, so a missing piece throws IndexOutOfRangeException
    /// and a non-numeric one throws FormatException.
    /// </summary>
    public DutyTime(string value)
    {
      if (!string.IsNullOrEmpty(value))
      {
        string[] ss = value.Split('|');

        //时间段
        string[] time = ss[0].Split('-');

        string[] onTimes = time[0].Split(':');
        TimeOnHour = int.Parse(onTimes[0]);//小时
        TimeOnMin = int.Parse(onTimes[1]);//分钟

        string[] offTimes = time[1].Split(':');
        TimeOffHour = int.Parse(offTimes[0]);//小时
        TimeOffMin = int.Parse(offTimes[1]);//分钟

        // A blank middle part gives an empty array, not null. Below, RemoveEmptyEntries drops
        // stray commas, so "1,,3," gives {1,3}.
        if (ss[1].Trim().Length == 0)
        {
          TimeGroupNum = new int[] { };
        }
        else
        {
          string[] t = ss[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
          TimeGroupNum = new int[t.Length];
          for (int i = 0; i < t.Length; i++)
          {
            TimeGroupNum[i] = int.Parse(t[i]);
          }
        }
        IsEnable = bool.Parse(ss[2]);
      }
    }

    public int TimeOnHour { get; set; }

    public int TimeOnMin { get; set; }

    public int TimeOffHour { get; set; }

    public int TimeOffMin { get; set; }

    public int[] TimeGroupNum { get; set; }

    public bool IsEnable { get; set; }

    public int TotalOnMin { get { return TimeOnHour * 60 + TimeOnMin; } }

    public int TotalOffMin { get { return TimeOffHour * 60 + TimeOffMin; } }

    public bool IsIn(DateTime dt)
    {
      int week = (int) dt.DayOfWeek;
      // DayOfWeek counts Sunday as 0. Remapping gives Monday 1 through Sunday 7, so a 0 in
      // TimeGroupNum never matches.
      week = week == 0 ? 7 : week;
      if (!TimeGroupNum.Contains(week))
      {
        return false;
      }

      int timeOn = TimeOnHour * 60 + TimeOnMin;
      int timeOff = TimeOffHour * 60 + TimeOffMin;

      int tmp = dt.Hour * 60 + dt.Minute;
      // Both ends are inclusive at minute resolution. For example, 08:00-17:00 spans 480 to 1020,
      // so 17:00:59 is inside and 17:01 is outside.
      if (tmp >= timeOn && tmp <= timeOff)
      {
        return true;
      }

      return false;
    }

    public int GetABC_On(TimeSpan time)
    {
      // Truncates time to whole minutes and drops the sign. For example, a start of 08:30 (510)
      // and a time of 08:10:45 (490) give 20, and 08:50 would also give 20.
      return Math.Abs(TimeOnHour * 60 + TimeOnMin - (int)time.TotalMinutes);
    }

    public int GetABC_Off(TimeSpan time)
    {
      return Math.Abs(TimeOffHour * 60 + TimeOffMin - (int)time.TotalMinutes);
    }

    // PROPERTY: 格式化为字符串
    public override string ToString()
    {
      return string.Format("{0}|{1}|{2}", GetDarTime(), GetRule(), GetEnable());
    }

    //获取可用状态的字符串表示
    private string GetEnable()
    {
      return IsEnable.ToString().ToLower();
    }

    private string GetRule()
    {
      System.Text.StringBuilder value = new System.Text.StringBuilder();
      // Joins the numbers with commas and no trailing comma, so {1,2,5} gives "1,2,5". An empty
      // array gives an empty string, which the string constructor reads back as an empty array.
      for (int i = 0; i < TimeGroupNum.Length; i++)
      {
        value.Append(TimeGroupNum[i]);
        if (i != TimeGroupNum.Length - 1)
        {
          value.Append(",");
        }
      }
      return value.ToString();
    }

    private string GetDarTime()
    {
      // Pads each value to two digits, so 8, 5, 17 and 0 give 08:05-17:00.
      return string.Format("{0:00}:{1:00}-{2:00}:{3:00}", TimeOnHour, TimeOnMin, TimeOffHour, TimeOffMin);
    }
  }

}
