/*
 * Declares storing, deleting and reading a program's XML content by id, on a DbConnection the
 * caller supplies.
 */
using System.Data.Common;

namespace RendaDex.Media.IDAO
{
    public interface IProgramContentDAO
    {
        void Add(string programId, string xml, DbConnection conn);
        void Delete(string id, DbConnection conn);
        string Find(string id, DbConnection conn);
    }
}
