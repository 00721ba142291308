/*
 * Describes one program schedule line: which program, the date range, the weekdays, the target
 * devices and players, and a list of TimeLineModel entries. It only stores values; nothing here
 * checks the range or parses the id lists.
 */
using System;
using System.Collections.Generic;

namespace RendaDex.Media.Model.DB
{
    [Serializable]
    public class ProgramLineModel
    {
        private string id = string.Empty;
        private string programId = string.Empty;
        private string programName = string.Empty;
        /// <summary>
        /// BeginTime and EndTime start at DateTime.MinValue, which callers can read as not yet set.
        /// </summary>
        private DateTime beginTime = DateTime.MinValue;
        private DateTime endTime = DateTime.MinValue;
        /// <summary>
        /// Weeks, DeviceIds and PlayerIds are each a single string; any separator between entries
        /// is decided by the code that writes them.
        /// </summary>
        private string weeks = string.Empty;
        private string deviceIds = string.Empty;
        private string playerIds = string.Empty;
        private List<TimeLineModel> timeLines = new List<TimeLineModel>();
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string ProgramId
        {
            get { return programId; }
            set { programId = value; }
        }

        public string ProgramName
        {
            get { return programName; }
            set { programName = value; }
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

        public string Weeks
        {
            get { return weeks; }
            set { weeks = value; }
        }

        public string DeviceIds
        {
            get { return deviceIds; }
            set { deviceIds = value; }
        }

        public string PlayerIds
        {
            get { return playerIds; }
            set { playerIds = value; }
        }

        /// <summary>
        /// TimeLines has no setter, so the list created at construction is the only one; callers
        /// add to or clear it rather than replacing it.
        /// </summary>
        public List<TimeLineModel> TimeLines
        {
            get { return timeLines; }
        }
    }
}
