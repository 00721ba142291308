using System;

namespace RendaDex.Media.Model.Extend
{
    /// <summary>
    /// One log entry for a player, recording its action and info.
    /// </summary>
    public class PlayerLogModel
    {
        // FIELD: id
        private string id = string.Empty;
        // PROPERTY: id
        public string Id { get { return id; } set { id = value; } }

        // FIELD: playerId
        private string playerId = string.Empty;
        // PROPERTY: playerId
        public string PlayerId { get { return playerId; } set { playerId = value; } }

        // FIELD: operationTime
        private DateTime operationTime = DateTime.Now;
        // PROPERTY: operationTime
        public DateTime OperationTime { get { return operationTime; } set { operationTime = value; } }

        // FIELD: action
        private string action = string.Empty;
        // PROPERTY: action
        public string Action { get { return action; } set { action = value; } }

        // FIELD: info
        private string info = string.Empty;
        // PROPERTY: info
        public string Info { get { return info; } set { info = value; } }

        // FIELD: remark
        private string remark = string.Empty;
        // PROPERTY: remark
        public string Remark { get { return remark; } set { remark = value; } }

        // FIELD: createTime
        private DateTime createTime = DateTime.Now;
        // PROPERTY: createTime
        public DateTime CreateTime { get { return createTime; } set { createTime = value; } }

        // FIELD: modifyTime
        private DateTime modifyTime = DateTime.Now;
        // PROPERTY: modifyTime
        public DateTime ModifyTime { get { return modifyTime; } set { modifyTime = value; } }
    }
}
