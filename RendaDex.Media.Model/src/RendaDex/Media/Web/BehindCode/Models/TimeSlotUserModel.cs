using System;
namespace RendaDex.Media.Web.BehindCode.Models
{
    /// <summary>
    /// Web-side link between a user and a time slot, holding the same keys as TimeSlotUserGridModel
    /// but without the display names.
    /// </summary>
    public class TimeSlotUserModel
    {
        // FIELD: id
        private string id = string.Empty;
        // PROPERTY: id
        public string Id { get { return id; } set { id = value; } }

        // FIELD: userId
        private string userId = string.Empty;
        // PROPERTY: userId
        public string UserId { get { return userId; } set { userId = value; } }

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
