/*
 * Declares database maintenance: the base directory, the tables of a database, and checking,
 * repairing and optimising tables named in a string, the first two with a pattern.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.BLL;

namespace RendaDex.Media.IDAO
{
    public interface IDatabaseDAO
    {
        string GetBaseDir(DbConnection conn);
        List<string> GetAllTable(DbConnection conn, string database);
        List<string> CheckTable(DbConnection conn, string tableNameStr, string pattern);
        List<TableStatusModel> RepairTable(DbConnection conn, string tableNameStr, string pattern);
        List<TableStatusModel> OptimizeTable(DbConnection conn, string tableNameStr);
    }
}
