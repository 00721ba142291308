/*
 * Declares add, modify, delete and lookup for player actions. Add returns the new id, and FindAll
 * pages by start and limit with a sort column and direction.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IPlayerActionDAO
    {
        string Add(PlayerActionModel model, DbConnection cn);
        void Delete(string id, DbConnection cn);
        List<PlayerActionModel> FindAll(int start, int limit, string sort, string direction, DbConnection cn);
        PlayerActionModel FindById(string id, DbConnection cn);
        void Modify(PlayerActionModel model, DbConnection cn);
    }
}
