/*
 * Stores a customer's evaluation on the history record found by its queue number. The queue engine
 * connection is opened for the call and disposed when it ends. If the staff account code matches a
 * user, that user is written onto the record as well.
 */
using System;
using RendaDex.Media.Model.DB;
using Queue.Engine.API;
using Queue.Helper;

namespace RendaDex.Media.Service
{
    public class EvaluateService : BaseService
    {
        public string Add(EvaluateModel model)
        {
            using (AppEngineWCF queueEngine = BaseService.QueueEngine)
            {
                var queueRecordHis = queueEngine.QueueRecordHisService_TryGetQueueRecordHisByQueue(model.QueueNumber);
                if (queueRecordHis != null)
                {
                    // A blank staff code, or one that matches no account, leaves the record's
                    // current user as it is.
                    if (!string.IsNullOrWhiteSpace(model.StaffCode))
                    {
                        var user = queueEngine.TryGetqueueuserByAccount(model.StaffCode);
                        if (user != null)
                        {
                            queueRecordHis.UserID = user.UserID;
                            queueRecordHis.UserName = user.UserName;
                        }
                    }
                    queueRecordHis.Evaluation = model.ScoreText;
                    queueRecordHis.EvaluationTime = DateTime.Now;
                    int sorce;
                    // If the score does not parse as an integer (null, empty or "4.5"), TryParse
                    // leaves sorce at 0, and 0 is saved.
                    Int32.TryParse(model.Score, out sorce);
                    queueRecordHis.Sorce = sorce;
                    queueEngine.UpdatequeuerecordhisByID(queueRecordHis);
                }
                // Returns an empty string whether or not a record was found, so the caller cannot
                // tell if anything was saved.
                return "";
            }
        }
    }
}
