/*
 * Declares LED program storage. Program records and their XML content are stored apart, keyed by
 * the same id, so an add, modify or delete of a program may also need the content calls.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ILEDProgramDAO
    {
        /// <summary>
        /// Returns the new program's id, which AddProgramContent then takes.
        /// </summary>
        string Add(LEDProgramModel model, DbConnection conn);
        void AddProgramContent(string id, string xml, DbConnection conn);
        void Delete(string id, DbConnection conn);
        void DeleteProgramContent(string id, DbConnection conn);
        IList<LEDProgramModel> FindAll(DbConnection conn);
        LEDProgramModel FindById(string id, DbConnection conn);
        IList<LEDProgramModel> FindByName(string name, DbConnection conn);
        /// <summary>
        /// Returns the stored XML text for a program id.
        /// </summary>
        string FindProgramContent(string id, DbConnection conn);
        void Modify(LEDProgramModel model, DbConnection conn);
    }
}
