/*
 * Keeps LED program records and, apart from them, one content XML per program keyed by ProgramId.
 * Add returns the id it stored, which is the key that AddProgramContent needs. Content is only
 * ever inserted, so replacing it takes DeleteProgramContent and then AddProgramContent. Delete
 * removes the program row alone.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// LED programs (table ledprogram) and their content XML (table ledprogramcontent).
    /// </summary>
    public class LEDProgramDAO : BaseDAO, ILEDProgramDAO
    {
        private static readonly string[] Columns = { "Id", "Name", "Type", "CreateUserId", "ModifyUserId", "CreateTime", "ModifyTime", "CategoryId", "Json" };

        public string Add(LEDProgramModel model, DbConnection conn)
        {
            if (string.IsNullOrEmpty(model.Id)) model.Id = NewID();
            Insert(conn, "ledprogram", model, Columns);
            // An Id set by the caller is kept; a new one is made only when Id is null or empty.
            return model.Id;
        }

        public void AddProgramContent(string id, string xml, DbConnection conn)
        {
            Execute(conn, "insert into `ledprogramcontent` (`ProgramId`, `Xml`) values (@id, @xml)", P("@id", id), P("@xml", xml));
        }

        public void Delete(string id, DbConnection conn)
        {
            Execute(conn, "delete from `ledprogram` where `Id` = @id", P("@id", id));
        }

        public void DeleteProgramContent(string id, DbConnection conn)
        {
            Execute(conn, "delete from `ledprogramcontent` where `ProgramId` = @id", P("@id", id));
        }

        public IList<LEDProgramModel> FindAll(DbConnection conn)
        {
            return Query<LEDProgramModel>(conn, "select * from `ledprogram` order by `ModifyTime` desc");
        }

        public LEDProgramModel FindById(string id, DbConnection conn)
        {
            return QueryOne<LEDProgramModel>(conn, "select * from `ledprogram` where `Id` = @id", P("@id", id));
        }

        public IList<LEDProgramModel> FindByName(string name, DbConnection conn)
        {
            // Names are not kept unique here, so an exact match can return several programs or
            // none.
            return Query<LEDProgramModel>(conn, "select * from `ledprogram` where `Name` = @name", P("@name", name));
        }

        public string FindProgramContent(string id, DbConnection conn)
        {
            // `as string` yields null both when no content row exists and when Xml is a database
            // NULL.
            return Scalar(conn, "select `Xml` from `ledprogramcontent` where `ProgramId` = @id", P("@id", id)) as string;
        }

        public void Modify(LEDProgramModel model, DbConnection conn)
        {
            // CreateUserId and CreateTime are left out, so an update keeps the original creator
            // and creation time.
            Update(conn, "ledprogram", model, "Id", "Name", "Type", "ModifyUserId", "ModifyTime", "CategoryId", "Json");
        }
    }
}
