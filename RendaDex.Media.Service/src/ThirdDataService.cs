/*
 * Saves and reads named files of third-party data through IThirdDataDAO without opening a database
 * connection. SaveFile returns whatever string the DAO's Add returns, and GetSWDataTable has the
 * DAO read the file as an SWDataTableModel.
 */
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.Other;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// 每一个Service的名称都为 XXXService
    /// </summary>
    public class ThirdDataService : BaseService
    {
        private IThirdDataDAO thirdDataDAO;

        public ThirdDataService()
        {
            thirdDataDAO = GetDAO("ThirdDataDAO") as IThirdDataDAO; 
        }

        public string SaveFile(string content, string fileName)
        {
            return thirdDataDAO.Add(content, fileName);
        }
        
        public string ReadFile(string fileName)
        {
            return thirdDataDAO.ReadString(fileName);
       
        }

        public SWDataTableModel GetSWDataTable(string fileName)
        {
            return thirdDataDAO.ReadObject<SWDataTableModel>(fileName);
        }
    }

}
