/*
 * Keeps a queue of messages in the message table and hands them out in order. StoreMessage writes
 * a row, and its singleton forms first ask Exist whether the target already holds one of that
 * category (and type). Every PopMessages and PopMessage overload goes through Pop, which builds
 * one filtered select, locks the chosen rows and then sets them to State 1 through SetState.
 * DelayMessage puts a message back as new at a later time, while ClearExpiredMessages and Delete
 * remove rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.DBDAO
{
    /// <summary>
    /// The message queue (table message). CreateTime is the planned send time. A pop takes the
    /// new (State 0), due and unexpired messages, highest Priority first, then oldest, and marks
    /// them popped (State 1) so that no other pop returns them. A singleton store keeps an
    /// existing message of the same target, category (and type) and stores nothing.
    /// </summary>
    public class MessageDAO : BaseDAO, IMessageDAO
    {
        private const int StateNew = 0;
        private const int StatePopped = 1;

        public void StoreMessage(MessageModel message, DbConnection cn)
        {
            // An id the caller set is kept, and only an empty one gets a fresh id, which the model
            // carries back to the caller. State is written as the model holds it, so only a row
            // stored with 0 can ever be popped.
            if (string.IsNullOrEmpty(message.MessageId)) message.MessageId = NewID();
            Insert(cn, "message", message, "MessageId", "SourceId", "TargetId", "Category", "Type", "Data", "DataLength", "CreateTime", "ExpiredTime", "Priority", "State");
        }

        public void StoreMessage(MessageModel message, bool isSingleton, DbConnection cn)
        {
            StoreMessage(message, isSingleton, false, cn);
        }

        public void StoreMessage(MessageModel message, bool isSingleton, bool checkOnlyCategory, DbConnection cn)
        {
            // Exist counts rows in every state, so a popped message that is not yet deleted still
            // blocks a singleton store. With checkOnlyCategory the Type is ignored: a target
            // holding category 3 type 1 also blocks a category 3 type 2 message.
            if (isSingleton && (checkOnlyCategory ? Exist(message.TargetId, message.Category, cn) : Exist(message.TargetId, message.Category, message.Type, cn)))
            {
                return;
            }
            StoreMessage(message, cn);
        }

        public bool Exist(string targetId, int category, int type, DbConnection cn)
        {
            return Count(cn, "select count(1) from `message` where `TargetId` = @targetId and `Category` = @category and `Type` = @type",
                P("@targetId", targetId), P("@category", category), P("@type", type)) > 0;
        }

        public bool Exist(string targetId, int category, DbConnection cn)
        {
            return Count(cn, "select count(1) from `message` where `TargetId` = @targetId and `Category` = @category",
                P("@targetId", targetId), P("@category", category)) > 0;
        }

        private List<MessageModel> Pop(DbConnection cn, int? count, string targetId, int? category, int? type)
        {
            // One @now serves both the due test and the expiry test, so each row is judged against
            // a single instant. It is local DateTime.Now, as in DelayMessage and
            // ClearExpiredMessages, so stored times must use the same clock.
            var parms = new List<DbParameter> { P("@state", StateNew), P("@now", DateTime.Now) };
            string sql = "select * from `message` where `State` = @state and `CreateTime` <= @now and (`ExpiredTime` is null or `ExpiredTime` > @now)";
            if (targetId != null) { sql += " and `TargetId` = @targetId"; parms.Add(P("@targetId", targetId)); }
            if (category.HasValue) { sql += " and `Category` = @category"; parms.Add(P("@category", category.Value)); }
            if (type.HasValue) { sql += " and `Type` = @type"; parms.Add(P("@type", type.Value)); }
            // Example: A (Priority 5, 10:00), B (Priority 5, 09:00) and C (Priority 1, 08:00) with
            // count 2 give B and then A; C waits although it is the oldest.
            sql += " order by `Priority` desc, `CreateTime` asc";
            if (count.HasValue) { sql += " limit @count"; parms.Add(P("@count", count.Value)); }
            // for update locks the chosen rows until the connection's transaction ends, so this
            // select and the SetState below must share one transaction for a concurrent pop to
            // wait instead of reading the same rows.
            List<MessageModel> messages = Query<MessageModel>(cn, sql + " for update", parms.ToArray());
            if (messages.Count > 0)
            {
                SetState(messages.Select(m => m.MessageId).ToList(), StatePopped, cn);
                // The returned models are set to StatePopped too, so they match the rows just
                // updated.
                messages.ForEach(m => m.State = StatePopped);
            }
            return messages;
        }

        public List<MessageModel> PopMessages(DbConnection cn) { return Pop(cn, null, null, null, null); }
        public List<MessageModel> PopMessages(int count, DbConnection cn) { return Pop(cn, count, null, null, null); }
        public List<MessageModel> PopMessages(int count, int category, DbConnection cn) { return Pop(cn, count, null, category, null); }
        public List<MessageModel> PopMessages(int count, int category, int type, DbConnection cn) { return Pop(cn, count, null, category, type); }
        /// <summary>
        /// The single pops ask for one row and answer null when nothing is due.
        /// </summary>
        public MessageModel PopMessage(DbConnection cn) { return Pop(cn, 1, null, null, null).FirstOrDefault(); }
        public MessageModel PopMessage(int category, DbConnection cn) { return Pop(cn, 1, null, category, null).FirstOrDefault(); }
        public MessageModel PopMessage(int category, int type, DbConnection cn) { return Pop(cn, 1, null, category, type).FirstOrDefault(); }
        public MessageModel PopMessage(string targetId, DbConnection cn) { return Pop(cn, 1, targetId, null, null).FirstOrDefault(); }
        public MessageModel PopMessage(string targetId, int category, DbConnection cn) { return Pop(cn, 1, targetId, category, null).FirstOrDefault(); }
        public MessageModel PopMessage(string targetId, int category, int type, DbConnection cn) { return Pop(cn, 1, targetId, category, type).FirstOrDefault(); }

        public void SetState(string messageId, int state, DbConnection cn)
        {
            Execute(cn, "update `message` set `State` = @state where `MessageId` = @id", P("@state", state), P("@id", messageId));
        }

        public void SetState(List<string> messageIdSet, int state, DbConnection cn)
        {
            var parms = new List<DbParameter> { P("@state", state) };
            // C# evaluates the SQL string, and with it InList, before parms.ToArray(), so whatever
            // InList puts into parms reaches the command along with @state.
            Execute(cn, "update `message` set `State` = @state where `MessageId` in (" + InList(messageIdSet, parms) + ")", parms.ToArray());
        }

        public void ClearExpiredMessages(DbConnection cn)
        {
            // Rows go whatever their State; a null ExpiredTime never compares true, so messages
            // without an expiry always stay.
            Execute(cn, "delete from `message` where `ExpiredTime` <= @now", P("@now", DateTime.Now));
        }

        public void Delete(string messageId, DbConnection cn)
        {
            Execute(cn, "delete from `message` where `MessageId` = @id", P("@id", messageId));
        }

        public void Delete(List<string> messageIdSet, DbConnection cn)
        {
            var parms = new List<DbParameter>();
            Execute(cn, "delete from `message` where `MessageId` in (" + InList(messageIdSet, parms) + ")", parms.ToArray());
        }

        /// <summary>
        /// Plans the message again, seconds from now, as new.
        /// </summary>
        public void DelayMessage(string messageId, int seconds, DbConnection cn)
        {
            // Example: 30 seconds sets CreateTime to now plus 30 s and State to 0, so Pop skips
            // the message until then; zero or a negative value makes it due at once.
            Execute(cn, "update `message` set `CreateTime` = @time, `State` = @state where `MessageId` = @id",
                P("@time", DateTime.Now.AddSeconds(seconds)), P("@state", StateNew), P("@id", messageId));
        }
    }
}
