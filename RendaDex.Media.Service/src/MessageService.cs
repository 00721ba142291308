/*
 * Wraps a message DAO so that every store, lookup, pop, state change, delay and delete runs on its
 * own connection, each change committed in its own RepeatableRead transaction. The DAO is created
 * directly as MessageDAO, while the other services here look theirs up with GetDAO. Pop methods
 * also run inside a transaction and hand back the DAO's result only after Commit, so whatever the
 * DAO changes while popping is committed together with the read. Overloads differ only in which
 * filters (target id, category, type, count) they pass on, and none checks its arguments before
 * delegating.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.DBDAO;

namespace RendaDex.Media.Service
{
    public class MessageService : BaseService
    {
        #region private fields
        /// <summary>
        /// Set once at construction; one service instance reuses it for every call but opens a new
        /// connection each time.
        /// </summary>
        private IMessageDAO dao;        
        #endregion

        #region constructor
        public MessageService()
        {
            dao = new MessageDAO();            
        }
        #endregion

        #region public functions
        /// <summary>
        /// 存储消息
        /// </summary>
        /// <param name="message">消息对象</param>
        /// <returns></returns>
        public bool StoreMessage(MessageModel message)
        {
            // The connection may come back already open; Open is only called when it is not, since
            // opening an open connection throws.
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }                
                // A DAO exception escapes before Commit, so the method never returns false; true
                // only means the commit ran.
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {                    
                    dao.StoreMessage(message, cn);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 存储消息
        /// </summary>
        /// <param name="message">消息对象</param>
        /// <param name="isSingleton">如果存在相同的消息，是否存储这条消息</param>
        /// <returns></returns>
        public bool StoreMessage(MessageModel message, bool isSingleton)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // isSingleton is passed straight through; the search for an existing matching
                    // message is left to the DAO.
                    dao.StoreMessage(message, isSingleton, cn);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Both flags go to the DAO; compare the Exist overload below, where the same flag selects
        /// the DAO overload that leaves out type.
        /// </summary>
        public bool StoreMessage(MessageModel message, bool isSingleton, bool checkOnlyCategory)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    dao.StoreMessage(message, isSingleton, checkOnlyCategory, cn);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Read-only check without a transaction; the answer is the DAO's for target, category and
        /// type together.
        /// </summary>
        public bool Exist(string targetId, int category, int type)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                return dao.Exist(targetId, category, type, cn);
            }
        }

        public bool Exist(string targetId, int category, int type, bool checkOnlyCategory)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                // With checkOnlyCategory set, type is ignored and the DAO overload without type is
                // used; otherwise this gives the same answer as the Exist above.
                return checkOnlyCategory ? dao.Exist(targetId, category, cn) : dao.Exist(targetId, category, type, cn);
            }
        }

        /// <summary>
        /// 弹出消息（弹出的消息计划发送时间小于当前时间）
        /// </summary>        
        /// <returns></returns>
        public List<MessageModel> PopMessages()
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The pop runs inside the transaction and the list is returned only after
                    // Commit; if Commit throws, the caller never receives it.
                    var models = dao.PopMessages(cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        /// <summary>
        /// 弹出消息（弹出的消息计划发送时间小于当前时间）
        /// </summary>
        /// <returns></returns>
        public List<MessageModel> PopMessages(int count)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // count is forwarded without a range check; what zero or a negative value does
                    // is up to the DAO.
                    var models = dao.PopMessages(count, cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        public List<MessageModel> PopMessages(int count, int category)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    var models = dao.PopMessages(count, category, cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        public List<MessageModel> PopMessages(int count, int category, int type)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Adds a type filter to the count and category filters; all three are passed
                    // positionally in that order.
                    var models = dao.PopMessages(count, category, type, cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        /// <summary>
        /// 弹出消息（弹出的消息计划发送时间小于当前时间）
        /// </summary>
        /// <returns></returns>
        public MessageModel PopMessage()
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Same commit-before-return order as PopMessages, for a single message.
                    var models = dao.PopMessage(cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        public MessageModel PopMessage(int category)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    MessageModel models = dao.PopMessage(category, cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        public MessageModel PopMessage(int category, int type)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    MessageModel models = dao.PopMessage(category, type, cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        /// <summary>
        /// The targetId overloads pop a message for one target; the category and type overloads
        /// below narrow that further.
        /// </summary>
        public MessageModel PopMessage(string targetId)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    MessageModel models = dao.PopMessage(targetId, cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        public MessageModel PopMessage(string targetId, int category)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    MessageModel models = dao.PopMessage(targetId, category, cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        public MessageModel PopMessage(string targetId, int category, int type)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    MessageModel models = dao.PopMessage(targetId, category, type, cn);
                    trans.Commit();
                    return models;
                }
            }
        }

        /// <summary>
        /// 设置消息状态
        /// </summary>
        /// <param name="messageId"></param>
        public void SetState(string messageId, int state)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // state is an int passed as given; its valid values are not checked here.
                    dao.SetState(messageId, state, cn);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// 设置消息状态
        /// </summary>
        /// <param name="messageIdSet"></param>
        public void SetState(List<string> messageIdSet, int state)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // All ids in the list go to the DAO in one call and are committed together.
                    dao.SetState(messageIdSet, state, cn);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// 清理已失效的消息
        /// </summary>
        public void ClearExpiredMessages()
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Which messages count as expired is decided by the DAO; this method only
                    // supplies the connection and the commit.
                    dao.ClearExpiredMessages(cn);
                    trans.Commit();
                }
            }
        }

        public void Delete(string messageId)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Single-id and list deletes follow the same one-transaction pattern as
                    // SetState.
                    dao.Delete(messageId, cn);
                    trans.Commit();
                }
            }
        }

        public void Delete(List<string> messageIdSet)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    dao.Delete(messageIdSet, cn);
                    trans.Commit();
                }
            }
        }

        public void DelayMessage(string messageId, int seconds)
        {
            using (DbConnection cn = GetConnection())
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                using (DbTransaction trans = cn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // seconds is passed as given; the DAO applies the delay inside the committed
                    // transaction.
                    dao.DelayMessage(messageId, seconds, cn);
                    trans.Commit();
                }
            }
        }
        #endregion


    }
}
