/*
 * Declares the data access for RSS entries keyed by name: adding, deleting, finding an entry's
 * value, loading all entries, updating the value, and testing for a name with a bool result.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.IDAO
{
    public interface IRssDAO
    {
        void Add(RssModel model, DbConnection conn);
        void Delete(string rssName, DbConnection conn);
        string FindByName(string rssName, DbConnection conn);
        List<RssModel> LoadAll(DbConnection conn);
        void UpdateRssValue(RssModel model, DbConnection conn);
        bool selectByRssName(string rssName, DbConnection conn);
    }
}
