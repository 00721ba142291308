/*
 * Keeps categories in MySQL. The Remark column holds the id of the user who made a category, and
 * FindByTypeUserId matches on it. Add refuses a second category with the same name within one
 * type.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Categories (table category); Remark holds the id of the user who made one.
    /// </summary>
    public class CategoryDAO : BaseDAO, ICategoryDAO
    {
        /// <summary>
        /// Adds the category unless one of its type has its name; then answers an empty id.
        /// </summary>
        public string Add(CategoryModel model, DbConnection conn)
        {
            // Names may repeat across types; only the (Type, Name) pair must be new.
            if (Count(conn, "select count(1) from `category` where `Type` = @type and `Name` = @name", P("@type", model.Type), P("@name", model.Name)) > 0)
                return string.Empty;
            // The id is written as it comes on the model; none is generated here.
            Insert(conn, "category", model, "Id", "Name", "Type", "Remark");
            return model.Id;
        }

        public void Delete(string id, DbConnection conn)
        {
            Execute(conn, "delete from `category` where `Id` = @id", P("@id", id));
        }

        public void Delete(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            Execute(conn, "delete from `category` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }

        public CategoryModel FindById(string id, DbConnection conn)
        {
            return QueryOne<CategoryModel>(conn, "select * from `category` where `Id` = @id", P("@id", id));
        }

        public List<CategoryModel> FindByType(string type, DbConnection conn)
        {
            return Query<CategoryModel>(conn, "select * from `category` where `Type` = @type order by `Name`", P("@type", type));
        }

        public List<CategoryModel> FindByTypeUserId(string type, string userId, DbConnection conn)
        {
            // Remark is compared to userId, so categories of the same type made by other users are
            // left out.
            return Query<CategoryModel>(conn, "select * from `category` where `Type` = @type and `Remark` = @userId order by `Name`", P("@type", type), P("@userId", userId));
        }

        public void Modify(CategoryModel model, DbConnection conn)
        {
            // Only Name is written; Type and Remark keep their stored values.
            Update(conn, "category", model, "Id", "Name");
        }
    }
}
