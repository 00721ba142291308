using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The ward-media system dictionaries, through the WM_System DAO.
    /// </summary>
    public class WmDictionaryService : BaseService
    {
        private IWmSystemDAO systemDAO;

        public WmDictionaryService()
        {
            systemDAO = (IWmSystemDAO)GetDAO("WmSystemDAO");
        }

        public List<WmDictionaryModel> GetDictionaryByCode(string dicCode)
        {
            using (DbConnection conn = GetConnection())
            {
                return systemDAO.GetDictionaryByCode(dicCode, conn);
            }
        }
    }
}
