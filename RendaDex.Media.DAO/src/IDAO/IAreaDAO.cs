/*
 * Declares storage of areas in the secondary database: build, count and clear them, find them by
 * id, mark which to collect, and build trees of all areas or only the collected ones.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.IDAO
{
    public interface IAreaDAO
    {
        void Build(AreaModel model, DbConnection con);
        int Count(DbConnection con);
        void Clear(DbConnection con);
        List<AreaModel> FindById(List<string> ids, DbConnection con);
        List<AreaModel> FindByShouldCollect(bool shouldCollect, DbConnection con);
        bool SetCollect(List<string> ids, bool value, DbConnection con);
        void SaveCollect(List<string> collectedIds, DbConnection con);
        List<AreaModel> BuildTree(DbConnection con);
        List<AreaModel> BuildCollectTree(DbConnection con);
    }
}
