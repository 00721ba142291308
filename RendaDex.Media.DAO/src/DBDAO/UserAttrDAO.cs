/*
 * Keeps a user's named values, where one name can hold several values for a user, such as many
 * desktop shortcuts. Count checks for an exact triple of user, name and value, Find lists all
 * values of a name, and Delete removes all of them at once.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// A user's named values (table userattr): desktop shortcuts, wallpaper.
    /// </summary>
    public class UserAttrDAO : BaseDAO, IUserAttr
    {
        public void Add(UserAttrModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "userattr", model, "Id", "UserId", "Name", "Value");
        }

        public int Count(string userId, string name, string value, DbConnection conn)
        {
            // This call binds to the base Count helper, not back to this method, because its first
            // argument is the connection.
            return Count(conn, "select count(1) from `userattr` where `UserId` = @userId and `Name` = @name and `Value` = @value",
                P("@userId", userId), P("@name", name), P("@value", value));
        }

        public void Delete(string userId, string name, DbConnection conn)
        {
            Execute(conn, "delete from `userattr` where `UserId` = @userId and `Name` = @name", P("@userId", userId), P("@name", name));
        }

        public List<UserAttrModel> Find(string userId, string name, DbConnection conn)
        {
            return Query<UserAttrModel>(conn, "select * from `userattr` where `UserId` = @userId and `Name` = @name", P("@userId", userId), P("@name", name));
        }
    }
}
