/*
 * Serves staff lookups and edits on top of the queue engine's user records, converting between the
 * engine's queueuser and the staff model. Lookups fetch a user by Account and convert it with
 * TransformUserToStaffModel. Modify goes the other way, building a queueuser from the model and
 * saving it over the existing record by UserID. Photos travel as strings in the staff model and as
 * UTF-8 bytes in the engine.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.Data;
using RendaDex.Media.IDAO;
using RendaDex.Media.DBDAO;
using System.Security.Cryptography;
using Engine = Queue.Engine.API;
using EngineHelper = Queue.Helper;

namespace RendaDex.Media.Service
{
    using Model = RendaDex.Media.Model.DB;

    public class StaffService : BaseService
    {
        #region 载入对象
        private IPlayerAttributeDAO playerAttributeDAO = null;
        #endregion

        public StaffService()
        {
            // The DAO is looked up by name in the constructor, and the as cast leaves the field
            // null when the returned object is not an IPlayerAttributeDAO.
            playerAttributeDAO = GetDAO("PlayerAttributeDAO") as IPlayerAttributeDAO;
        }

        /// <summary>
        /// 查找工作人员
        /// </summary>
        /// <returns>工作人员</returns>
        public Model.StaffModel FindByStaff(string code, string password, string deviceId)
        {
            using (var connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                using (var engine = QueueEngine)
                {
                    var user = engine.TryGetqueueuserByAccount(code);
                    // A match needs both Account and Password to equal the arguments exactly
                    // (ordinal, case-sensitive); a mismatch or missing user yields null.
                    if (user != null && user.Account.Equals(code) && user.Password.Equals(password))
                    {
                        return this.TransformUserToStaffModel(user);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 查找工作人员
        /// </summary>
        /// <returns>工作人员</returns>
        public Model.StaffModel FindByCode(string code, string deviceId)
        {
            Model.StaffModel staff = new Model.StaffModel();
            using (var connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                using (var engine = QueueEngine)
                {
                   // Unlike FindByStaff, no password is checked, and a missing account returns the
                   // empty StaffModel created above rather than null.
                   var user = engine.TryGetqueueuserByAccount(code);
                    if (user != null)
                    {
                        return this.TransformUserToStaffModel(user);
                    }
                }
            }
            return staff;
        }
        
        /// <summary>
        /// 修改工作人员
        /// </summary>
        /// <returns>是否成功</returns>
        public bool Modify(Model.StaffModel model)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    EngineHelper.queueuser user = new EngineHelper.queueuser();

                    user.UserID = model.Id;
                    user.Account = model.Code;
                    user.Password = model.Password;
                    user.UserName = model.Name;
                    user.Sex = model.Sex;
                    user.Job = model.Job;
                    user.Level = model.Star;
                    // model.Photo must be non-null, since its length and UTF-8 bytes are taken
                    // here; TransformUserToStaffModel decodes the bytes back the same way.
                    byte[] b = new byte[model.Photo.Length];
                    b = Encoding.UTF8.GetBytes(model.Photo);
                    user.Photo = b;
                    using (var engine = QueueEngine)
                    {
                        // The stored user must exist; its PhotoHash and C1 are copied so the save
                        // keeps them, since they are not taken from the model, and the sync
                        // service matches staff codes against C1.
                        EngineHelper.queueuser old = engine.TryGetqueueuserByUserID(user.UserID);
                        user.PhotoHash = old.PhotoHash;
                        user.C1 = old.C1;
                        engine.SavequeueuserByUserID(user);
                    }

                    return true;
                }
            }
        }

        private Model.StaffModel TransformUserToStaffModel(EngineHelper.queueuser user)
        {
            // A null user gives a null staff model.
            if (user == null)
            {
                return null;
            }
            Model.StaffModel staff = new Model.StaffModel();
            staff.Id = user.UserID;
            staff.Code = user.Account;
            staff.Password = user.Password;
            staff.Name = user.UserName;
            staff.Sex = user.Sex;
            staff.Job = user.Job;
            staff.Star = user.Level;
            // Photo bytes are decoded as UTF-8, the inverse of Modify, and a null Photo stays
            // null.
            staff.Photo = user.Photo == null ? null : Encoding.UTF8.GetString(user.Photo);
            return staff;
        }
    }
}
