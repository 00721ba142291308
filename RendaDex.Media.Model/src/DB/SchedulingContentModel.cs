/*
 * Holds one scheduled program slot with its schedule, program, start and end times; Date is
 * derived from BeginTime, and setting it moves both times to the new day.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class SchedulingContentModel
    {
        private string id = string.Empty;
        private string name = string.Empty;
        private string programId = string.Empty;
        private string schedulingId = string.Empty;
        private DateTime beginTime = DateTime.Now;
        private DateTime endTime = DateTime.Now;
        private DateTime date = DateTime.Now;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ProgramId
        {
            get { return programId; }
            set { programId = value; }
        }

        public string SchedulingId
        {
            get { return schedulingId; }
            set { schedulingId = value; }
        }

        public DateTime BeginTime
        {
            get { return beginTime; }
            set { beginTime = value; }
        }

        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public DateTime Date
        {
            get
            {
                // The getter refreshes the date field from BeginTime each time, so a value passed
                // to the setter with a time of day is not what is read back.
                date = BeginTime.Date;
                return date;
            }
            set
            {
                date = value;
                // Setting Date keeps each time of day and replaces the day: with BeginTime 08:30
                // and EndTime 17:30, assigning a new day D gives D 08:30 and D 17:30.
                BeginTime = date.Date + BeginTime.TimeOfDay;
                EndTime = date.Date + EndTime.TimeOfDay;
            }
        }
    }
}
