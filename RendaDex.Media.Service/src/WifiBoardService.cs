/*
 * Data access service for wifi boards. It covers board records keyed by mac, board groups,
 * programs and their content, pending sends and send history, data contexts bound to boards, and
 * generic single-row lookups. Each method that reaches the database opens its own connection from
 * GetConnection in a using block and passes it to one of seven DAOs. The constructor fetches those
 * DAOs by name. Pending sends and history form a cycle: MoveToSendHis turns the pending send for a
 * mac into a history record, and MoveFromHis queues the newest history entry again. MakeTree turns
 * a flat group list into a TreeNode hierarchy, and SearchProgramAsTree hangs programs on it.
 */
using RendaDex.Media.IDAO;
using RendaDex.Media.Model;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections;
using System.Runtime.CompilerServices;
using RendaDex.DBUtility;
using System.Data.Common;
namespace RendaDex.Media.Service
{

    /// <summary>
    /// GetDAO, GetConnection and nlog are used here without being declared, so they come from
    /// BaseService.
    /// </summary>
    public class WifiBoardService : BaseService
    {

        /// <summary>
        /// All DAO fields are assigned only in the constructor. An `as` cast that does not match
        /// leaves its field null, and the first method that uses that field then throws
        /// NullReferenceException.
        /// </summary>
        private IWifiBoardDAO wifiBoard;
        private IWifiBoardGroupDAO wifiboardGroup;
        private IWifiBoardSendDAO wifiBoardSend;
        private IwifiboardProgramDAO wifiBoardProgram;
        /// <summary>
        /// This DAO handles program groups, which reuse the WifiBoardGroup model.
        /// </summary>
        private IWifiBoardProgramGroup wifiProgamGroup;
        private IWifiBoardProgramContent programContentDAO;
        private IWifiboardDataContextDAO wifiDataContextDAO;

        public WifiBoardService()
            : base()
        {
            // The names passed to GetDAO are lookup keys, so each must match the key the DAO is
            // registered under.
            this.wifiBoard = this.GetDAO("WifiBoardDAO") as IWifiBoardDAO;
            this.wifiBoardSend = this.GetDAO("WifiBoardSendDAO") as IWifiBoardSendDAO;
            this.wifiboardGroup = this.GetDAO("WifiBoardGroupDAO") as IWifiBoardGroupDAO;
            this.wifiBoardProgram = this.GetDAO("WifiBoardProgramDAO") as IwifiboardProgramDAO;
            this.wifiProgamGroup = this.GetDAO("WifiBoardProgramGroupDAO") as IWifiBoardProgramGroup;
            this.programContentDAO = this.GetDAO("WifiboardProgramContentDAO") as IWifiBoardProgramContent;
            this.wifiDataContextDAO = this.GetDAO("WifiBoardDataContextDAO") as IWifiboardDataContextDAO;
            DbConnection con;
            using (con = this.GetConnection())
            {
                con.Open();
                // This runs on every construction, so each new service instance opens a connection
                // and repeats the Initialize call with a group whose id is -1 and name is "root".
                this.wifiboardGroup.Initialize(con, new WifiBoardGroup
                {
                    id = new int?(-1),
                    name = "root"
                });
            }

        }
        /// <summary>
        /// Like the other thin wrappers below, this method opens a connection, makes one DAO call
        /// and returns its result. The connection is disposed when the method returns, even when it
        /// returns from inside the using block.
        /// </summary>
        public List<WifiBoardGroup> GetGroups()
        {
            DbConnection con;
            using (con = this.GetConnection())
            {
                con.Open();
                return this.wifiboardGroup.GetAll(con);
            }

        }

