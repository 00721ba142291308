/*
 * Keeps program templates as rows that reuse the program table's column list. The Xml body lives
 * under the same id through ProgramTemplateContentDAO, so adding or deleting a template takes a
 * call to each class.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Program templates (table programtemplate, the program's columns; the Xml is in
    /// programtemplatecontent). A blank state finds every template.
    /// </summary>
    public class ProgramTemplateDAO : BaseDAO, IProgramTemplateDAO
    {
        public string AddTemplate(ProgramModel model, DbConnection conn)
        {
            // A fresh id replaces any id the model already had. It is returned so the caller can
            // key the Xml row with it.
            model.Id = NewID();
            // The column list is Id followed by ProgramDAO.Columns, so this table must carry every
            // column the program table writes.
            Insert(conn, "programtemplate", model, new[] { "Id" }.Concat(ProgramDAO.Columns).ToArray());
            return model.Id;
        }

        public void DeleteTemplate(string id, DbConnection conn)
        {
            Execute(conn, "delete from `programtemplate` where `Id` = @id", P("@id", id));
        }

        public ProgramModel FindTemplateById(string id, DbConnection conn)
        {
            return QueryOne<ProgramModel>(conn, "select * from `programtemplate` where `Id` = @id", P("@id", id));
        }

        public IList<ProgramModel> FindTemplateByName(string name, DbConnection conn)
        {
            return Query<ProgramModel>(conn, "select * from `programtemplate` where `Name` = @name", P("@name", name));
        }

        public IList<ProgramModel> FindTemplateByState(string state, DbConnection conn)
        {
            // Null becomes a blank state, which makes the first condition true so every row
            // matches. Any other value must match State exactly.
            return Query<ProgramModel>(conn, "select * from `programtemplate` where (@state = '' or `State` = @state) order by `Name`", P("@state", state ?? string.Empty));
        }
    }
}
