using System;
using System.Collections.Generic;

using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 创建树形菜单委托
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="userGroups"></param>
    /// <returns></returns>
    public delegate List<ExtPlayerTreeNodeModel> BuildTreeHandle( string nodeId, List<GroupModel> userGroups, PlayerFilter filter );
    /// <summary>
    /// 播放器过滤器委托
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public delegate Boolean PlayerFilter( ExtPlayerTreeNodeModel player );
}
