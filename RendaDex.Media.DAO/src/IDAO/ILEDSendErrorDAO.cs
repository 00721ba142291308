/*
 * Declares add, delete and listing for LED send errors. FindByDate narrows the listing to a single
 * date.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ILEDSendErrorDAO
    {
        void Add(LedSendErrorModel model, DbConnection conn);
        void DeleteById(string id, DbConnection conn);
        IList<LedSendErrorModel> Find(DbConnection conn);
        IList<LedSendErrorModel> FindByDate(DateTime date, DbConnection conn);
    }
}
