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

        /// <summary>
        /// The dictionaries themselves (entries with no parent), those whose code or text holds
        /// dicName when one is given.
        /// </summary>
        public List<WmDictionaryModel> GetDictionaryParent(string dicName, DbConnection conn)
        {
            return Query<WmDictionaryModel>(conn, "select * from `wmdictionary` where (`parentCode` is null or `parentCode` = '') and (@name is null or @name = '' or `dicCode` like concat('%', @name, '%') or `dicValue` like concat('%', @name, '%')) order by `dicCode`", P("@name", dicName));
        }

        /// <summary>
        /// Adds the entry; one code stands once under a parent (the unique key throws "Duplicate entry").
        /// </summary>
        public void AddDictionary(WmDictionaryModel model, DbConnection conn)
        {
            Insert(conn, "wmdictionary", model, "Id", "parentCode", "dicCode", "dicValue");
        }

        public int ModifyDictionary(WmDictionaryModel model, DbConnection conn)
        {
            return Update(conn, "wmdictionary", model, "Id", "dicValue");
        }

        public int DeleteDictionary(List<string> ids, DbConnection conn)
        {
            var parms = new List<DbParameter>();
            return Execute(conn, "delete from `wmdictionary` where `Id` in (" + InList(ids, parms) + ")", parms.ToArray());
        }
    
        /// <summary>
        /// The configuration items of the wards the terminal is bound to (entries under a ward's code).
        /// </summary>
        public List<WmDictionaryModel> GetDictionaryByPlayer(string deviceId, DbConnection conn)
        {
            return Query<WmDictionaryModel>(conn, "select d.* from `wmdictionary` d where d.`parentCode` in (select t.`WardCode` from `wmtvwardref` t join `player` p on p.`Id` = t.`PlayerId` where p.`DeviceId` = @device) order by d.`dicCode`", P("@device", deviceId));
        }
}
}
