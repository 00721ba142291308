using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// The calls' recordings the terminals upload: each set on its call's log row.
    /// </summary>
    public class WmRecordFileService : BaseService
    {
        private IWmCallLogDAO DAO;

        public WmRecordFileService()
        {
            DAO = (IWmCallLogDAO)GetDAO("WmCallLogDAO");
        }

        public void AddRecordFile(UploadRecordFileModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                DAO.AddRecordFile(model, conn);
            }
        }
    }
}
