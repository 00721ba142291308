/*
 * Declares the data access for queue entries: adding and deleting them, finding the ones not yet
 * sent for a device, reading by index range or by page, and marking them sent.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.SecondaryDB;

namespace RendaDex.Media.IDAO
{
    public interface IQueueDAO
    {
        void Add(QueueModel model, DbConnection conn);
        void Delete(string id, DbConnection conn);
        IList<QueueModel> FindUnSend(string deviceId, DbConnection conn);
        List<QueueModel> GetQueueData(int startIndex, int lastIndex, DbConnection conn);
        /// <summary>
        /// Takes a where string that narrows the page.
        /// </summary>
        IList<QueueModel> PageFind(int start, int limit, string sort, string dir, string where, DbConnection conn);
        void SetSendState(List<string> ids, DbConnection conn);
        void UpdateBusinessCount(List<QueueModel> modes, DbConnection conn);
        void UpdateSendState(List<QueueModel> modes, DbConnection conn);
    }
}
