using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// 预约信息
    /// </summary>
    [Serializable]
    public class YYInfoModel
    {
        /// <summary>
        /// 预约编号
        /// </summary>
        public string ID
        {
            // With [Serializable] and auto-properties, binary serialization stores the generated
            // backing fields, so renaming a property stops earlier stored instances from loading.
            get;
            set;
        }
        /// <summary>
        /// 预约时间 开始时间
        /// </summary>
        public DateTime StartTime
        {
            // An unset DateTime stays DateTime.MinValue, never null, so callers cannot tell a
            // missing time by a null check.
            get;
            set;
        }
        /// <summary>
        /// 预约时间 结束时间
        /// </summary>
        public DateTime EndTime
        {
            get;
            set;
        }
        /// <summary>
        /// 服务类型 ID
        /// </summary>
        public string TypeId
        {
            get;
            set;
        }
        /// <summary>
        /// 身份证
        /// </summary>
        public string IdCardNO
        {
            get;
            set;
        }
        /// <summary>
        /// 电话
        /// </summary>
        public string Phone
        {
            get;
            set;
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatTime
        {
            get;
            set;
        }

        public string YYNumber { get; set; }
        public string Address { get; set; }
        public string YYName { get; set; }
        public string Tel { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string TypeName { get; set; }
    }
}
