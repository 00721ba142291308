/*
 * Reads and writes schedules, always selecting them through Select so that each row carries its
 * category's name. Add stores Id plus every column in Columns, while Modify leaves out
 * CreateUserId and CreateTime, so the creator and the creation time survive edits.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Schedules (table scheduling), read with the name of their category.
    /// </summary>
    public class SchedulingDAO : BaseDAO, ISchedulingDAO
    {
        private static readonly string[] Columns = { "Name", "CreateUserId", "CreateTime", "ModifyUserId", "ModifyTime", "Remark", "CategoryId" };
        /// <summary>
        /// The left join keeps schedules whose category is missing, and their CategoryName is then
        /// null. Conditions name s. columns because both tables have an Id and a Name.
        /// </summary>
        private const string Select = "select s.*, c.`Name` as `CategoryName` from `scheduling` s left join `category` c on c.`Id` = s.`CategoryId`";

        public string Add(SchedulingModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "scheduling", model, new[] { "Id" }.Concat(Columns).ToArray());
            return model.Id;
        }

        public void Delete(string id, DbConnection conn)
        {
            Execute(conn, "delete from `scheduling` where `Id` = @id", P("@id", id));
        }

        public List<SchedulingModel> FindAll(DbConnection conn)
        {
            return Query<SchedulingModel>(conn, Select + " order by s.`CreateTime` desc");
        }

        public List<SchedulingModel> FindAllGroup(List<string> userIds, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            // Only schedules created by one of userIds, newest first.
            return Query<SchedulingModel>(conn, Select + " where s.`CreateUserId` in (" + InList(userIds, parms) + ") order by s.`CreateTime` desc", parms.ToArray());
        }

        public SchedulingModel FindById(string id, DbConnection conn)
        {
            return QueryOne<SchedulingModel>(conn, Select + " where s.`Id` = @id", P("@id", id));
        }

        public void Modify(SchedulingModel model, DbConnection conn)
        {
            Update(conn, "scheduling", model, "Id", "Name", "ModifyUserId", "ModifyTime", "Remark", "CategoryId");
        }
    }
}
