/*
 * Manages roles and their permission links, plus a lookup that reaches users through roles. Every
 * method opens its own connection. Changes touching several tables run in one RepeatableRead
 * transaction and either commit or roll back as a whole. Adding a role, or modifying it with a
 * permission list, writes the role row first and then assigns each permission id one at a time,
 * stopping at the first failed assignment.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data;

using RendaDex.Media.CommonLibrary.Page;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Constant;
using RendaDex.Media.DBDAO;
using RendaDex.Media.IDAO;

using NLog;

namespace RendaDex.Media.Service
{
    /// <summary>
    /// Each method is independent and holds no connection between calls, so callers may use them in
    /// any order.
    /// </summary>
    public class RoleService:BaseService
    {
        private IRoleDAO roleDAO;
       
        public RoleService()
        {
            // The as cast yields null instead of throwing when GetDAO returns an object that does
            // not implement IRoleDAO.
            roleDAO = GetDAO("RoleDAO") as IRoleDAO;
        } 

        public string Add(RoleModel roleModel, List<string> permissionList)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    string roleId = roleDAO.Add(roleModel, conn);
                    // result becomes true only once a role id exists. The && and the break stop at
                    // the first failed assignment. For example, with three permission ids where
                    // the second fails, the third is never tried.
                    bool result = false;
                    if (!string.IsNullOrEmpty(roleId) )
                    {
                        result = true;
                        foreach (string permissionId in permissionList)
                        {
                            result = result && roleDAO.AssignPermissions(roleId, permissionId, conn);
                            if(result == false)
                            {
                                break;
                            }
                        }
                    }

                    // If any permission assignment fails, the whole add is rolled back and no
                    // role id is returned.
                    if (!string.IsNullOrEmpty(roleId) && !result)
                    {
                        trans.Rollback();
                        return null;
                    }

                    // When the DAO returns a null or empty id, the rollback branch is skipped, so
                    // the transaction commits and that empty value is returned. An empty
                    // permission list leaves result true and commits the role with no permissions.
                    trans.Commit();
                    return roleId;
                } 

            }
        }

        public bool Delete(List<string> ids)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // For each id, user links and permission links are removed before the role row
                    // itself. All ids share one transaction, and the method returns true after the
                    // commit.
                    foreach (string id in ids)
                    {
                        roleDAO.DeleteUserRefByRoleId(id, conn);
                        roleDAO.DeletePermissionsByRoleId(id, conn);
                        roleDAO.Delete(id, conn);
                    }

                    trans.Commit();
                    return true;
                } 
            }
        }

        public RoleModel FindByID(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                return roleDAO.GetRoleById(id, conn);
            }
        }

        public List<RoleModel> FindAll()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                return roleDAO.GetAllRoleModel(conn);
            }
        }

        public List<RoleModel> FindPage(int start, int limit, string sort, string direction, string filter, out int count)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // The count is read first, using the same filter as the page, so the total matches
                // the filtered rows rather than all roles.
                count = roleDAO.GetCount(conn, filter);
                return roleDAO.GetPage(start, limit, sort, direction, filter, conn);
            }
        }

        public int FindCount()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Calls the DAO overload without a filter, so this counts every role.
                return roleDAO.GetCount(conn);
            }
        }

        public bool Modify(RoleModel roleModel,List<string> permissionList)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    roleDAO.Modify(roleModel, conn);
                    // The permission set is replaced, not merged. An empty list leaves the role
                    // with no permissions. A failed assignment rolls the whole change back.
                    roleDAO.DeletePermissionsByRoleId(roleModel.Id, conn);
                    foreach (string permissionId in permissionList)
                    {
                        if (!roleDAO.AssignPermissions(roleModel.Id, permissionId, conn))
                        {
                            trans.Rollback();
                            return false;
                        }
                    }

                    trans.Commit();
                }

                // Reached only after Commit. The rollback path has already returned false from
                // inside the transaction block.
                return true;

            }
        }

        /// <summary>
        /// Updates only the role row and leaves its permission links untouched, unlike the overload
        /// that takes a permission list.
        /// </summary>
        public bool Modify(RoleModel roleModel)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    roleDAO.Modify(roleModel, conn);
                    trans.Commit();
                    
                }

                return true;

            }
        }

        public List<string> FindPermissionIds(string roleId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                return roleDAO.FindPermissionsByRoleId(roleId, conn);
            }
        }

        public bool IsExist(string roleName)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                List<RoleModel> roleList = roleDAO.GetRoleByName(roleName, conn);
                // Returns true when at least one role has this name, so duplicate names also count
                // as existing.
                return roleList.Count > 0;
            }
        }

        /// <summary>
        /// 根据groupIds找到该部门下的所有UserId
        /// 注：角色对象作为中间桥梁
        /// </summary>
        /// <param name="groupIds"></param>
        /// <returns></returns>
        public List<string> FindUserIdsByGroupIds(List<string> groupIds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // The whole list of group ids is passed to the DAO in one call, which returns the
                // matching user ids.
                return roleDAO.FindUserIdsByGroupIds(groupIds, conn);
            }
        }
    }
}
