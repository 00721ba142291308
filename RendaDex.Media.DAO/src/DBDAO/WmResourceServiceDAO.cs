/*
 * Adds a ward-media file record by handing it to OnDemandServiceDAO.AddResource, then returns the
 * model's RescourceId as read after that call.
 */
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB.WM;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// Ward-media files (table wmresource).
    /// </summary>
    public class WmResourceServiceDAO : BaseDAO, IWmResourceServiceDAO
    {
        public string AddResourceInfo(WmResourceModel model, string userId, DbConnection conn)
        {
            OnDemandServiceDAO.AddResource(model, userId, conn);
            return model.RescourceId;
        }
    }
}
