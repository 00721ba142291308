using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// Marked serializable so queue calls can be passed as whole objects; Type and subType are
    /// plain ints, so out-of-range codes are not rejected.
    /// </summary>
    [Serializable]
    public class DataQueueModel
    {
        /// <summary>
        /// 类型 0:呼叫下一个 1:呼叫上一个 2:修改状态 3：服务 4：装备自检 5：网点
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 类型 0:窗口状态 1:业务状态 2：装备状态 3：人工状态
        /// </summary>
        public int subType { get; set; }

        /// <summary>
        /// 队列版本号
        /// </summary>
        public int VersionCode { get; set; }

        /// <summary>
        /// 上次呼叫时间
        /// </summary>
        public int CallTimes { get; set; }

        /// <summary>
        /// 是否呼叫
        /// </summary>
        public int IsCall { get; set; }

        /// <summary>
        /// 发送的描述信息
        /// </summary>
        public string Content { get; set; }
        public DataQueueModel()
        {

        }


    }
}
