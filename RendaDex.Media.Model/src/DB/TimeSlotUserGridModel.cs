using System;
namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// Grid row that joins a time slot user with the program name and time part name for display.
    /// </summary>
    public class TimeSlotUserGridModel
    {
        // FIELD: id
        private string id = string.Empty;
        // PROPERTY: id
        public string Id { get { return id; } set { id = value; } }

        // FIELD: programName
        private string programName = string.Empty;
        // PROPERTY: programName
        public string ProgramName { get { return programName; } set { programName = value; } }

        // FIELD: timePartName
        private string timePartName = string.Empty;
        // PROPERTY: timePartName
        public string TimePartName { get { return timePartName; } set { timePartName = value; } }

        // FIELD: userId
        private string userId = string.Empty;
        // PROPERTY: userId
        public string UserId { get { return userId; } set { userId = value; } }

        // FIELD: userName
        private string userName = string.Empty;
        // PROPERTY: userName
        public string UserName { get { return userName; } set { userName = value; } }

        // FIELD: state
        private string state = string.Empty;
        // PROPERTY: state
        public string State { get { return state; } set { state = value; } }

        // FIELD: managerUserId
        private string managerUserId = string.Empty;
        // PROPERTY: managerUserId
        public string ManagerUserId { get { return managerUserId; } set { managerUserId = value; } }

        // FIELD: timeSlotId
        private string timeSlotId = string.Empty;
        // PROPERTY: timeSlotId
        public string TimeSlotId { get { return timeSlotId; } set { timeSlotId = value; } }

        // FIELD: order
        private int order = 0;
        // PROPERTY: order
        public int Order { get { return order; } set { order = value; } }

        // FIELD: createTime
        private DateTime createTime = DateTime.Now;
        // PROPERTY: createTime
        public DateTime CreateTime { get { return createTime; } set { createTime = value; } }

        // FIELD: modifyTime
        private DateTime modifyTime = DateTime.Now;
        // PROPERTY: modifyTime
        public DateTime ModifyTime { get { return modifyTime; } set { modifyTime = value; } }
    }
}
