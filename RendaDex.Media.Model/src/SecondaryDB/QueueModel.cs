/*
 * Represents one ticket in a service queue: its number, the counter and business it was issued
 * for, when it was queued, the queue counts, and which player device it is meant for. The class
 * only stores values; the counts and the sent flag are set by whatever code manages the queue, not
 * computed here.
 */
using System;

namespace RendaDex.Media.Model.SecondaryDB
{
    public class QueueModel
    {
        private string id = string.Empty;
        private string number = string.Empty;
        private string window = string.Empty;
        private string business = string.Empty;
        /// <summary>
        /// Defaults to the moment the object is built, so an entry created without an explicit time
        /// is stamped with its construction time.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        /// <summary>
        /// Both counts default to 0 and are independent of each other; nothing here checks that
        /// BusinessCount stays at or below AllCount.
        /// </summary>
        private int businessCount;
        private int allCount;
        /// <summary>
        /// Defaults to false, so a new entry starts as not yet sent.
        /// </summary>
        private bool isSend;
        /// <summary>
        /// The spelling DeivceId is part of the public property name, so callers must reference it
        /// as written.
        /// </summary>
        private string deivceId = string.Empty;
        private string playerName = string.Empty;
        /// <summary>
        /// Defaults to empty like the other strings; it is the only property here written in the
        /// short single-line form.
        /// </summary>
        private string code = string.Empty;

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        
        /// <summary>
        /// 队列号
        /// </summary>
        public string Number
        {
            get
            {
                return number;
            }
            set
            {
                number = value;
            }
        }
        /// <summary>
        /// 受理窗口
        /// </summary>
        public string Window
        {
            get
            {
                return window;
            }
            set
            {
                window = value;
            }
        }
        /// <summary>
        /// 受理业务
        /// </summary>
        public string Business
        {
            get
            {
                return business;
            }
            set
            {
                business = value;
            }
        }
        /// <summary>
        /// 排队时间
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return createTime;
            }
            set
            {
                createTime = value;
            }
        }

        /// <summary>
        /// 排在前面排队人数
        /// </summary>
        public int BusinessCount
        {
            get
            {
                return businessCount;
            }
            set
            {
                businessCount = value;
            }
        }

        /// <summary>
        /// 总队列人数
        /// </summary>
        public int AllCount
        {
            get
            {
                return allCount;
            }
            set
            {
                allCount = value;
            }
        }

        /// <summary>
        /// 是否发送给播放器
        /// </summary>
        public bool IsSend
        {
            get
            {
                return isSend;
            }
            set
            {
                isSend = value;
            }
        }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeivceId
        {
            get
            {
                return deivceId;
            }
            set
            {
                deivceId = value;
            }
        }

        /// <summary>
        /// 播放器名称
        /// </summary>
        public string PlayerName
        {
            get
            {
                return playerName;
            }
            set
            {
                playerName = value;
            }
        }

        public string Code
        {
            get { return code; }
            set { code = value; }
        }
    }
}
