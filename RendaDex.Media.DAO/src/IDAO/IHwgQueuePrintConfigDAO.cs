/*
 * Declares CRUD plus Enable for queue print configs. Unlike most interfaces here, the connection
 * comes first in every signature.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IHwgQueuePrintConfigDAO
    {
        /// <summary>
        /// Its name suggests a lighter listing than GetByID returns.
        /// </summary>
        List<Queueprintconfig> FindAllSimple(DbConnection conn);
        Queueprintconfig GetByID(DbConnection conn, string id);
        void Insert(DbConnection conn, Queueprintconfig model);
        void Update(DbConnection conn, Queueprintconfig model);
        void Delete(DbConnection conn, string id);
        void Enable(DbConnection conn, string id);
    }
}
