/*
 * Stores LED screens and the free name/value settings tied to each screen by LEDId. Screens are
 * looked up by id, device id, group, or the value of an ip setting, and FindAllLedWithAttrs fills
 * each screen's Attributes from ledattribute. Deleting a screen and deleting its settings are
 * separate calls, so both are needed to remove a screen fully.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// LED screens (table led) and their name/value settings (table ledattribute).
    /// </summary>
    public class LEDDAO : BaseDAO, ILEDDAO
    {
        private static readonly string[] Columns = { "Id", "Name", "DeviceId", "GroupId", "CreateTime" };
        private static readonly string[] AttrColumns = { "Id", "LEDId", "Name", "Value", "Remark" };

        public void Add(LEDModel model, DbConnection conn)
        {
            // An empty or null Id is replaced on the passed model itself, so the caller can read
            // the new id after the call.
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "led", model, Columns);
        }

        public void AddAttribute(LEDAttributeModel item, DbConnection conn)
        {
            if (string.IsNullOrEmpty(item.Id)) item.Id = NewID();
            Insert(conn, "ledattribute", item, AttrColumns);
        }

        public void AllocationGroup(string ledId, string groupId, DbConnection conn)
        {
            Execute(conn, "update `led` set `GroupId` = @groupId where `Id` = @id", P("@groupId", groupId), P("@id", ledId));
        }

        public void DeleteAttribute(string ledId, DbConnection conn)
        {
            Execute(conn, "delete from `ledattribute` where `LEDId` = @id", P("@id", ledId));
        }

        public void DeleteLED(string ledId, DbConnection conn)
        {
            Execute(conn, "delete from `led` where `Id` = @id", P("@id", ledId));
        }

        public List<LEDModel> FindAllLedWithAttrs(DbConnection conn)
        {
            return WithAttrs(Query<LEDModel>(conn, "select * from `led` order by `Name`"), conn);
        }

        public List<LEDAttributeModel> FindAttrs(string id, DbConnection conn)
        {
            return Query<LEDAttributeModel>(conn, "select * from `ledattribute` where `LEDId` = @id", P("@id", id));
        }

        public LEDModel FindByDeviceId(string deviceId, DbConnection conn)
        {
            return QueryOne<LEDModel>(conn, "select * from `led` where `DeviceId` = @deviceId", P("@deviceId", deviceId));
        }

        /// <summary>
        /// The screens of a group; "" gives the screens of no group.
        /// </summary>
        public List<LEDModel> FindByGroupId(string groupId, DbConnection conn)
        {
            // ifnull turns a NULL GroupId into '', and a null groupId is sent as ''. So null and
            // "" both return the screens that have no group.
            return Query<LEDModel>(conn, "select * from `led` where ifnull(`GroupId`, '') = @groupId order by `Name`", P("@groupId", groupId ?? string.Empty));
        }

        public LEDModel FindById(string id, DbConnection conn)
        {
            return QueryOne<LEDModel>(conn, "select * from `led` where `Id` = @id", P("@id", id));
        }

        public List<LEDModel> FindByIp(string ip, DbConnection conn)
        {
            // The setting's name is matched as ip in any case (IP, Ip, ip), but its value must
            // equal ip exactly.
            return Query<LEDModel>(conn, "select l.* from `led` l join `ledattribute` a on a.`LEDId` = l.`Id` where lower(a.`Name`) = 'ip' and a.`Value` = @ip", P("@ip", ip));
        }

        public void Modify(LEDModel led, DbConnection conn)
        {
            Update(conn, "led", led, "Id", "Name", "DeviceId", "GroupId", "CreateTime");
        }

        /// <summary>
        /// Updates the setting by its id, or, without one, the screen's setting of the same name.
        /// </summary>
        public void ModifyAttribute(LEDAttributeModel item, DbConnection conn)
        {
            // When item.Id is null, `Id` = NULL is never true, so only the LEDId/name branch
            // applies, and names match in any case. If no row matches, nothing is added, so a new
            // setting needs AddAttribute.
            Execute(conn, "update `ledattribute` set `Value` = @value, `Remark` = @remark where `Id` = @id or (`LEDId` = @ledId and lower(`Name`) = lower(@name))",
                P("@value", item.Value), P("@remark", item.Remark), P("@id", item.Id), P("@ledId", item.LEDId), P("@name", item.Name));
        }

        private List<LEDModel> WithAttrs(List<LEDModel> models, DbConnection conn)
        {
            // This runs one FindAttrs query per screen, so ten screens cost eleven queries in all.
            foreach (LEDModel m in models) m.Attributes = FindAttrs(m.Id, conn);
            return models;
        }
    }
}
