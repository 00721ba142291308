using System;

namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// 设备
    /// </summary>
    public class WifiBoardModel
    {
        /// <summary>
        /// The root is -1, the same value as WifiBoardGroup.DefaultGroupID and TreeNode.RootId, so
        /// keep all three equal.
        /// </summary>
        public static readonly int RootGroupid = -1;

        /// <summary>
        /// A new board starts in the root group, so groupid is -1 rather than null until something
        /// assigns it.
        /// </summary>
        public WifiBoardModel() {
            this.groupid = RootGroupid;
        }

        /// <summary>
        /// 编号
        /// </summary>
        public int? id { get; set; }

        /// <summary>
        /// 模式
        /// </summary>
        public int? mode { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 分组编号
        /// </summary>
        public int? groupid { get; set; }

        /// <summary>
        /// Mac地址
        /// </summary>
        public string mac { get; set; }

        /// <summary>
        /// 电池容量
        /// </summary>
        public double? battery { get; set; }

        /// <summary>
        /// 屏幕宽度（毫米）
        /// </summary>
        public double width { get; set; }

        /// <summary>
        /// 屏幕高度（毫米）
        /// </summary>
        public double height { get; set; }

        /// <summary>
        /// 屏幕尺寸
        /// </summary>
        public int epdsize { get; set; }

        /// <summary>
        /// 屏幕颜色位面 
        /// </summary>
        public int? planes { get; set; }

        /// <summary>
        /// 休眠时间（秒）
        /// </summary>
        public int? sleeptime { get; set; }

        /// <summary>
        /// 设备版本
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 设备硬件
        /// </summary>
        public string model { get; set; }

        /// <summary>
        /// 设备厂商
        /// </summary>
        public string manufacturer { get; set; }

        /// <summary>
        /// 设备屏幕温度（0~50度）
        /// </summary>
        public double? temperature { get; set; }

        /// <summary>
        /// 推送状态，Fail：失败，Done：完成，Download：下载
        /// </summary>
        public string downloadstate { get; set; }

        /// <summary>
        /// 最后上报时间
        /// </summary>
        public DateTime? lastreporttime { get; set; }
    }

    /// <summary>
    /// categoryName is text kept beside the numeric categoryid, so the two can drift apart if only
    /// one is updated.
    /// </summary>
    public class WifiBoardProgram
    {
       
        public string id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        /// <summary>
        /// modifyTime is not nullable, so a program never given a time carries DateTime.MinValue.
        /// </summary>
        public DateTime modifyTime { get; set; }
        public string modifyUserId { get; set; }
        public string remark { get; set; }
        /// <summary>
        /// T1, T2 and T3 are plain ints, so an unset value reads as 0, which is indistinguishable
        /// from a real 0.
        /// </summary>
        public int T1 { get; set; }
        public int T2 { get; set; }
        public int T3 { get; set; }
        public string bak { get; set; }
        public string categoryName { get; set; }
        public int categoryid { get; set; }
    }
    /// <summary>
    /// 节目数据存储模型
    /// </summary>
    public class WifiBoardProgramContent
    {

        /// <summary>
        /// 节目内容ID
        /// </summary>
        public int id { get; set; }
        /// <summary>
        ///  节目ID
        /// </summary>
        public string programid { get; set; }

        /// <summary>
        /// 节目内容(xml)
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 图片,xml
        /// </summary>
        public Byte[] thumbnail { get; set; }

        /// <summary>
        /// 节目类别
        /// </summary>
        public string categoryname { get; set; }
    }
    /// <summary>
    /// 发送记录
    /// </summary>
    public class WifiBoardSendHis
    {
        /// <summary>
        /// id is not nullable here, so a record that has not yet been stored reads 0.
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// cmdid is text, kept separate from the numeric id.
        /// </summary>
        public string cmdid { get; set; }
        /// <summary>
        /// MAC地址
        /// </summary>
        public string mac { get; set; }

        public string name { get; set; }
        /// <summary>
        /// 来自物理机的节目ID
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
        /// 播放界面截图
        /// </summary>
        public Byte[] snapshot { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime sendtime { get; set; }
        /// <summary>
        /// 发送状态更新时间
        /// </summary>
        public DateTime updatetime { get; set; }
        /// <summary>
        /// 发送人
        /// </summary>
        public string sender { get; set; }


        /// <summary>
        /// 播放状态
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// refreshside is free text, and no set of allowed values is fixed in this class.
        /// </summary>
        public string refreshside { get; set; }

        public string remark { get; set; }

    }
    /// <summary>
    /// id is nullable, so a row can exist without an id, unlike in WifiBoardSendHis.
    /// </summary>
    public class wifiboardviewcomment
    {
        public int? id { get; set; }
        public string source { get; set; }
        public string comment { get; set; }
        public string column { get; set; }
    }
}
