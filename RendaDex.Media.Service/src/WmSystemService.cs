/*
 * Resolves the system DAO by name on construction and stores it; the class defines no operations.
 */
using System.Data.Common;
using RendaDex.Media.IDAO;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// WM_System
    /// </summary>
    public class WmSystemService : BaseService
    {
        private IWmSystemDAO SystemDAO;
        public WmSystemService()
        {
            SystemDAO = (IWmSystemDAO)GetDAO("WmSystemDAO");
        }
    }
}
