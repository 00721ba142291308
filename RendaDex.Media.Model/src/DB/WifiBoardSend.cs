using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// 日志表
    /// </summary>  
    public class WifiBoardSend
    {
        /// <summary>
        /// 记录编号
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 命令编号
        /// </summary>
        public string cmdid { get; set; }

        /// <summary>
        /// MAC地址
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime createtime { get; set; }
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime? sendtime { get; set; }
        /// <summary>
        /// 节目编号
        /// </summary>
        public string programid { get; set; }

        /// <summary>
        /// 节目名称
        /// </summary>
        public string programname { get; set; }
        /// <summary>
        /// 该终端选择同步或者异步发送内容 1,同步
        /// </summary>
        public int? synchronizecontents { get; set; }

        /// <summary>
        /// 图片,xml
        /// </summary>
        public Byte[] thumbnail { get; set; }

        /// <summary>
        /// refreshside is free text, matching the field of the same name in WifiBoardSendHis.
        /// </summary>
        public string refreshside { get; set; }

        /// <summary>
        /// pattern is a non-nullable int, so an unset row carries 0. Unlike in WifiBoardSendHis,
        /// sendtime here is nullable.
        /// </summary>
        public int pattern { get; set; }
    }
}
