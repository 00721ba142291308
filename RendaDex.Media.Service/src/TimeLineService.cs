/*
 * Program schedules are kept as a three-level tree: one program line per program, time lines under
 * it, and time parts under each time line, each level with its own DAO. Loading fills the tree
 * top-down, or for one user bottom-up from that user's time parts. Writes insert parents first and
 * copy each new id into the children, while deletes remove parts, then lines, then the program
 * line. CreateProgramLine rebuilds a program's tree from the program's XML, and ReplaceProgramLine
 * swaps the old tree for the new one in one transaction. Each public method opens its own
 * connection, and loaders that call other loaders open a further one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data.Common;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
namespace RendaDex.Media.Service
{
    /// <summary>
    /// 节目时间轴服务
    /// </summary>
    public class TimeLineService : BaseService
    {
        /// <summary>
        /// Set with direct casts in the constructor, so a DAO of the wrong type throws
        /// InvalidCastException when the service is created rather than at first use.
        /// </summary>
        IProgramLineDAO programLineDAO;
        ITimeLineDAO timeLineDAO;
        ITimePartDAO timePartDAO;

        public TimeLineService() {
            this.programLineDAO = (IProgramLineDAO)GetDAO("ProgramLineDAO");
            this.timeLineDAO = (ITimeLineDAO)GetDAO("TimeLineDAO");
            this.timePartDAO = (ITimePartDAO)GetDAO("TimePartDAO");
        }

        /// <summary>
        /// 修改节目时间轴
        /// </summary>        
        public bool ModifyProgramLine(ProgramLineModel model) {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // Returns true whenever no exception is thrown; the DAO result is not checked.
                    programLineDAO.ModifyProgramData(model, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 添加时间段
        /// </summary>
        public string AddTimePart(TimePartModel timepart) {

            string count = "";
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }
                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead)) {
                    // A blank or whitespace ID means insert, and the DAO's new id is returned.
                    // Otherwise the part is updated, and its own ID is returned on success or ""
                    // when Modify reports false. The transaction is committed in both cases.
                    if (string.IsNullOrWhiteSpace(timepart.ID))
                    {
                        count = timePartDAO.Add(timepart, conn);
                    }
                    else
                    {
                        bool suc = timePartDAO.Modify(timepart, conn);
                        count = suc ? timepart.ID : "";
                    }
                    transaction.Commit();
                }
                return count;
            }
        }

        /// <summary>
        /// 修改时间段
        /// </summary>
        public bool ModifyTimePart(TimePartModel timepart) {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }
                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead)) {
                    timePartDAO.Modify(timepart, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 根据节目批量删除
        /// </summary>
        public void DeleteByPrograms(List<string> ids) { 
            // Each program is deleted in its own transaction, so an exception partway through
            // leaves the earlier programs deleted. The tree that DeleteByProgram returns is
            // discarded here.
            foreach(string id in ids){
                this.DeleteByProgram(id);
            }
        }

        /// <summary>
        /// 删除时间段
        /// </summary>
        public bool DeleteTimePart(string id) {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }
                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead)) {
                    // Returns true whenever no exception is thrown.
                    timePartDAO.DeleteById(id, conn);
                    transaction.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// 根据节目删除
        /// </summary>
        public ProgramLineModel DeleteByProgram(string id) {
            // The tree is loaded first with lines and parts, and nothing is deleted when it is
            // missing. The returned copy holds the deleted tree with its settings and time
            // parts.
            ProgramLineModel plModel = this.LoadByProgram(id);
            if (plModel == null || plModel.TimeLines == null) { 
                return null;
            }
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // Children go before parents: first the parts of each loaded time line, then
                    // all time lines of the program line, then the program line itself.
                    foreach(TimeLineModel line in plModel.TimeLines){
                        timePartDAO.DeleteByTimeLine(line.ID, conn);
                    }
                    timeLineDAO.DeleteByProgramLine(plModel.ID, conn);
                    programLineDAO.Delete(plModel, conn);
                    transaction.Commit();
                    return plModel;
                }
            }
        }

        /// <summary>
        /// 根据节目 加载
        /// </summary>
        public ProgramLineModel LoadByProgram(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // Null when the program has no program line. Otherwise its time lines are added
                // with lazy set to false, so their parts are loaded too, through a second
                // connection opened by LoadTimeLineByProgramLine.
                ProgramLineModel plModel = programLineDAO.FindByProgramId(id, conn);
                if (plModel != null)
                {
                    List<TimeLineModel> tlModels = LoadTimeLineByProgramLine(plModel.ID, false);
                    plModel.TimeLines.AddRange(tlModels);
                }
                return plModel;
            }
        }

        /// <summary>
        /// 获取所有节目单
        /// </summary>
        public List<ProgramLineModel> LoadAllProgramLine(bool lazy)
        {
            List<ProgramLineModel> plModels = null;
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                plModels = programLineDAO.FindAll(conn);
                // With lazy true only the program lines are returned, with no time lines filled
                // in. With lazy false each line gets its time lines and their parts, because the
                // false value is passed down.
                if (!lazy && plModels != null && plModels.Count > 0)
                {
                    List<TimeLineModel> tlModels;
                    foreach (ProgramLineModel plModel in plModels)
                    {
                        tlModels = LoadTimeLineByProgramLine(plModel.ID, lazy);
                        plModel.TimeLines.AddRange(tlModels);
                    }
                }
            }
            return plModels;
        }

        /// <summary>
        /// 获取用户所关联节目的时间轴
        /// </summary>
        public List<ProgramLineModel> LoadProgramLineByUser(string userId)
        {
            List<ProgramLineModel> plModels = new List<ProgramLineModel>();
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // The tree is built from the user's time parts upward. Each part's time line is
                // fetched once and then reused from the local list: parts p1 and p2 on line L1 and
                // p3 on line L2 give two TimeLineModels, with L1 holding p1 and p2.
                List<TimePartModel> parts = timePartDAO.FindByUser(userId, conn);
                var lines = new List<TimeLineModel>();
                TimeLineModel tlModel;
                foreach(TimePartModel part in parts){
                    tlModel = lines.Find(s => s.ID == part.LineId);
                    if (tlModel == null) {
                        tlModel = timeLineDAO.FindByID(part.LineId, conn);
                        lines.Add(tlModel);
                    }
                    tlModel.TimeParts.Add(part);
                }

                ProgramLineModel plModel;
                // Program lines are fetched once each in the same way, so L1 and L2 under the same
                // program line end up in one ProgramLineModel. Only lines and program lines that
                // lead to one of the user's parts appear, and each holds only that user's parts.
                foreach(TimeLineModel line in lines){
                    plModel = plModels.Find(s=>s.ID==line.PlineId);
                    if(plModel==null){
                        plModel = programLineDAO.FindById(line.PlineId, conn);
                        plModels.Add(plModel);
                    }
                    plModel.TimeLines.Add(line);
                }
            }
            return plModels;
        }

        /// <summary>
        /// 根据节目单获取时间轴
        /// </summary>
        public List<TimeLineModel> LoadTimeLineByProgramLine(string programline, bool lazy)
        {
            List<TimeLineModel> tlModels = null;
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                tlModels = timeLineDAO.FindByProgramLine(programline, conn);
                // All time lines come from one query, and when not lazy each line costs one more
                // query for its parts. A null or empty result is returned as is.
                if (!lazy && tlModels != null && tlModels.Count > 0)
                {
                    foreach (TimeLineModel tlModel in tlModels)
                    {
                        tlModel.TimeParts.AddRange(timePartDAO.FindByTimeLine(tlModel.ID, conn));
                    }
                }
            }

            return tlModels;
        }

        /// <summary>
        /// 加载指定时间轴的所有时间段
        /// </summary>
        public List<TimePartModel> LoadAllTimePartByLine(string timelineId) { 
            List<TimePartModel> tpModels = new List<TimePartModel>();
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }

                // The DAO's list replaces the empty list created above, so the result is whatever
                // the DAO returns.
                tpModels =  timePartDAO.FindByTimeLine(timelineId, conn);                
            }
            return tpModels;
        }

        /// <summary>
        /// 创建节目单
        /// </summary>
        public void CreateProgramLine(ProgramModel model)
        {
            // The existing line is loaded first, and is deleted in the same transaction that
            // inserts its replacement. Time lines are
            // matched by element id and keep their loaded time parts, which AddProgramLine inserts
            // again under new ids. If the XML has no "timershaft" elements, no new line is
            // created.
            ProgramLineModel plModel = LoadByProgram(model.Id);

            XmlDocument xml = new XmlDocument();
            // Invalid XML throws here, before anything has been deleted.
            xml.LoadXml(model.Xml);

            // The XPath matches "element" nodes with type "timershaft" at any depth of the
            // document.
            XmlNodeList list = xml.SelectNodes("//element[@type='timershaft']");

            ProgramLineModel newLine = null;
            if (list.Count > 0)
            {
                newLine = new ProgramLineModel();
                // Defaults for a program without a line: every weekday in Weeks, and begin and end
                // time set to today's midnight. An existing line's begin and end times, Weeks,
                // devices and players replace these defaults.
                newLine.Weeks = "0,1,2,3,4,5,6";
                newLine.BeginTime = DateTime.Today;
                newLine.EndTime = DateTime.Today;
                newLine.ProgramId = model.Id;
                newLine.ProgramName = model.Name;
                if (plModel != null)
                {
                    newLine.BeginTime = plModel.BeginTime;
                    newLine.DeviceIds = plModel.DeviceIds;
                    newLine.EndTime = plModel.EndTime;
                    newLine.PlayerIds = plModel.PlayerIds;
                    newLine.Weeks = plModel.Weeks;
                }

                string name;
                TimeLineModel tlModel;
                foreach (XmlNode node in list)
                {
                    // Each matched element must carry id and name attributes; a missing one makes
                    // the indexer return null and .Value throw.
                    string id = node.Attributes["id"].Value;
                    name = node.Attributes["name"].Value;

                    tlModel = null;
                    if (plModel != null)
                    {
                        // A matched old time line is reused as the same object, so
                        // ReplaceProgramLine later overwrites its ID and PlineId. Old time lines
                        // whose element no longer appears in the XML are deleted and not added
                        // back.
                        tlModel = plModel.TimeLines.Find(s => s.EleId == id);
                    }

                    if (tlModel == null)
                    {
                        tlModel = new TimeLineModel();
                        tlModel.EleId = id;
                        tlModel.EleName = name;
                    }
                    tlModel.EleName = name;

                    newLine.TimeLines.Add(tlModel);
                }
            }
            // With no timershaft elements newLine is null, so the old tree is only deleted. With
            // no old line, only the new one is inserted.
            this.ReplaceProgramLine(plModel, newLine);
        }

        /// <summary>
        /// 在同一事务中删除旧节目单并添加新节目单
        /// </summary>
        private void ReplaceProgramLine(ProgramLineModel oldLine, ProgramLineModel newLine)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }
                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {
                    // The old tree is removed children-first, using the ids it was loaded with,
                    // before any insert in the same transaction.
                    if (oldLine != null)
                    {
                        foreach (TimeLineModel line in oldLine.TimeLines)
                        {
                            timePartDAO.DeleteByTimeLine(line.ID, conn);
                        }
                        timeLineDAO.DeleteByProgramLine(oldLine.ID, conn);
                        programLineDAO.Delete(oldLine, conn);
                    }
                    if (newLine != null)
                    {
                        // Inserts run parents first: the program line, then each time line with
                        // the new program line id, then each part with the new time line id.
                        string id = programLineDAO.Add(newLine, conn);
                        foreach (TimeLineModel line in newLine.TimeLines)
                        {
                            line.PlineId = id;
                            line.ID = timeLineDAO.Add(line, conn);
                            foreach (TimePartModel part in line.TimeParts)
                            {
                                part.LineId = line.ID;
                                timePartDAO.Add(part, conn);
                            }
                        }
                    }
                    // When both lines are null, the commit makes no changes.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// 添加节目单
        /// </summary>
        public string AddProgramLine(ProgramLineModel model)
        {
            string id = string.Empty;

            using (DbConnection conn = GetConnection())
            {
                if (conn.State != System.Data.ConnectionState.Open) { conn.Open(); }
                using (DbTransaction transaction = conn.BeginTransaction(System.Data.IsolationLevel.RepeatableRead))
                {

                    // The models are changed in place. Each time line gets the program line id and
                    // its own new ID, and each part gets the new time line id, so the caller's
                    // tree carries the stored ids afterwards.
                    id = programLineDAO.Add(model, conn);

                    string timeLineId;
                    //时间轴信息
                    foreach (TimeLineModel line in model.TimeLines)
                    {
                        line.PlineId = id;
                        timeLineId = timeLineDAO.Add(line, conn);
                        line.ID = timeLineId;
                        foreach (TimePartModel part in line.TimeParts)
                        {
                            part.LineId = line.ID;
                            timeLineId = timePartDAO.Add(part, conn);
                        }
                    }

                    transaction.Commit();
                    // Returns the new program line id; the ids of the time lines and parts are
                    // only written back into the models.
                    return id;
                }
            }
        }



    }
}
