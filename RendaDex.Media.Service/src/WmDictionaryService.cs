using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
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

        /// <summary>
        /// The dictionaries (entries without a parent) whose code or text holds dicName.
        /// </summary>
        public List<WmDictionaryModel> GetDictionarParent(string dicName)
        {
            using (DbConnection conn = GetConnection())
            {
                return systemDAO.GetDictionaryParent(dicName, conn);
            }
        }

        /// <summary>
        /// Adds a configuration item under its parent (a ward's code or a dictionary's code).
        /// </summary>
        public bool AddDictionaryByWard(UserModel user, WmDictionaryModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                model.Id = NewID();
                systemDAO.AddDictionary(model, conn);
                return true;
            }
        }

        public bool ModifyDictionaryById(UserModel user, WmDictionaryModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                return systemDAO.ModifyDictionary(model, conn) > 0;
            }
        }

        public bool DeleteDictionaryByWard(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                return systemDAO.DeleteDictionary(ids, conn) > 0;
            }
        }
    
        /// <summary>
        /// The configuration items of the terminal's wards.
        /// </summary>
        public List<WmDictionaryModel> GetDictionaryByPlayer(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                return systemDAO.GetDictionaryByPlayer(deviceId, conn);
            }
        }
    }
}
