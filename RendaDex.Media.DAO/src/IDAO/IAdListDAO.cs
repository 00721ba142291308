/*
 * Declares storage of ad lists: add, change and delete, find all or by id, name or user, and read
 * or set the time the list's ads were last modified.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IAdListDAO
    {
        string Add(AdListModel model, DbConnection con);
        void Modify(AdListModel model, DbConnection con);
        void Delete(string adListId, DbConnection con);
        List<AdListModel> FindAll(DbConnection con);
        AdListModel FindById(string id, DbConnection con);
        List<AdListModel> FindByName(string name, DbConnection con);
        List<AdListModel> FindByUserId(string userId, DbConnection con);
        DateTime FindAdModifyTime(string adListId, DbConnection con);
        void SetAdModifyTime(string adListId, DateTime adModifyTime, DbConnection con);
    }
}
