using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The modules of the group bound to the terminal (wmtvmodulegrouptv), else of its ward's (one bound
    /// to no terminal first) or the default group, else every enabled module.
    /// </summary>
    public class WmPlayerModuleDAO : WmPlayerDAO, IWmPlayerModuleDAO
    {
        public InterfaceModules GetModuleList(string DeviceId, string Adress, int WebPort, DbConnection connection)
        {
            object group = Scalar(connection, "select g.`Id` from `wmtvmodulegroup` g left join `wmtvmodulegrouptv` v on v.`GroupId` = g.`Id` left join `player` p on p.`Id` = v.`TelevisionId` "
                + "where p.`DeviceId` = @device or g.`WardCode` in " + DeviceWards + " or g.`IsDefault` = '1' order by p.`DeviceId` <=> @device desc, g.`WardCode` in " + DeviceWards + " desc, v.`TelevisionId` is null desc limit 1", P("@device", DeviceId));
            InterfaceModules result = new InterfaceModules();
            result.ModuleList = group == null || group is System.DBNull
                ? Query<Module>(connection, "select m.* from `wmtvmodule` m where m.`Enable` = 1 order by m.`OrderNo`")
                : Query<Module>(connection, "select m.* from `wmtvmodule` m join `wmtvmodulegroupref` r on r.`ModuleId` = m.`Id` where r.`GroupId` = @group and m.`Enable` = 1 order by r.`OrderNo`", P("@group", group));
            result.ModuleList.ForEach(m => m.ModuleIcon = Url(Adress, WebPort, m.ModuleIcon));
            return result;
        }
    }
}
