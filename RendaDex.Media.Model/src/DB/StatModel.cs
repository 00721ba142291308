/*
 * A serializable class for one generic statistics result row, with an id, seven text columns, six
 * integer counts and one double.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //统计结果行：Bk* 为文本列，Count* 为计数列
    [Serializable]
    public class StatModel
    {
        public string Id { get; set; }

        public string Bk1 { get; set; }
        public string Bk2 { get; set; }
        public string Bk3 { get; set; }
        public string Bk4 { get; set; }
        public string Bk5 { get; set; }
        public string Bk6 { get; set; }
        public string Bk7 { get; set; }

        public int Count1 { get; set; }
        public int Count2 { get; set; }
        public int Count3 { get; set; }
        public int Count4 { get; set; }
        public int Count5 { get; set; }
        public int Count6 { get; set; }

        /// <summary>
        /// The only floating-point column, alongside the integer counts.
        /// </summary>
        public double Double1 { get; set; }
    }
}
