/*
 * Declares a message queue kept in the database. Producers store messages, consumers pop them, and
 * callers then set their state, delete them or delay them. Overloads narrow by target id, category
 * and type.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IMessageDAO
    {
        void StoreMessage(MessageModel message, DbConnection cn);
        /// <summary>
        /// isSingleton and checkOnlyCategory are flags passed through to the store. The shorter
        /// overloads take fewer of them.
        /// </summary>
        void StoreMessage(MessageModel message, bool isSingleton, DbConnection cn);
        void StoreMessage(MessageModel message, bool isSingleton, bool checkOnlyCategory, DbConnection cn);
        /// <summary>
        /// Tests for a message by target, category and type. The next overload drops the type.
        /// </summary>
        bool Exist(string targetId, int category, int type, DbConnection cn);
        bool Exist(string targetId, int category, DbConnection cn);
        /// <summary>
        /// The Pop overloads narrow in steps: all messages, then a count, then a category, then a
        /// type. The single-message Pop overloads do the same, and can also be scoped by target id.
        /// </summary>
        List<MessageModel> PopMessages(DbConnection cn);
        List<MessageModel> PopMessages(int count, DbConnection cn);
        List<MessageModel> PopMessages(int count, int category, DbConnection cn);
        List<MessageModel> PopMessages(int count, int category, int type, DbConnection cn);
        MessageModel PopMessage(DbConnection cn);
        MessageModel PopMessage(int category, DbConnection cn);
        MessageModel PopMessage(int category, int type, DbConnection cn);
        MessageModel PopMessage(string targetId, DbConnection cn);
        MessageModel PopMessage(string targetId, int category, DbConnection cn);
        MessageModel PopMessage(string targetId, int category, int type, DbConnection cn);
        void SetState(string messageId, int state, DbConnection cn);
        void SetState(List<string> messageIdSet, int state, DbConnection cn);
        void ClearExpiredMessages(DbConnection cn);
        void Delete(string messageId, DbConnection cn);
        void Delete(List<string> messageIdSet, DbConnection cn);
        /// <summary>
        /// Takes a message id and a number of seconds.
        /// </summary>
        void DelayMessage(string messageId, int seconds, DbConnection cn);
    }
}
