/*
 * A serializable record of one action on a device: who responded, the action code, the device, the
 * action's type and time, spare content and target fields, a location, an IP and a creation date.
 * Each public property only reads or writes its private backing field, with no checks or
 * conversion.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// Binary serialization writes the private backing fields, so renaming them changes the
    /// serialized form.
    /// </summary>
    [Serializable]
    public class PlayerActionModel
    {
        /// <summary>
        /// The id is a string, not a number.
        /// </summary>
        private string _id;
        /// <summary>
        /// 响应者标识
        /// </summary>   
        private string _responderId;
        /// <summary>
        /// 行为操作编码(中/英文数字代码)codeId
        /// </summary>    
        private string _action;
        /// <summary>
        /// 设备码
        /// </summary>	   
        private string _deviceId;
        /// <summary>
        /// 行为类型(上/下午启播/关播)
        /// </summary>      
        private string _actionType;
        /// <summary>
        /// 开关时间(确切到时分秒)
        /// </summary>    
        private string _actionTime;
        /// <summary>
        /// 内容(冗余备用字段)
        /// </summary>    
        private string _content;
        /// <summary>
        /// 操作目标(冗余备用字段)
        /// </summary>     
        private string _target;
        /// <summary>
        /// The location coordinates are strings, so nothing here checks that they are numeric or in
        /// range.
        /// </summary>
        private string _locationX;
        private string _locationY;
        /// <summary>
        /// A free string; no address format is checked.
        /// </summary>
        private string _ip;
        /// <summary>
        /// 创建日期
        /// </summary>     
        private DateTime _createTime;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string ResponderId
        {
            set { _responderId = value; }
            get { return _responderId; }
        }
        public string Action
        {
            set { _action = value; }
            get { return _action; }
        }
        public string DeviceId
        {
            set { _deviceId = value; }
            get { return _deviceId; }
        }
        public string ActionType
        {
            set { _actionType = value; }
            get { return _actionType; }
        }
        /// <summary>
        /// ActionTime stays a string while CreateTime is a DateTime; no parsing or formatting
        /// happens here.
        /// </summary>
        public string ActionTime
        {
            set { _actionTime = value; }
            get { return _actionTime; }
        }
        public string Content
        {
            set { _content = value; }
            get { return _content; }
        }
        public string Target
        {
            set { _target = value; }
            get { return _target; }
        }
        public string LocationX
        {
            set { _locationX = value; }
            get { return _locationX; }
        }
        public string LocationY
        {
            set { _locationY = value; }
            get { return _locationY; }
        }
        public string Ip
        {
            set { _ip = value; }
            get { return _ip; }
        }
        public DateTime CreateTime
        {
            set { _createTime = value; }
            get { return _createTime; }
        }
    }
}
