/*
 * Declares the data access for system config entries. Entries are addressed by a tag key, through
 * the StartLike variants for find and delete, by value and name, or by tag key, value and name
 * together. Most deletes return a bool, while DeleteByName and DeleteByTagkeySet return nothing.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ISysConfigDAO
    {
        bool Add(SysConfigModel configModel, DbConnection connection);
        void DeleteByName(string name, DbConnection connection);
        bool DeleteByStartLikeTagkey(string tagkey, DbConnection conn);
        bool DeleteByTagkey(string tagkey, DbConnection conn);
        void DeleteByTagkeySet(List<string> idSet, DbConnection connection);
        bool DeleteByValueAndName(string value, string name, DbConnection connection);
        List<SysConfigModel> FindByStartLikeTagkey(string tagkey, DbConnection conn);
        SysConfigModel FindByTagkey(string tagkey, DbConnection conn);
        SysConfigModel FindByTagkeyAndValueAndName(string tagkey, string value, string name, DbConnection connection);
        List<SysConfigModel> FindByValueAndName(string value, string name, DbConnection connection);
        bool UpdateByTagkey(SysConfigModel model, DbConnection conn);
    }
}
