/*
 * Declares the data access for resources, which are addressed either by a long id or by a path
 * string. The overloads of Delete, Find, UpdateState and Update let callers use whichever key they
 * hold, and list overloads handle batch deletes and updates. Write methods return an int.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IResourceDAO
    {
        int Delete(long id, DbConnection conn);
        int Delete(string path, DbConnection conn);
        int Delete(List<long> ids, DbConnection conn);
        ResourceModel Find(long id, DbConnection conn);
        ResourceModel Find(string path, DbConnection conn);
        List<ResourceModel> FindAll(DbConnection conn);
        List<ResourceModel> FindAllByfolderPath(string folderName, DbConnection conn);
        List<ResourceModel> FindRecycled(string folderName, DbConnection conn);
        int GetCount(string likePath, DbConnection conn);
        int Insert(ResourceModel model, DbConnection conn);
        int Update(ResourceModel model, DbConnection conn);
        int Update(List<ResourceModel> models, DbConnection conn);
        int UpdateState(long id, int state, DbConnection conn);
        int UpdateState(string path, int state, DbConnection conn);
    }
}
