/*
 * Declares storage of categories: add, delete one or many by id, find by id, by type or by type
 * and user, and modify.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface ICategoryDAO
    {
        string Add(CategoryModel model, DbConnection conn);
        void Delete(string id, DbConnection conn);
        void Delete(List<string> ids, DbConnection conn);
        CategoryModel FindById(string id, DbConnection conn);
        List<CategoryModel> FindByType(string type, DbConnection conn);
        List<CategoryModel> FindByTypeUserId(string type, string userId, DbConnection conn);
        void Modify(CategoryModel model, DbConnection conn);
    }
}
