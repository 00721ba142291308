/*
 * Builds the hospital-information menu for a terminal and lists one category's items with web
 * addresses for their files. The menu reads every enabled category once and links children to
 * parents in memory. It keeps as top entries the categories of the single group chosen for the
 * terminal.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM.Player;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The hospital information a terminal shows: the categories of its ward's group (else the
    /// default group) with their sub-categories, and the items of a category with their files.
    /// </summary>
    public class WmPlayerHospitalDAO : WmPlayerDAO, IWmPlayerHospitalDAO
    {
        public InterfaceInfoCates GetHospitalInfoCateList(string DeviceId, string Adress, int WebPort, DbConnection connection)
        {
            List<InfoCate> all = Query<InfoCate>(connection, "select c.`Id` as CateId, c.`Name`, c.`ParentId`, c.`Category` + 0 as Category from `wmhospitalinfocate` c where ifnull(c.`Enable`, '1') <> '0' order by c.`OrderNo` + 0, c.`Name`");
            // Groups bound to the terminal's wards sort before the default group, so the default
            // is used only when no ward group exists; @device fills both DeviceWards copies.
            List<string> top = Strings(connection, "select r.`CategoryId` from `wmhospitalinfogroupref` r where r.`GroupId` = (select g.`Id` from `wmhospitalinfogroup` g "
                + "where g.`WardCode` in " + DeviceWards + " or g.`IsDefault` = '1' order by g.`WardCode` in " + DeviceWards + " desc limit 1) order by r.`OrderNo`", P("@device", DeviceId));
            // Every category gets its children, so sub-categories nest to any depth through the
            // same objects.
            foreach (InfoCate cate in all) cate.InfoCateList = all.Where(c => c.ParentId == cate.CateId).ToList();
            // Top entries follow the group's order; ids whose category is disabled or missing are
            // dropped.
            return new InterfaceInfoCates { InfoCateList = top.Select(id => all.FirstOrDefault(c => c.CateId == id)).Where(c => c != null).ToList() };
        }

        public InterfaceInfoItems GetHospitalInfoItemList(string cateId, string DeviceId, string Adress, int WebPort, DbConnection connection)
        {
            // A missing file leaves ResourcePath null and Category 0.
            List<InfoItem> items = Query<InfoItem>(connection, "select i.`Id` as InfoItemId, i.`CategoryId` as InfoCateId, r.`Path` as ResourcePath, i.`Name` as InfoName, ifnull(r.`Category`, 0) as Category, i.`Remark` "
                + "from `wmhospitalinfo` i left join `wmresource` r on r.`RescourceId` = i.`ResourceId` where i.`CategoryId` = @cate order by i.`OrderNo` + 0, i.`Name`", P("@cate", cateId));
            items.ForEach(i => i.ResourcePath = Url(Adress, WebPort, i.ResourcePath));
            return new InterfaceInfoItems { InfoItemList = items };
        }
    }
}