        /// <summary>
        /// The int returned here and by the other write wrappers is whatever the DAO reports,
        /// passed through unchanged.
        /// </summary>
        public int AddGroup(WifiBoardGroup g)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiboardGroup.Add(con, g);
            }
        }

        public int RenameGroup(WifiBoardGroup g)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiboardGroup.Rename(con, g);
            }
        }

        public int DeleteGroup(WifiBoardGroup g)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiboardGroup.Delete(con, g);
            }
        }

        /// <summary>
        /// The program groups come from wifiProgamGroup, which is a separate DAO from the board
        /// groups that GetGroups returns.
        /// </summary>
        public IList<WifiBoardGroup> GetProgramGroups()
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiProgamGroup.GetAll(con);
            }
        }

        public int AddProgramGroup(WifiBoardGroup g)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiProgamGroup.Add(con, g);
            }
        }

        public int DeleteProgramGroup(WifiBoardGroup g)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiProgamGroup.Delete(con, g);
            }
        }

        /// <summary>
        /// g.id must have a value; a group with a null id throws InvalidOperationException before
        /// the DAO is called.
        /// </summary>
        public IList<WifiBoardProgram> GetGroupProgram(WifiBoardGroup g)
        {
            DbConnection con;
            using (con = this.GetConnection())
            {
                con.Open();
                return this.wifiProgamGroup.GetGroupPrograms(con, g.id.Value);
            }
        }

        /// <summary>
        /// Report and ReportOrInsert differ only in which DAO call they make: Report or
        /// ReportOrNew.
        /// </summary>
        public int Report(WifiBoardModel m)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.Report(con, m);
            }
        }

        public int ReportOrInsert(WifiBoardModel m)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.ReportOrNew(con, m);
            }
        }

        /// <summary>
        /// The out total, the paging values (by default 0 and 1000) and the optional macs filter
        /// all pass straight through to the DAO.
        /// </summary>
        public IList<WifiBoardModel> GetBoards(out int total, int start = 0, int limit = 1000, params string[] macs)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.GetAll(con, out total, start, limit, macs);
            }
        }

        public int DeleteWifiboard(string mac)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.Delete(con, new WifiBoardModel
                {
                    mac = mac
                });
            }
        }

        /// <summary>
        /// The cast to ICollection&lt;string&gt; makes the compiler pick the collection overload of
        /// Delete instead of the single-model one used above.
        /// </summary>
        public int DeleteWifiboard(List<string> macs)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.Delete(con, (ICollection<string>)macs);
            }
        }

        public IList<WifiBoardModel> GetBoardsByGroupid(int groupid, int start, int limit, out int total)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.GetByGroupid(con, groupid, start, limit, out total);
            }
        }

        /// <summary>
        /// params lets callers pass one board or several, and all of them go to ReplaceInto in one
        /// call.
        /// </summary>
        public int UpdateWifiboard(params WifiBoardModel[] model)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.ReplaceInto(con, model);
            }
        }

        public int RenameWifiboard(string mac, string name)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.Rename(con, name, mac);
            }
        }

        /// <summary>
        /// The DAO receives macs before groupid, the opposite of this method's parameter order.
        /// </summary>
        public int MoveGroupOfWifiboard(int groupid, params string[] macs)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoard.MoveGroup(con, macs, groupid);
            }
        }

        public int AddSend(IList<WifiBoardSend> model)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoardSend.Add(con, model);
            }
        }

        public int UpdateSend(WifiBoardSend model)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoardSend.Update(con, model);
            }
        }

        public int DeleteSend(string mac)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoardSend.Delete(con, mac);
            }
        }

        /// <summary>
        /// True exactly when GetScala returns a non-null value for the mac. The value itself is
        /// discarded.
        /// </summary>
        public bool HasAnythingToSend(string mac)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoardSend.GetScala(con, mac) != null;
            }
        }

        public WifiBoardSend GetByid(int id)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoardSend.Get(con, id);
            }
        }

        /// <summary>
        /// The DAO query always asks for offset 0 and limit 1, whatever is passed as start and
        /// limit. So at most the first pending send in the time window is returned, or null when
        /// there is none.
        /// </summary>
        public WifiBoardSend GetTop(string mac, DateTime starttime, DateTime endtime, int start = 0, int limit = 1000)
        {
            DbConnection con;
            using (con = this.GetConnection())
            {
                con.Open();
                int total;
                IList<WifiBoardSend> sends = this.wifiBoardSend.Get(con, mac, starttime, endtime, 0, 1, out total);
                if (sends != null && sends.Count > 0)
                {
                    return sends[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Reads a single history row for the mac over the widest possible date range. It then
        /// queues a new pending send that copies its name, programid and programname, stamped with
        /// the current time.
        /// </summary>
        public WifiBoardSend MoveFromHis(string mac)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                int total;
                IList<WifiBoardSendHis> his = this.wifiBoardSend.GetHis(con, mac, DateTime.MinValue, DateTime.MaxValue, 0, 1, out total);
                if (his != null && his.Count > 0)
                {
                    WifiBoardSend item = new WifiBoardSend() { mac = mac, name = his[0].name, programid = his[0].programid, programname = his[0].programname, createtime = DateTime.Now };
                    // The returned item is the instance that was passed to Add, so any fields the
                    // DAO sets on it are visible to the caller.
                    this.wifiBoardSend.Add(con, new List<WifiBoardSend> { item });
                    return item;
                }
                // Returns null when the mac has no history, and nothing is added.
                return null;
            }
        }

        /// <summary>
        /// Moves the current pending send for mac into history, recording the snapshot and state (1
        /// by default). Returns the history record that was written, or null when no pending send
        /// qualifies.
        /// </summary>
        public WifiBoardSendHis MoveToSendHis(string mac, byte[] snapshot, int state = 1)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                // now is captured once, so the query bound, the createtime filter and updatetime
                // all use the same instant.
                DateTime now = DateTime.Now;
                int total;
                // Only one row is requested. If that row's createtime is not strictly before now,
                // the Where filter below leaves nothing and null is returned.
                IList<WifiBoardSend> sends = this.wifiBoardSend.Get(con, mac, DateTime.MinValue, now, 0, 1, out total);
                if ((sends != null) && (sends.Count > 0))
                {
                    WifiBoardSend send = Enumerable.FirstOrDefault<WifiBoardSend>(Enumerable.Where<WifiBoardSend>(sends, (Func<WifiBoardSend, bool>)(w => w.createtime < now)));
                    if (send != null)
                    {
                        // A snapshot longer than 0x100000 bytes (1,048,576) is dropped and only a
                        // debug message is logged. The history record is still written, with a
                        // null snapshot.
                        if ((snapshot != null) && (snapshot.Length > 0x100000))
                        {
                            snapshot = null;
                            nlog.Debug("快照尺寸超过1m不保存");
                        }
                        WifiBoardSendHis his = new WifiBoardSendHis
                        {
                            mac = send.mac,
                            name = send.name,
                            programid = send.programid,
                            programname = send.programname,
                            sendtime = send.sendtime.HasValue ? send.sendtime.Value : DateTime.MinValue,
                            updatetime = now,
                            snapshot = snapshot,
                            state = state,
                            refreshside = send.refreshside
                        };
                        this.wifiBoardSend.MoveToHis(con, his);
                        return his;
                    }
                }
                return null;
            }
        }

        public IList<WifiBoardSendHis> GetSendHistory(string mac, DateTime starttime, DateTime endtime, int start, int limit, out int total)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoardSend.GetHis(con, mac, starttime, endtime, start, limit, out total);
            }
        }

        /// <summary>
        /// Returns one history record instead of a list, as chosen by GetRecentHis from the same
        /// filters.
        /// </summary>
        public WifiBoardSendHis GetRecentSendHistory(string mac, DateTime starttime, DateTime endtime, int start, int limit)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoardSend.GetRecentHis(con, mac, starttime, endtime, start, limit);
            }
        }

        /// <summary>
        /// The Search DAO takes the connection as its last argument, unlike the group and send
        /// DAOs.
        /// </summary>
        public IList<WifiBoardProgram> SearchProgram(string name, int start, int limit, out int total)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                IList<WifiBoardProgram> ls = this.wifiBoardProgram.Search(name, start, limit, out total, con);
                return ls;
            }
        }

        /// <summary>
        /// Builds the program-group tree with MakeTree, then adds one leaf per program found by
        /// Search. A program whose categoryid matches no node in the tree is attached directly
        /// under the root.
        /// </summary>
        public TreeNode SearchProgramAsTree(string name, int start, int limit, out int total)
        {
            DbConnection con;
            using (con = this.GetConnection())
            {
                con.Open();
                // Paging applies only to the programs. The group tree is always built from every
                // program group.
                IList<WifiBoardProgram> ls = this.wifiBoardProgram.Search(name, start, limit, out total, con);
                IList<WifiBoardGroup> groups = this.wifiProgamGroup.GetAll(con);
                TreeNode tree = this.MakeTree(groups);
                List<WifiBoardProgram> freeze = new List<WifiBoardProgram>();
                IEnumerator<WifiBoardProgram> enumerator;
                using (enumerator = ls.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        WifiBoardProgram item = enumerator.Current;
                        // The lookup is tree.Search on the program's categoryid, so the leaf goes
                        // under whichever node Search returns for it.
                        TreeNode group = tree.Search(item.categoryid);
                        if (group != null)
                        {
                            // Program leaves have a null id and carry the program in Data. The id
                            // comes from the group's categoryid, and the program's own id is
                            // reached through Data.
                            group.children.Add(new TreeNode
                            {
                                id = null,
                                parentid = new int?(item.categoryid),
                                name = item.name,
                                Data = item
                            });
                        }
                        else
                        {
                            // Programs without a matching group are held back and attached to the
                            // root only after the loop.
                            freeze.Add(item);
                        }
                    }
                }
                using (List<WifiBoardProgram>.Enumerator enumerator2 = freeze.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        WifiBoardProgram item = enumerator2.Current;
                        // Parentless programs are attached after the group nodes that MakeTree
                        // placed under the root, so they come last among the root's children.
                        tree.children.Add(new TreeNode
                        {
                            id = null,
                            parentid = tree.id,
                            name = item.name,
                            Data = item
                        });
                    }
                }
                return tree;
            }
        }

        public WifiBoardProgram GetProgram(string id)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiBoardProgram.Get(id, con);
            }
        }

        /// <summary>
        /// If GetContent returns null for the id, reading .content throws NullReferenceException.
        /// </summary>
        public string SearchProgramContent(string id)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.programContentDAO.GetContent(con, id).content;
            }
        }

        /// <summary>
        /// Saves a program together with its content. An empty id means insert, with a new GUID as
        /// the id; any other id means replace the content and update the program.
        /// </summary>
        public int UpdateProgram(WifiBoardProgram program, string content)
        {
            // A categoryid of 0 is stored as -1. That is the same id the constructor passes for
            // the root group.
            if (program.categoryid == 0)
            {
                program.categoryid = -1;
            }
            int total;
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                if (string.IsNullOrEmpty(program.id))
                {
                    // The GUID is written onto the caller's program object, so after the call the
                    // caller can read the new id.
                    string id = Guid.NewGuid().ToString();
                    program.id = id;
                    // The content row is added before the program row and is keyed by the new id.
                    this.programContentDAO.Add(con, new WifiBoardProgramContent
                    {
                        programid = id,
                        content = content
                    });
                    total = this.wifiBoardProgram.Add(program, con);
                }
                else
                {
                    // The old content row is deleted and a new one added, rather than updated in
                    // place.
                    this.programContentDAO.Delete(con, new WifiBoardProgramContent
                    {
                        programid = program.id
                    });
                    total = this.programContentDAO.Add(con, new WifiBoardProgramContent
                    {
                        programid = program.id,
                        content = content
                    });
                    // total is overwritten here, so the method returns the result of the program
                    // Update and not of the content Add.
                    total = this.wifiBoardProgram.Update(program, con);
                }
                return total;
            }
        }

        /// <summary>
        /// success becomes true once Delete and Add have both returned. An exception from either
        /// call propagates, so in practice the method returns true or throws.
        /// </summary>
        public bool UpdateProgramContent(string proid, string content)
        {
            bool success = false;

            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                this.programContentDAO.Delete(con, new WifiBoardProgramContent { programid = proid });
                this.programContentDAO.Add(con, new WifiBoardProgramContent { programid = proid, content = content });
                success = true;
            }
            return success;
        }

        /// <summary>
        /// A null argument returns 0 without opening a connection. Otherwise the content is deleted
        /// after the program, and only the program delete count is returned.
        /// </summary>
        public int DeleteProgram(WifiBoardProgram id)
        {
            if (id == null)
            {
                return 0;
            }
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                int result = this.wifiBoardProgram.Delete(id.id, con);
                this.programContentDAO.Delete(con, new WifiBoardProgramContent { programid = id.id });
                return result;
            }
        }

        public WifiBoardDataContext GetWifiboardDataContext(long id)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                WifiBoardDataContext data = this.wifiDataContextDAO.Get(con, id);
                return data;
            }
        }

        /// <summary>
        /// A null or empty mac returns every data context. Otherwise only those for that mac are
        /// returned.
        /// </summary>
        public IList<WifiBoardDataContext> GetWifiBoardDataContext(string mac)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                if (string.IsNullOrEmpty(mac))
                {
                    return this.wifiDataContextDAO.GetAll(con);
                }
                return this.wifiDataContextDAO.Get(con, mac);
            }
        }

        public int AddWifiBoardDataContext(List<WifiBoardDataContext> data)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiDataContextDAO.Add(con, data);
            }
        }

        public int SaveWifiBoardDataContext(WifiBoardDataContext data)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiDataContextDAO.Update(con, data);
            }
        }

        public int BindWifiBoardDataContext(string mac, bool copy, WifiBoardDataContext data)
        {
            // A data context with no id cannot be loaded or bound, so 0 is returned and no
            // connection is opened.
            if (data.id != null)
            {
                using (DbConnection con = this.GetConnection())
                {
                    con.Open();
                    // With copy set, the stored data context with that id is reloaded and added
                    // as a new one, which is bound to mac; 0 is returned if it no longer exists.
                    // Otherwise the given data is bound to mac.
                    if (copy)
                    {
                        WifiBoardDataContext newDataItem = this.wifiDataContextDAO.Get(con, (long)data.id.Value);
                        if (newDataItem == null) return 0;
                        this.wifiDataContextDAO.Add(con, new List<WifiBoardDataContext> { newDataItem });
                        data = newDataItem;
                    }
                    return this.wifiDataContextDAO.BindDatacontextToBoard(con, mac, data);
                }
            }
            else return 0;
        }

        /// <summary>
        /// A null or empty mac returns 0 without touching the database.
        /// </summary>
        public int RemoveBind(string mac)
        {
            if (string.IsNullOrEmpty(mac))
            {
                return 0;
            }
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiDataContextDAO.RemoveBind(con, mac);
            }
        }

        /// <summary>
        /// Like RemoveBind, this method and RenameDataContext guard against null input by returning
        /// 0 before opening a connection.
        /// </summary>
        public int DeleteWifiBoardDataContext(WifiBoardDataContext m)
        {
            if (m == null)
            {
                return 0;
            }
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiDataContextDAO.Delete(con, m);
            }
        }

        public int RenameDataContext(WifiBoardDataContext m)
        {
            if (m == null)
            {
                return 0;
            }
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiDataContextDAO.Rename(con, m);
            }
        }

        /// <summary>
        /// The columns come from the data context DAO's GetColumns and are returned as
        /// Information_Schema rows.
        /// </summary>
        public IList<Information_Schema> GetWifiboardColumns()
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiDataContextDAO.GetColumns(con);
            }
        }

        public IList<wifiboardviewcomment> GetComment(string source)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                return this.wifiDataContextDAO.GetComment(con, source);
            }
        }

        /// <summary>
        /// The DAO receives the sql and name unchanged.
        /// </summary>
        public void CreateOrReplaceVIEW(string sql, string name)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                this.wifiDataContextDAO.CreateOrReplaceVIEW(con, sql, name);
            }
        }

        public void DropView(string name)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                this.wifiDataContextDAO.DropView(con, name);
            }

        }

        /// <summary>
        /// Returns the first row of tablename as a Hashtable keyed by column name. A non-empty mac
        /// filters on the mac column. The method returns null for a blank tablename, for a query
        /// with no rows, or for any exception raised while running or reading the query.
        /// </summary>
        public Hashtable GetDataWithWifiboardUnique(string tablename, string mac, params string[] columns)
        {
            if (string.IsNullOrWhiteSpace(tablename))
            {
                return null;
            }
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                // With columns {"a","b"} and a mac, the text becomes "SELECT `a`,`b`  FROM `t`
                // WHERE mac=@mac". The trailing comma is overwritten with a space, which leaves a
                // double space.
                StringBuilder sql = new StringBuilder("SELECT ");
                if (columns != null && columns.Length > 0)
                {
                    foreach (string item in columns)
                    {
                        sql.AppendFormat("{0},", QuoteIdentifier(item));
                    }
                    // Replacing the last character removes the trailing comma left by the loop.
                    sql[sql.Length - 1] = ' ';
                }
                else
                {
                    sql.Append("*");
                }
                // mac is bound as the @mac parameter rather than written into the SQL text. Table
                // and column names are quoted by the helpers below.
                if (!string.IsNullOrEmpty(mac))
                {
                    sql.AppendFormat(" FROM {0} WHERE mac=@mac", QuoteTableName(tablename));
                }
                else
                {
                    sql.AppendFormat(" FROM {0}", QuoteTableName(tablename));
                }

                // con.Open above is outside this try, so connection failures still propagate. Only
                // failures in the command and reader are turned into null.
                try
                {
                    List<Hashtable> his = new List<Hashtable>();
                    using (DbCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sql.ToString();
                        if (!string.IsNullOrEmpty(mac))
                        {
                            DbParameter param = cmd.CreateParameter();
                            param.ParameterName = "@mac";
                            param.Value = mac;
                            cmd.Parameters.Add(param);
                        }
                        using (DbDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fieldcount = dr.FieldCount;
                                // Every row is read and converted, but only the first is returned.
                                while (dr.Read())
                                {
                                    Hashtable item = new Hashtable(fieldcount);
                                    for (int i = 0; i < fieldcount; i++)
                                    {
                                        // Hashtable keys come from the reader's column names, so a
                                        // query with two columns of the same name keeps only the
                                        // last value.
                                        item[dr.GetName(i)] = dr.GetValue(i);
                                    }
                                    his.Add(item);
                                }
                            }
                        }
                    }

                    return his.FirstOrDefault();
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same shape as the mac overload, but the row is selected by id. There is no blank-table
        /// check and no try, so errors propagate to the caller.
        /// </summary>
        public Hashtable GetDataWithWifiboardUnique(string tablename, long id, params string[] columns)
        {
            using (DbConnection con = this.GetConnection())
            {
                con.Open();
                StringBuilder sql = new StringBuilder("SELECT ");
                if (columns != null && columns.Length > 0)
                {
                    foreach (string item in columns)
                    {
                        sql.AppendFormat("{0},", QuoteIdentifier(item));
                    }
                    sql[sql.Length - 1] = ' ';
                }
                else
                {
                    sql.Append("*");
                }
                // id is a long, so it is formatted into the SQL text as a number. For example, id
                // 42 gives "WHERE id=42".
                sql.AppendFormat(" FROM {0} WHERE id={1}", QuoteTableName(tablename), id);
                List<Hashtable> his = new List<Hashtable>();
                // This overload runs the query through DbHelper.ExecuteReader instead of building
                // its own command.
                using (DbDataReader dr = DbHelper.ExecuteReader(con, CommandType.Text, sql.ToString()))
                {
                    if (dr.HasRows)
                    {
                        int fieldcount = dr.FieldCount;
                        while (dr.Read())
                        {
                            Hashtable item = new Hashtable(fieldcount);
                            for (int i = 0; i < fieldcount; i++)
                            {
                                item[dr.GetName(i)] = dr.GetValue(i);
                            }
                            his.Add(item);
                        }
                    }
                }
                return his.FirstOrDefault();
            }
        }

        /// <summary>
        /// Wraps a name in backticks, MySQL-style, and doubles any backtick inside it. For example,
        /// a`b becomes `a``b`. A null name becomes an empty pair of backticks.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// Quotes each dot-separated part on its own after trimming it. For example, "db . tbl"
        /// becomes `db`.`tbl`.
        /// </summary>
        private static string QuoteTableName(string name)
        {
            return string.Join(".", (name ?? string.Empty).Split('.').Select(p => QuoteIdentifier(p.Trim())).ToArray());
        }

        /// <summary>
        /// Builds a tree from a flat group list in a single pass, so it works whatever order the
        /// groups arrive in. A group seen as a parent before its own entry gets a placeholder node
        /// under the root. That placeholder is renamed, and moved if needed, once its entry
        /// arrives.
        /// </summary>
        public TreeNode MakeTree(IList<WifiBoardGroup> groups)
        {
            TreeNode root = new TreeNode
            {
                id = new int?(TreeNode.RootId),
                parentid = null,
                name = "root"
            };
            // Maps group id to node for every node created so far, including the root. It lets
            // later entries find nodes made earlier, whether as real groups or as placeholders.
            Dictionary<int, TreeNode> groupNodes = new Dictionary<int, TreeNode>();
            groupNodes.Add(root.id.Value, root);
            // Counter for placeholder names, so successive placeholders get undefineGroup_0,
            // undefineGroup_1, and so on.
            int _undefinedGroupId = 0;
            foreach (WifiBoardGroup g in groups)
            {
                if (g == null)
                {
                    continue;
                }
                // A group with no parentid is top-level. If its id already has a node, such as a
                // placeholder or the root itself, that node is renamed in place and stays where it
                // is.
                if (g.parentid == null)
                {
                    TreeNode topNode;
                    if (g.id.HasValue && groupNodes.TryGetValue(g.id.Value, out topNode))
                    {
                        topNode.name = g.name;
                    }
                    else
                    {
                        topNode = new TreeNode
                        {
                            id = g.id,
                            parentid = new int?(TreeNode.RootId),
                            name = g.name
                        };
                        root.children.Add(topNode);
                        if (g.id.HasValue)
                        {
                            // A top-level group with a null id is added under the root but never
                            // registered, so no other group can name it as a parent.
                            groupNodes.Add(g.id.Value, topNode);
                        }
                    }
                }
                else
                {
                    TreeNode currentNode = null;
                    // When parentid has a value, g.id.Value is read without a check, so a null id
                    // throws InvalidOperationException.
                    if (!groupNodes.ContainsKey(g.id.Value))
                    {
                        currentNode = new TreeNode
                        {
                            id = new int?(g.id.Value),
                            parentid = new int?(g.parentid.Value),
                            name = g.name
                        };
                        groupNodes.Add(g.id.Value, currentNode);
                    }
                    else
                    {
                        currentNode = groupNodes[g.id.Value];
                        // An existing node here may be a placeholder or top-level node under the
                        // root. It is removed from the root, which does nothing if it is not a
                        // direct child, so that it can be attached under its real parent.
                        root.children.Remove(currentNode);
                        currentNode.name = g.name;
                        currentNode.parentid = new int?(g.parentid.Value);
                    }
                    // Example: [{id 5, parent 3, "B"}, {id 3, parent null, "A"}]. The first entry
                    // creates node 5 and a placeholder node 3 named undefineGroup_0 under the
                    // root, with 5 beneath it. The second entry finds node 3 and renames it to
                    // "A".
                    if (!groupNodes.ContainsKey(g.parentid.Value))
                    {
                        TreeNode undefinedNode = new TreeNode
                        {
                            id = new int?(g.parentid.Value),
                            parentid = root.id,
                            name = string.Format("undefineGroup_{0}", _undefinedGroupId++)
                        };
                        groupNodes.Add(g.parentid.Value, undefinedNode);
                        root.children.Add(undefinedNode);
                    }
                    // By this point the parent is certain to be in the dictionary, because a
                    // placeholder was added just above if it was missing.
                    groupNodes[g.parentid.Value].children.Add(currentNode);
                }
            }
            groupNodes.Clear();
            return root;
        }

    }
}
