/*
 * A serializable record for one exchange. It holds the target, the type, category and state as
 * ints, the in and out times, and the content as a string.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //交换数据
    [Serializable]
    public class DataExchangeModel
    {
        public string Id { get; set; }

        //目标终端
        public string TargetId { get; set; }

        //类型 0:标签 1:表格
        public int Type { get; set; }

        public int Category { get; set; }

        //0:请求
        public int State { get; set; }

        public DateTime InTime { get; set; }

        public DateTime OutTime { get; set; }

        public string Content { get; set; }
    }
}
