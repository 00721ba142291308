using System;using System.Linq;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// 数据上下文
    /// </summary>
    public class WifiBoardDataContext
    {
        /// <summary>
        /// These are static readonly rather than const, so other assemblies read the values at run
        /// time instead of compiling them in.
        /// </summary>
        public static readonly string PresetCatalog = "预设";
        public static readonly string DefaultCatalog = "默认";

        /// <summary>
        /// 编号
        /// </summary>
        public int? id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string catalog { get; set; }
        /// <summary>
        /// 上下文数据 xml
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime? modifytime { get; set; }
    }
    /// <summary>
    /// 查询对象
    /// </summary>
    public class DataContextRow
    {
        /// <summary>
        /// Each raw field has a display twin: source pairs with sourcetext, and column pairs with
        /// columntext.
        /// </summary>
        public string mode { get; set; }
        public string source { get; set; }
        public string sourcetext { get; set; }
        public string column { get; set; }
        public string columntext { get; set; }
        public string value { get; set; }
    }
}
