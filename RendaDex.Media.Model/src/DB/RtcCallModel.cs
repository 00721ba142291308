/*
 * Holds one RTC call request as plain values: serial number, calling and called device names, the
 * caller's IP, call type, call time, display name and service category. Each property reads and
 * writes its own private field with no checks, so any value, null included, is stored and returned
 * as given.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// Rtc呼叫请求的对象
    /// </summary>
    public class RtcCallModel
    {
        //流水号
        private string serialNo;
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }


        //离院终端号，前端理解为设备名。如：1床，2床
        private string fromDevice;
        /// <summary>
        /// 离院终端号，前端理解为设备名。如：1床，2床
        /// </summary>
        public string FromDevice
        {
            get { return fromDevice; }
            set { fromDevice = value; }
        }

        //离院终端IP
        private string fromIP;
        /// <summary>
        /// 离院终端IP
        /// </summary>
        public string FromIP
        {
            get { return fromIP; }
            set { fromIP = value; }
        }

        //呼叫类型   音频1，视频2，音视频3
        private int callType;
        /// <summary>
        /// 呼叫类型   音频1，视频2，音视频3
        /// </summary>
        public int CallType
        {
            // Defaults to 0 when never set, which is none of the listed types 1, 2 or 3.
            get { return callType; }
            set { callType = value; }
        }


        //到院终端，前端理解为设备名。如：护士站，门诊

        private string toDevice;
        /// <summary>
        /// 到院终端，前端理解为设备名。如：护士站，门诊
        /// </summary>
        public string ToDevice
        {
            get { return toDevice; }
            set { toDevice = value; }
        }

        //呼叫时间
        private DateTime callTime;
        /// <summary>
        /// 呼叫时间
        /// </summary>
        public DateTime CallTime
        {
            // Unset, this returns DateTime.MinValue, because DateTime is a value type and cannot
            // be null.
            get { return callTime; }
            set { callTime = value; }
        }


        //呼叫名称 a电话-对方姓名
        private string callName;
        /// <summary>
        /// 呼叫名称 a电话-对方姓名
        /// </summary>
        public string CallName
        {
            get { return callName; }
            set { callName = value; }
        }

        //呼叫分类。0--主叫;1--转呼
        private string serviceType;
        /// <summary>
        /// 呼叫分类。0--主叫;1--转呼
        /// </summary>
        public string ServiceType
        {
            // Kept as a string, so the codes are compared as text and null means never set.
            get { return serviceType; }
            set { serviceType = value; }
        }
    }
}
