/*
 * Declares dictionary lookups by code, parent name and player device, plus add, modify and delete.
 * Modify and delete return an int, while add returns nothing.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.IDAO
{
    public interface IWmSystemDAO
    {
        List<WmDictionaryModel> GetDictionaryByCode(string dicCode, DbConnection conn);
        List<WmDictionaryModel> GetDictionaryParent(string dicName, DbConnection conn);
        void AddDictionary(WmDictionaryModel model, DbConnection conn);
        int ModifyDictionary(WmDictionaryModel model, DbConnection conn);
        int DeleteDictionary(List<string> ids, DbConnection conn);
        List<WmDictionaryModel> GetDictionaryByPlayer(string deviceId, DbConnection conn);
    }
}
