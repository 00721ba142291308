/*
 * Reads and writes sysconfig rows through the BaseDAO helpers, each method running on the
 * connection its caller passes in. Lookups and deletes match on TagKey exactly, by prefix, or by
 * Value together with Name.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// System settings (table sysconfig), one row per TagKey; "start like" finds the keys that
    /// begin with a prefix such as "clientinfo-".
    /// </summary>
    public class SysConfigDAO : BaseDAO, ISysConfigDAO
    {
        /// <summary>
        /// The column list Insert writes for a new row, so a new row sets both the create and the
        /// modify fields.
        /// </summary>
        private static readonly string[] Columns = { "TagKey", "Value", "Name", "State", "Remark", "CreateTime", "ModifyTime", "CreateUserId", "ModifyUserId" };

        public bool Add(SysConfigModel configModel, DbConnection connection)
        {
            // True only when the insert reports exactly one row.
            return Insert(connection, "sysconfig", configModel, Columns) == 1;
        }

        public void DeleteByName(string name, DbConnection connection)
        {
            Execute(connection, "delete from `sysconfig` where `Name` = @name", P("@name", name));
        }

        public bool DeleteByStartLikeTagkey(string tagkey, DbConnection conn)
        {
            // The prefix goes into a LIKE pattern, so a % or _ in it still matches as a wildcard.
            Execute(conn, "delete from `sysconfig` where `TagKey` like concat(@tagkey,'%')", P("@tagkey", tagkey));
            // Gives true even when no row matched, unlike DeleteByTagkey.
            return true;
        }

        public bool DeleteByTagkey(string tagkey, DbConnection conn)
        {
            // False when no row had the key.
            return Execute(conn, "delete from `sysconfig` where `TagKey` = @tagkey", P("@tagkey", tagkey)) > 0;
        }

        public void DeleteByTagkeySet(List<string> idSet, DbConnection connection)
        {
            var parms = new List<DbParameter>();
            // C# evaluates arguments from left to right, so InList fills parms before
            // parms.ToArray() reads them.
            Execute(connection, "delete from `sysconfig` where `TagKey` in (" + InList(idSet, parms) + ")", parms.ToArray());
        }

        public bool DeleteByValueAndName(string value, string name, DbConnection connection)
        {
            return Execute(connection, "delete from `sysconfig` where `Value` = @value and `Name` = @name", P("@value", value), P("@name", name)) > 0;
        }

        public List<SysConfigModel> FindByStartLikeTagkey(string tagkey, DbConnection conn)
        {
            return Query<SysConfigModel>(conn, "select * from `sysconfig` where `TagKey` like concat(@tagkey,'%')", P("@tagkey", tagkey));
        }

        public SysConfigModel FindByTagkey(string tagkey, DbConnection conn)
        {
            // Locks the row until the caller's transaction ends, so a read-then-write loses no other write.
            return QueryOne<SysConfigModel>(conn, "select * from `sysconfig` where `TagKey` = @tagkey for update", P("@tagkey", tagkey));
        }

        public SysConfigModel FindByTagkeyAndValueAndName(string tagkey, string value, string name, DbConnection connection)
        {
            return QueryOne<SysConfigModel>(connection, "select * from `sysconfig` where `TagKey` = @tagkey and `Value` = @value and `Name` = @name",
                P("@tagkey", tagkey), P("@value", value), P("@name", name));
        }

        public List<SysConfigModel> FindByValueAndName(string value, string name, DbConnection connection)
        {
            // Returns a list because Value and Name together may match several TagKeys.
            return Query<SysConfigModel>(connection, "select * from `sysconfig` where `Value` = @value and `Name` = @name", P("@value", value), P("@name", name));
        }

        public bool UpdateByTagkey(SysConfigModel model, DbConnection conn)
        {
            // The listed columns leave out CreateTime and CreateUserId. The method is true only
            // when exactly one row is counted, so an unknown key gives false.
            return Update(conn, "sysconfig", model, "TagKey", "Value", "Name", "State", "Remark", "ModifyTime", "ModifyUserId") == 1;
        }
    }
}
