using System.Collections.Generic;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>

    /// 构建播放器树节点的执行委托（构建查询树）

    /// </summary>

    public delegate List<Model.Web.ExtPlayerTreeNodeModel> BuildTreeHandle(string nodeId, List<Model.DB.GroupModel> userGroups, PlayerFilter filter);


     /// <summary>

    /// 终端过滤器，用于过滤符合要求的终端

    /// </summary>

    public delegate bool PlayerFilter(Model.Web.ExtPlayerTreeNodeModel player);
}
