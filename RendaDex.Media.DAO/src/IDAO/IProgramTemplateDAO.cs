/*
 * Declares template access that reuses ProgramModel. Adding a template returns a string, and
 * templates can be read by id, name or state, or deleted by id.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IProgramTemplateDAO
    {
        string AddTemplate(ProgramModel model, DbConnection conn);
        void DeleteTemplate(string id, DbConnection conn);
        ProgramModel FindTemplateById(string id, DbConnection conn);
        IList<ProgramModel> FindTemplateByName(string name, DbConnection conn);
        IList<ProgramModel> FindTemplateByState(string state, DbConnection conn);
    }
}
