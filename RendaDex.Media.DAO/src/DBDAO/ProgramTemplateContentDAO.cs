/*
 * Stores and reads the Xml body of each program template, keyed by template id, in a table of its
 * own apart from the template's columns. Add and Delete each run one statement, and Find returns a
 * single value.
 */
using System.Data.Common;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The Xml of each program template (table programtemplatecontent, one row a template).
    /// </summary>
    public class ProgramTemplateContentDAO : BaseDAO, IProgramTemplateContentDAO
    {
        public void Add(string templateId, string xml, DbConnection conn)
        {
            Execute(conn, "insert into `programtemplatecontent` (`TemplateId`,`Xml`) values (@templateId,@xml)", P("@templateId", templateId), P("@xml", xml));
        }

        public void Delete(string id, DbConnection conn)
        {
            Execute(conn, "delete from `programtemplatecontent` where `TemplateId` = @templateId", P("@templateId", id));
        }

        public string Find(string id, DbConnection conn)
        {
            // The as cast gives null when no row matches or when the column holds DBNull.
            return Scalar(conn, "select `Xml` from `programtemplatecontent` where `TemplateId` = @templateId", P("@templateId", id)) as string;
        }
    }
}
