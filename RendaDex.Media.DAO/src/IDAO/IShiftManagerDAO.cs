/*
 * Declares the data access for shift records: building and changing a record, deleting a list by
 * id, and reading one by id or by terminal name and week. GetPage returns a page and GetCount
 * gives the total.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IShiftManagerDAO
    {
        void Build(ShiftManagerModel model, DbConnection conn);
        void Modify(ShiftManagerModel model, DbConnection conn);
        void DeleteById(IList<string> ids, DbConnection conn);
        ShiftManagerModel GetByWeekAndTerminalName(DbConnection conn, string terminalName, string week);
        ShiftManagerModel GetShiftById(DbConnection conn, string id);
        int GetCount(DbConnection conn);
        IList<ShiftManagerModel> GetPage(int start, int limit, DbConnection conn);
    }
}
