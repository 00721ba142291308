/*
 * Declares the data access for a user's attributes, addressed by user id and name. It supports
 * adding, deleting and finding attributes, and Count also takes a value to match.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IUserAttr
    {
        void Add(UserAttrModel model, DbConnection conn);
        int Count(string userId, string name, string value, DbConnection conn);
        void Delete(string userId, string name, DbConnection conn);
        List<UserAttrModel> Find(string userId, string name, DbConnection conn);
    }
}
