/*
 * Declares five interfaces for WifiBoard data: the boards keyed by MAC string, their groups,
 * program groups, programs and program content. Unlike most data access here, most of these
 * methods take the DbConnection first, and their writes return an int.
 */
using System.Collections.Generic;
using System.Data.Common;
using RendaDex.Media.Model.DB;

namespace RendaDex.Media.IDAO
{
    public interface IWifiBoardDAO
    {
        int Delete(DbConnection con, WifiBoardModel m);
        int Delete(DbConnection con, ICollection<string> macs);
        /// <summary>
        /// Returns one page chosen by start and limit, passes the total back through out total, and
        /// narrows the result by an array of MACs.
        /// </summary>
        IList<WifiBoardModel> GetAll(DbConnection con, out int total, int start, int limit, string[] macs);
        IList<WifiBoardModel> GetByGroupid(DbConnection con, int groupid, int start, int limit, out int total);
        int MoveGroup(DbConnection con, string[] macs, int groupid);
        int Rename(DbConnection con, string name, string mac);
        int ReplaceInto(DbConnection con, WifiBoardModel[] model);
        int Report(DbConnection con, WifiBoardModel m);
        int ReportOrNew(DbConnection con, WifiBoardModel m);
    }

    /// <summary>
    /// Board groups have int group ids, and Initialize takes a root group.
    /// </summary>
    public interface IWifiBoardGroupDAO
    {
        int Add(DbConnection con, WifiBoardGroup g);
        int Delete(DbConnection con, WifiBoardGroup g);
        List<WifiBoardGroup> GetAll(DbConnection con);
        void Initialize(DbConnection con, WifiBoardGroup root);
        int Rename(DbConnection con, WifiBoardGroup g);
    }

    public interface IWifiBoardProgramGroup
    {
        int Add(DbConnection con, WifiBoardGroup g);
        int Delete(DbConnection con, WifiBoardGroup g);
        IList<WifiBoardGroup> GetAll(DbConnection con);
        IList<WifiBoardProgram> GetGroupPrograms(DbConnection con, int groupid);
    }

    /// <summary>
    /// Programs are keyed by a string id and take the connection last. Search pages by name and
    /// gives the total through out total.
    /// </summary>
    public interface IwifiboardProgramDAO
    {
        int Add(WifiBoardProgram program, DbConnection con);
        int Delete(string id, DbConnection con);
        WifiBoardProgram Get(string id, DbConnection con);
        IList<WifiBoardProgram> Search(string name, int start, int limit, out int total, DbConnection con);
        int Update(WifiBoardProgram program, DbConnection con);
    }

    /// <summary>
    /// Program content is read by program id.
    /// </summary>
    public interface IWifiBoardProgramContent
    {
        int Add(DbConnection con, WifiBoardProgramContent content);
        void Delete(DbConnection con, WifiBoardProgramContent content);
        WifiBoardProgramContent GetContent(DbConnection con, string programid);
    }
}
