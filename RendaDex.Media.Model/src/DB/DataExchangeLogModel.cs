/*
 * Turns a data-exchange record into a log entry: the copying constructor snapshots the record's
 * fields and stamps LogTime with local time, while the default constructor only sets State to 0.
 */
using System;

namespace RendaDex.Media.Model.DB
{
    //交换数据日志
    public class DataExchangeLogModel : DataExchangeModel
    {
        //日志时间
        public DateTime LogTime { get; set; }

        public DataExchangeLogModel()
        {
            this.State = 0;
        }
        public DataExchangeLogModel(DataExchangeModel model)
        {
            this.Id = model.Id;
            this.TargetId = model.TargetId;
            this.Type = model.Type;
            this.InTime = model.InTime;
            this.State = model.State;
            this.OutTime = model.OutTime;
            this.Content = model.Content;
            this.LogTime = DateTime.Now;
        }
    }
}
