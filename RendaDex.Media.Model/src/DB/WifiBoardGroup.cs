using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// 分组模型
    /// </summary> 
    public class WifiBoardGroup
    {
        /// <summary>
        /// 根节点分组ID
        /// </summary>
        public const int DefaultGroupID = -1;


        /// <summary>
        /// 编号
        /// </summary>
        public int? id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 父编号
        /// </summary>
        public int? parentid { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime? modifytime { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        public string modifyuser { get; set; }
    }
}
