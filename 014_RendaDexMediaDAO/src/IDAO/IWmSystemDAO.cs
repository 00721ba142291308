using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmSystemDAO
    {
        List<WmDictionaryModel> GetDictionaryByCode(string dicCode, DbConnection conn);
    }
}
