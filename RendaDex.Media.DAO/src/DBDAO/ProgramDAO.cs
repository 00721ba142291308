/*
 * Stores programs and reads them with their category name through Select. The lists drop the ids
 * held in the recycle bin through NotRecycled. Add and AddForSubServer share one insert over
 * Columns, and Modify writes the same columns minus the creation ones. LockPassword is read and
 * written only by its own two methods, so inserts and Modify leave it as it is.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.CommonLibrary.Page;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Programs (table program; the Xml is in programcontent). Add gives the program a new id,
    /// AddForSubServer keeps the id it brings. The lock password lives in the column LockPassword,
    /// which no model property maps. A blank state finds every state.
    /// </summary>
    public class ProgramDAO : BaseDAO, IProgramDAO
    {
        /// <summary>
        /// Columns written on insert besides Id. Modify drops CreateTime and CreateUserId from
        /// them.
        /// </summary>
        internal static readonly string[] Columns = { "Name", "State", "Bak0", "Bak1", "Bak2", "Bak3", "Bak4", "Bak5", "Bak6", "Bak7", "Bak8", "Bak9",
            "Remark", "CreateTime", "ModifyTime", "CreateUserId", "ModifyUserId", "CategoryId", "Json" };
        /// <summary>
        /// Left join, so a program whose category is missing still appears, with a null
        /// CategoryName.
        /// </summary>
        private const string Select = "select p.*, c.`Name` as `CategoryName` from `program` p left join `category` c on c.`Id` = p.`CategoryId`";

        /// <summary>
        /// The lists leave out the programs the recycle bin holds.
        /// </summary>
        private const string NotRecycled = " p.`Id` not in (select `ObjIdStr` from `recyclebin` where `RecycleType` = 'program')";

        public string Add(ProgramModel model, DbConnection conn)
        {
            // Overwrites any id the caller set. On this path AddForSubServer's own empty check
            // therefore never keeps an old id.
            model.Id = NewID();
            return AddForSubServer(model, conn);
        }

        public string AddForSubServer(ProgramModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "program", model, new[] { "Id" }.Concat(Columns).ToArray());
            return model.Id;
        }

        public int Count(DbConnection conn)
        {
            // Counts every program, including those in the recycle bin, unlike the lists.
            return Count(conn, "select count(1) from `program`");
        }

        public void Delete(string id, DbConnection conn)
        {
            Execute(conn, "delete from `program` where `Id` = @id", P("@id", id));
        }

        public List<ProgramModel> FindByCategoryId(string id, DbConnection conn)
        {
            // Reads the table alone, with no CategoryName and no recycle bin filter.
            return Query<ProgramModel>(conn, "select * from `program` where `CategoryId` = @id order by `Name`", P("@id", id));
        }

        public ProgramModel FindById(string programId, DbConnection connection)
        {
            return QueryOne<ProgramModel>(connection, Select + " where p.`Id` = @id", P("@id", programId));
        }

        public IList<ProgramModel> FindByName(string name, DbConnection conn)
        {
            return Query<ProgramModel>(conn, "select * from `program` where `Name` = @name", P("@name", name));
        }

        public IList<ProgramModel> FindByState(string state, DbConnection conn)
        {
            // A null state becomes an empty string, and @state = '' then makes the first condition
            // true for every row. A state of 1 keeps only the rows whose State equals it.
            return Query<ProgramModel>(conn, Select + " where (@state = '' or p.`State` = @state) and" + NotRecycled + " order by p.`Name`", P("@state", state ?? string.Empty));
        }

        public IList<ProgramModel> FindByStateUserId(string state, string userId, DbConnection conn)
        {
            // Wraps the single id in a one-element list and reuses the list overload.
            return FindByStateUserId(state, new List<string> { userId }, conn);
        }

        /// <summary>
        /// The programs of the state made by one of the users.
        /// </summary>
        public IList<ProgramModel> FindByStateUserId(string state, List<string> userIds, DbConnection conn)
        {
            // @state goes in first, and InList then appends the user ids' parameters, so all of
            // them reach the query as one array.
            var parms = new List<DbParameter> { P("@state", state ?? string.Empty) };
            return Query<ProgramModel>(conn, Select + " where (@state = '' or p.`State` = @state) and" + NotRecycled + " and p.`CreateUserId` in (" + InList(userIds, parms) + ") order by p.`Name`", parms.ToArray());
        }

        public string GetProgramLockById(string id, DbConnection conn)
        {
            // The as cast yields null when LockPassword is DBNull.
            return Scalar(conn, "select `LockPassword` from `program` where `Id` = @id", P("@id", id)) as string;
        }

        public bool IsExist(DbConnection conn, string id)
        {
            return Count(conn, "select count(1) from `program` where `Id` = @id", P("@id", id)) > 0;
        }

        /// <summary>
        /// Writes every column but the creation's.
        /// </summary>
        public void Modify(ProgramModel program, DbConnection conn)
        {
            // The Where builds a new array on each call and leaves the static Columns unchanged.
            Update(conn, "program", program, "Id", Columns.Where(c => c != "CreateTime" && c != "CreateUserId").ToArray());
        }

        /// <summary>
        /// The programs of category oldCategoryId move to categoryId.
        /// </summary>
        public void ModifyCategory(string categoryId, string oldCategoryId, DbConnection conn)
        {
            Execute(conn, "update `program` set `CategoryId` = @categoryId where `CategoryId` = @oldCategoryId", P("@categoryId", categoryId), P("@oldCategoryId", oldCategoryId));
        }

        public bool ModifyProgramLock(string id, string lockPassword, DbConnection conn)
        {
            // True only when Execute reports at least one updated row.
            return Execute(conn, "update `program` set `LockPassword` = @lockPassword where `Id` = @id", P("@lockPassword", lockPassword), P("@id", id)) > 0;
        }

        public void ModifyProgramName(string id, string name, DbConnection conn)
        {
            Execute(conn, "update `program` set `Name` = @name where `Id` = @id", P("@name", name), P("@id", id));
        }

        public bool ModifyProgramRemark(string id, string remark, DbConnection conn)
        {
            return Execute(conn, "update `program` set `Remark` = @remark where `Id` = @id", P("@remark", remark), P("@id", id)) > 0;
        }

        public IList<ProgramModel> PageFind(int start, int limit, string sort, string dir, DbConnection conn)
        {
            // NotRecycled follows "where" directly, and its leading space keeps the SQL valid.
            return Query<ProgramModel>(conn, Select + " where" + NotRecycled + PageHelper.OrderBy(sort, dir, "ModifyTime") + " limit @pageStart, @pageLimit", P("@pageStart", start), P("@pageLimit", limit));
        }

        public void UpdateCategoryId(string id, string categoryId, DbConnection conn)
        {
            Execute(conn, "update `program` set `CategoryId` = @categoryId where `Id` = @id", P("@categoryId", categoryId), P("@id", id));
        }
    }
}
