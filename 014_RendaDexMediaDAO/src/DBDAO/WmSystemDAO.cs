using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The ward-media system dictionaries (table wmdictionary): a dictionary is the entries whose
    /// parentCode is its code.
    /// </summary>
    public class WmSystemDAO : BaseDAO, IWmSystemDAO
    {
        public List<WmDictionaryModel> GetDictionaryByCode(string dicCode, DbConnection conn)
        {
            return Query<WmDictionaryModel>(conn, "select * from `wmdictionary` where `parentCode` = @code order by `dicCode`", P("@code", dicCode));
        }
    }
}
