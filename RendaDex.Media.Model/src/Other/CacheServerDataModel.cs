namespace RendaDex.Media.Model.Other
{
    /// <summary>
    /// 节点信息
    /// </summary>
    public class CacheServerDataModel
    {
        // PROPERTY: 注册的服务局端唯一编号
        public string DeviceId { get; set; }

        // PROPERTY: 节点名
        public string HostName { get; set; }

        // PROPERTY: 节点地址
        public string CacheAddress { get; set; }

        // PROPERTY: 节点权重（节点的优先级，比如1代表最优先，则优先从优先级为1的节点获取广告，如果没有广告，在取优先级为2的节点获取广告）
        public int Priority { get; set; }

    }

}
