/*
 * Records one delivery of an LED program to a device: which program and device, the play window,
 * priority and order, who sent and approved it, and where delivery and approval stand. The nested
 * Consts classes supply the string values for Type, SendState and CheckState, while Program and
 * LedName carry the related program object and device name.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //发送program实体类
    public class LEDSendModel
    {
        //状态常量
        public static class Consts
        {
            //类型定义
            public static class Type
            {
                /// <summary>
                /// Normal is the only defined Type value.
                /// </summary>
                public const string Normal = "normal";
            }

            //发送状态定义
            public static class SendState
            {
                /// <summary>
                /// SendState values; a new instance holds an empty string, which matches none of
                /// these, so it is not in the Unsent state until SendState is assigned.
                /// </summary>
                public const string Unsent = "unsent";
                public const string Sending = "sending";
                public const string Success = "success";
                public const string Failed = "failed";
                public const string Offline = "offline";
                public const string Waiting = "waiting";
            }

            //检查类型定义
            public static class CheckState
            {
                /// <summary>
                /// CheckState values, tracked in a field separate from SendState; a new instance
                /// again starts with an empty string.
                /// </summary>
                public const string Unchecked = "unchecked";
                public const string CheckFailed = "checkfailed";
                public const string Checked = "checked";
                public const string Cancelled = "cancelled";
            }
        }

        //声明变量和属性
        private string id = "";
        private string name = "";
        private string programId = "";
        private string deviceId = "";
        private string type = "";
        private string sendState = "";
        private string checkState = "";
        /// <summary>
        /// All five timestamps default to the local construction time, so BeginTime equals EndTime
        /// on a new instance and its play window is empty until both are set.
        /// </summary>
        private DateTime beginTime = DateTime.Now;
        private DateTime endTime = DateTime.Now;
        private DateTime sendTime = DateTime.Now;
        private DateTime checkTime = DateTime.Now;
        private DateTime uncheckTime = DateTime.Now;
        private string sendUserId = "";
        private string checkUserId = "";
        private string uncheckUserId = "";
        private string data = "";
        /// <summary>
        /// Priority defaults to 1 rather than 0; Len and Order default to 0.
        /// </summary>
        private int priority = 1;
        private int len;
        private int order;
        //发送该节目中的resource批号
        private String batch = "";

        //Led设备名
        private String ledName;

        //program相关实体
        private LEDProgramModel program;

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

        /// <summary>
        /// Len and Order are plain ints with no range check; negative values pass through
        /// unchanged.
        /// </summary>
        public int Len
        {
            get { return len; }
            set { len = value; }
        }

        public int Priority
        {
            get { return priority; }
            set { priority = value; }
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

        public int Order
        {
            get { return order; }
            set { order = value; }
        }

        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string SendState
        {
            get { return sendState; }
            set { sendState = value; }
        }

        public string CheckState
        {
            get { return checkState; }
            set { checkState = value; }
        }

        public string SendUserId
        {
            get { return sendUserId; }
            set { sendUserId = value; }
        }

        public string CheckUserId
        {
            get { return checkUserId; }
            set { checkUserId = value; }
        }

        public string UncheckUserId
        {
            get { return uncheckUserId; }
            set { uncheckUserId = value; }
        }

        public DateTime SendTime
        {
            get { return sendTime; }
            set { sendTime = value; }
        }

        public DateTime CheckTime
        {
            get { return checkTime; }
            set { checkTime = value; }
        }

        public DateTime UncheckTime
        {
            get { return uncheckTime; }
            set { uncheckTime = value; }
        }

        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        public String Batch
        {
            get { return batch; }
            set { batch = value; }
        }

        /// <summary>
        /// LedName and Program are null on a new instance, unlike the string fields above, so
        /// readers must check them before use.
        /// </summary>
        public string LedName
        {
            get { return ledName; }
            set { ledName = value; }
        }

        /// <summary>
        /// Program holds the full LEDProgramModel; nothing here checks that its Id equals
        /// ProgramId.
        /// </summary>
        public LEDProgramModel Program
        {
            get { return program; }
            set { program = value; }
        }
    }
}
