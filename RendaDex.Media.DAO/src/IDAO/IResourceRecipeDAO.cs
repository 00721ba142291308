/*
 * Declares the data access for resource recipes. Recipes are found by id, name, user id, time part
 * id, or a user and time part pair, and changed through Modify or by setting the modify time.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IResourceRecipeDAO
    {
        string Add(ResourceRecipeModel model, DbConnection conn);
        void Delete(string rid, DbConnection conn);
        List<ResourceRecipeModel> FindAll(DbConnection conn);
        ResourceRecipeModel FindById(string id, DbConnection conn);
        List<ResourceRecipeModel> FindByName(string name, DbConnection conn);
        List<ResourceRecipeModel> FindByTimePartId(string pid, DbConnection conn);
        List<ResourceRecipeModel> FindByUid(string uid, DbConnection conn);
        ResourceRecipeModel FindByUserAndTimePart(string uid, string pid, DbConnection conn);
        /// <summary>
        /// FindIdByUidAndPartId returns only the id for a user and time part pair, while
        /// FindByUserAndTimePart returns the whole model.
        /// </summary>
        string FindIdByUidAndPartId(string createUserId, string timePartId, DbConnection conn);
        List<string> FindIdsByTimepartId(string pid, DbConnection conn);
        List<string> FindIdsByUid(string userId, DbConnection conn);
        /// <summary>
        /// Returns a DateTime, a value type, so this signature cannot give a null result.
        /// </summary>
        DateTime FindModifyTime(string rid, DbConnection conn);
        string FindState(string rid, DbConnection conn);
        void Modify(ResourceRecipeModel model, DbConnection conn);
        void UpdateModifyTime(string recipeId, DateTime time, DbConnection conn);
    }
}
