/*
 * Handles user records and their links to groups, roles, wards and WeChat records through
 * IUserDAO, with IRoleDAO used to turn role names into role ids. Every write opens its own
 * connection, begins a RepeatableRead transaction and commits after the last DAO call, so Commit
 * is reached only if every call in the method returned. Create methods add the user first and key
 * the links on the returned id; modify methods clear groups or roles, relink them from the lists
 * and update the user row last; delete methods remove what refers to a user before the user row.
 * Lookups open a connection and return the DAO result directly.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Service
{
    public class UserService : BaseService
    {

        /// <summary>
        /// Obtained with direct casts, so an object of the wrong type throws InvalidCastException
        /// when the service is built, while a null from GetDAO passes through.
        /// </summary>
        IUserDAO userDAO;
        IRoleDAO roleDAO;

        public UserService()
        {
            userDAO = (IUserDAO)this.GetDAO("UserDAO");
            roleDAO = (IRoleDAO)this.GetDAO("RoleDAO");
        }

        public string Add(UserModel userModel)
        {
            using (DbConnection connection = GetConnection())
            {
                // The state check opens the connection only when needed; every method below
                // repeats it before its first DAO call.
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Adds only the user row, with no group, role or ward links.
                    string r = userDAO.Add(userModel, connection);
                    tran.Commit();
                    return r;
                }
            }
        }

        /// <summary>
        /// wardCodes defaults to null, which skips ward handling; the group and role lists may also
        /// be null.
        /// </summary>
        public string Add(UserModel userModel, List<string> groupIds, List<string> roleIds, List<string> wardCodes = null)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }


                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The links below are keyed on the id returned by the DAO.
                    string id = userDAO.Add(userModel, connection);

                    // Group and role links are written only for non-empty lists; null or empty
                    // means the new user starts without them.
                    if (groupIds != null && groupIds.Count > 0)
                    {
                      
                        userDAO.AllocateGroupToUser(id, groupIds, connection);
                    }

                    if (roleIds != null && roleIds.Count > 0)
                    {
                        //persist user and role relationship
                        userDAO.AllocateRoleToUser(id, roleIds, connection);
                    }

                    // Wards are checked for null only, so an empty list is still passed to
                    // AllocateWardToUser.
                    if (wardCodes != null)
                    {
                        userDAO.AllocateWardToUser(id, wardCodes, connection);
                    }

                    // Commit comes after all links are written; if any allocation throws, Commit
                    // is skipped and the using block disposes the transaction with the user row
                    // uncommitted.
                    tran.Commit();
                    return id;
                }
            }
        }


        /// <summary>
        /// This overload and Modify(userModel, roleNames) are where IRoleDAO is used, to turn role
        /// names into ids.
        /// </summary>
        public string Add(UserModel userModel, List<string> roleNames)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    string id = userDAO.Add(userModel, connection);

                    // Role names are resolved inside the same transaction; a name can match
                    // several roles and every match is linked, a name with no match adds nothing,
                    // and duplicates are not filtered, e.g. names ["a","a"] collect each matching
                    // id twice. If no name matches, AllocateRoleToUser is still called with an
                    // empty list.
                    if (roleNames != null && roleNames.Count > 0)
                    {
                        List<string> roleIds = new List<string>();

                        foreach (string roleName in roleNames)
                        {
                            List<RoleModel> roles = roleDAO.GetRoleByName(roleName, connection);
                            foreach (RoleModel role in roles)
                            {
                                roleIds.Add(role.Id);
                            }
                        }

                        //persist user and role relationship
                        userDAO.AllocateRoleToUser(id, roleIds, connection);
                    }

                    // Commit covers the user row and its role links together.
                    tran.Commit();
                    return id;
                }
            }

        }

        public bool Modify(UserModel userModel)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Only the user row changes; groups, roles and wards stay as they are.
                    userDAO.Modify(userModel, connection);

                    tran.Commit();
                    return true;
                }
            }
        }
        /// <summary>
        /// The password is handed to the DAO unchanged, and the account, not the user id, selects
        /// the row.
        /// </summary>
        public bool ModifyPassword(string account, string password)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    userDAO.ModifyPassword(account, password, connection);

                    tran.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// The order is groups, roles, wards, then the user row, all on one connection and in one
        /// transaction.
        /// </summary>
        public bool Modify(UserModel userModel, List<string> groupIds, List<string> roleIds, List<string> wardCodes = null)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Groups are cleared in every case; new links follow only for a non-empty
                    // list, so passing null or an empty list removes every group from the user.
                    // Clearing before allocating keeps old links from surviving next to the new
                    // set.
                    if (groupIds != null && groupIds.Count > 0)
                    {
                        //delete user related group
                        userDAO.DeleteGroupFromUser(userModel.Id, connection);
                        //persist user and group relationship
                        userDAO.AllocateGroupToUser(userModel.Id, groupIds, connection);
                    }
                    else
                    {
                        userDAO.DeleteGroupFromUser(userModel.Id, connection);
                    }

                    // Roles follow the same rule as groups: cleared in every case, relinked only
                    // from a non-empty list.
                    if (roleIds != null && roleIds.Count > 0)
                    {
                        //delete user related role
                        userDAO.DeleteRoleFromUser(userModel.Id, connection);
                        //persist user and role relationship
                        userDAO.AllocateRoleToUser(userModel.Id, roleIds, connection);
                    }
                    else
                    {
                        userDAO.DeleteRoleFromUser(userModel.Id, connection);
                    }

                    // Wards are replaced only when a list is given.
                    if (wardCodes != null)
                    {
                        userDAO.AllocateWardToUser(userModel.Id, wardCodes, connection);
                    }

                    // The user row is updated after its links, still inside the same transaction.
                    userDAO.Modify(userModel, connection);

                    tran.Commit();
                    return true;
                }
            }

        }

        public bool Modify(UserModel userModel, List<string> roleNames)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Roles are cleared in both branches here too, but the new ids come from role
                    // names; names with no matching role are dropped, so a list of only unknown
                    // names leaves the user with no roles.
                    if (roleNames != null && roleNames.Count > 0)
                    {
                        //delete user related role
                        userDAO.DeleteRoleFromUser(userModel.Id, connection);

                        List<string> roleIds = new List<string>();

                        foreach (string roleName in roleNames)
                        {
                            List<RoleModel> roles = roleDAO.GetRoleByName(roleName, connection);
                            foreach (RoleModel role in roles)
                            {
                                roleIds.Add(role.Id);
                            }
                        }

                        //persist user and role relationship
                        userDAO.AllocateRoleToUser(userModel.Id, roleIds, connection);
                    }
                    else
                    {
                        userDAO.DeleteRoleFromUser(userModel.Id, connection);
                    }

                    // This overload leaves groups and wards untouched; only roles and the user row
                    // change.
                    userDAO.Modify(userModel, connection);

                    tran.Commit();
                    return true;
                }
            }

        }

        public bool DeleteById(string id)
        {

            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // Everything keyed on the id goes before the user row itself, and all four deletes
                // share one transaction.
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    //delete user related group
                    this.userDAO.DeleteGroupFromUser(id, connection);
                    //delete user related role
                    this.userDAO.DeleteRoleFromUser(id, connection);
                    // DeleteWeChatById takes a list, so the single id is wrapped in a one-element
                    // list.
                    this.userDAO.DeleteWeChatById(new List<string> { id }, connection);
                    //delete user
                    this.userDAO.DeleteById(id, connection);
                    tran.Commit();
                    // Returns true whenever no DAO call throws; there is no false result.
                    return true;
                }
            }

        }

        /// <summary>
        /// 批量删除用户，详情见本方法中标志位置
        /// </summary>
        public bool DeleteById(IList<string> ids)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Role and group links are removed one user at a time, while WeChat records
                    // and user rows are removed by single calls over the whole list. ids must not
                    // be null, since the foreach would throw before any delete.
                    foreach (string uid in ids)
                    {
                        //delete user related role
                        this.userDAO.DeleteRoleFromUser(uid, connection);

                        //delete user related group
                        this.userDAO.DeleteGroupFromUser(uid, connection);
                    }

                    // WeChat records are removed before the user rows, as in the single-id delete.
                    this.userDAO.DeleteWeChatById(ids, connection);

                    //delete user
                    this.userDAO.DeleteById(ids, connection);

                    //end
                    tran.Commit();
                    return true;
                }
            }

        }

        /// <summary>
        /// 批量删除用户，详情见本方法中标志位置
        /// </summary>
        public bool DeleteByAccounts(IList<string> accounts)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Each account is resolved to a user inside the transaction; an unknown
                    // account is skipped without error, so the method returns true even if nothing
                    // matched.
                    foreach (string account in accounts)
                    {
                        UserModel user = this.userDAO.FindByLoginId(account, connection);
                        if (user != null)
                        {
                            //delete user related role
                            this.userDAO.DeleteRoleFromUser(user.Id, connection);

                            //delete user related group
                            this.userDAO.DeleteGroupFromUser(user.Id, connection);

                            //delete user
                            this.userDAO.DeleteById(user.Id, connection);
                        }

                    }


                    //end
                    tran.Commit();
                    return true;
                }
            }

        }


        public IList<UserModel> FindPage(int start, int limit, string sort, string direction, string filter, DbParameter[] parameters, out int count)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // count is the DAO's total for the filter and parameters, read by its own query
                // before the page; both queries share the connection but no transaction.
                count = this.userDAO.GetCount(connection, filter, parameters);
                return this.userDAO.GetPage(start, limit, sort, direction, filter, parameters, connection);
            }

        }

        public IList<UserModel> FindAll()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                return userDAO.FindAll(connection);
            }

        }

        public UserModel FindById(string id)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindById(id, connection);
            }

        }
        public  bool  ExistAccount(string  account)
        {
             using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.ExistAccount(account, connection);
            }

        }

        public List<UserModel> FindByIds(List<string> userIds)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // The read runs inside a transaction that is committed before the list is
                // returned; nothing is written here.
                using (DbTransaction tran = connection.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    List<UserModel> result =  userDAO.FindByIds(userIds, connection);

                    tran.Commit();

                    return result;
                }
            }

        }
        public UserModel FindByName(string name)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindByName(name, connection);
            }
        }

        /// <summary>
        /// The permissions of the user with the account, through the user's roles (none for an
        /// unknown account).
        /// </summary>
        public List<string> FindPermissionByAccount(string account)
        {
            // FindByLoginId and FindPermission each open their own connection, so the two reads
            // are separate and not in one transaction.
            UserModel user = FindByLoginId(account);
            return user == null ? new List<string>() : FindPermission(user.Id);
        }

        /// <summary>
        /// FindPermissionByAccount relies on this lookup and treats a null result as an unknown
        /// account.
        /// </summary>
        public UserModel FindByLoginId(string loginId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindByLoginId(loginId, connection);
            }
        }

        public IList<UserModel> FindByGroup(IList<GroupModel> groups)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindByGroups(groups, connection);
            }
        }
        public IList<UserModel> FindByRole(IList<RoleModel> roles)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindByRoles(roles, connection);
            }
        }
        public List<GroupModel> FindGroup(string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindGroup(userId, connection);
            }

        }

        public List<GroupModel> FindAllGroup()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindAllGroup(connection);
            }

        }

        public List<RoleModel> FindRole(string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindRole(userId, true, connection);
            }

        }
        public List<string> FindPermission(string userId)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindPermissionId(userId, connection);
            }
        }

        public List<UserModel> FindUserPage(int start, int limit, string sort, string direction, string filter, DbParameter[] parameters, out int count)
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                // The page and count come from FindPage, which gets its own connection; the IList
                // it returns is copied into a new List<UserModel> in the same order.
                var page = this.FindPage(start, limit, sort, direction, filter, parameters, out count);

                List<UserModel> userList = new List<UserModel>();

                foreach (var userModel in page)
                {
                    userList.Add(userModel);
                }

                return userList;
            }
        }

        public List<string> FindAllUserIds()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                return userDAO.FindAllUserIds(connection);
            }
        }

        public int GetCount()
        {
            using (DbConnection connection = GetConnection())
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // Calls the connection-only GetCount overload, unlike FindPage, which passes a
                // filter and parameters.
                return userDAO.GetCount(connection);
            }
        }
    }
}
