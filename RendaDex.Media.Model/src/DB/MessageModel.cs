/*
 * Holds one queued message: source and target identifiers, a numeric category and sub-type, a byte
 * payload with its used length, creation and expiry times, a priority and a state. The class only
 * stores values; nothing here checks expiry, orders by priority or validates DataLength against
 * Data.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //消息实体类
    public class MessageModel
    {
        private string _messageId;
        public string MessageId
        {
            get { return _messageId; }
            set { _messageId = value; }
        }

        private string _sourceId;
        public string SourceId
        {
            get { return _sourceId; }
            set { _sourceId = value; }
        }

        //目标号
        private string _targetId;
        public string TargetId
        {
            get { return _targetId; }
            set { _targetId = value; }
        }

        //消息大类
        private int _category;
        public int Category
        {
            get { return _category; }
            set { _category = value; }
        }

        //消息小类
        private int _type;
        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        //消息内容
        private byte[] _data;
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        //消息内容实际长度
        private int _dataLength;
        /// <summary>
        /// DataLength is stored independently of Data.Length; reading DataLength bytes from Data
        /// assumes the buffer is at least that long, which nothing here enforces.
        /// </summary>
        public int DataLength
        {
            get { return _dataLength; }
            set { _dataLength = value; }
        }

        //创建时间
        private DateTime _createTime;
        public DateTime CreateTime
        {
            get { return _createTime; }
            set { _createTime = value; }
        }

        //过期时间
        private DateTime _expiredTime;
        /// <summary>
        /// ExpiredTime and CreateTime stay DateTime.MinValue, and Priority and State stay 0, until
        /// assigned.
        /// </summary>
        public DateTime ExpiredTime
        {
            get { return _expiredTime; }
            set { _expiredTime = value; }
        }

        //优先级
        private int _priority;
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        //状态
        private int _state;
        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
    }
}
