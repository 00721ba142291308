/*
 * Declares two interfaces for WifiBoard data: send records, which have history records, and data
 * contexts that are bound to boards, with methods to create, replace and drop views. Send records
 * can be read by MAC over a time range in pages, and moved into history.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IWifiBoardSendDAO
    {
        int Add(DbConnection con, IList<WifiBoardSend> model);
        int Delete(DbConnection con, string mac);
        WifiBoardSend Get(DbConnection con, int id);
        /// <summary>
        /// Returns a page of records for one MAC between starttime and endtime, with the total
        /// through out total. GetHis does the same for history records.
        /// </summary>
        IList<WifiBoardSend> Get(DbConnection con, string mac, DateTime starttime, DateTime endtime, int start, int limit, out int total);
        IList<WifiBoardSendHis> GetHis(DbConnection con, string mac, DateTime starttime, DateTime endtime, int start, int limit, out int total);
        WifiBoardSendHis GetRecentHis(DbConnection con, string mac, DateTime starttime, DateTime endtime, int start, int limit);
        /// <summary>
        /// Returns object, so the caller must cast the value it gets.
        /// </summary>
        object GetScala(DbConnection con, string mac);
        void MoveToHis(DbConnection con, WifiBoardSendHis his);
        int Update(DbConnection con, WifiBoardSend model);
    }

    public interface IWifiboardDataContextDAO
    {
        int Add(DbConnection con, List<WifiBoardDataContext> data);
        int BindDatacontextToBoard(DbConnection con, string mac, WifiBoardDataContext data);
        /// <summary>
        /// Takes SQL text and a view name.
        /// </summary>
        void CreateOrReplaceVIEW(DbConnection con, string sql, string name);
        int Delete(DbConnection con, WifiBoardDataContext m);
        void DropView(DbConnection con, string name);
        WifiBoardDataContext Get(DbConnection con, long id);
        IList<WifiBoardDataContext> Get(DbConnection con, string mac);
        IList<WifiBoardDataContext> GetAll(DbConnection con);
        IList<Information_Schema> GetColumns(DbConnection con);
        IList<wifiboardviewcomment> GetComment(DbConnection con, string source);
        int RemoveBind(DbConnection con, string mac);
        int Rename(DbConnection con, WifiBoardDataContext m);
        int Update(DbConnection con, WifiBoardDataContext data);
    }
}
