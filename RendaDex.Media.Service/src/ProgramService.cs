/*
 * Stores and reads media programs and program templates. Each one is split into a header row,
 * handled by one DAO, and an XML body, handled by a separate content DAO. Every public method
 * opens its own connection through the base service. Write paths wrap their header and body
 * changes in one RepeatableRead transaction and commit them together. Read paths load the headers
 * first and then attach each XML body with one query per row, and some methods let a flag skip
 * that step. Linked lookups also fetch the programs referenced inside a program's XML and merge
 * them into it, and a per-program lock password is stored through EncryptHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

using RendaDex.Media.DBDAO;
using RendaDex.Media.IDAO;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Constant;

using NLog;
using RendaDex.Media.CommonLibrary;

using RendaDex.Media.Serialization;


namespace RendaDex.Media.Service
{
    /// <summary>
    /// No connection or transaction lives beyond a single call. Methods that build on each other,
    /// such as AddOrUpdate calling FindByID and then Add or Modify, therefore run their steps in
    /// separate transactions.
    /// </summary>
    public class ProgramService : BaseService
    {
        #region Service
        /// <summary>
        /// There are two header/content DAO pairs, one for programs and one for templates. The
        /// program-line DAO is used only by ModifyProgramName.
        /// </summary>
        private IProgramDAO programDAO;
        private  IProgramLineDAO programLineDAO;
        private  IProgramContentDAO programContentDAO;
        private IProgramTemplateDAO programTemplateDAO;
        private IProgramTemplateContentDAO programTemplateContentDAO;

        public ProgramService()
        {
            // The direct cast throws InvalidCastException if GetDAO returns an object that does
            // not implement the interface, so a mismatched DAO name fails when the service is
            // constructed.
            programDAO = (IProgramDAO)GetDAO("ProgramDAO");
            programLineDAO = (IProgramLineDAO)GetDAO("ProgramLineDAO");
            programContentDAO = (IProgramContentDAO)GetDAO("ProgramContentDAO");
            programTemplateDAO = (IProgramTemplateDAO)GetDAO("ProgramTemplateDAO");
            programTemplateContentDAO = (IProgramTemplateContentDAO)GetDAO("ProgramTemplateContentDAO");
        }
        #endregion

        public String Add(ProgramModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                // The state check lets GetConnection return either an open or a closed connection.
                // The same guard appears at the start of every method here.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // If anything throws before Commit, the using block disposes the transaction
                // without committing it. The DAO calls receive only the connection.
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    IList<ProgramModel> list = programDAO.FindByName(model.Name, conn);

                    // A name that is already in use is cut to its first 10 characters and given a
                    // "." plus a fresh NewID value. For example, "MorningNewsLoop" (15 characters)
                    // becomes "MorningNew." followed by the new id, while a name of 10 characters
                    // or fewer keeps its full text before the suffix. The caller's model is
                    // renamed in place.
                    if (list != null && list.Count > 0)
                    {
                        if (model.Name.Length > 10)
                        {
                            model.Name = model.Name.Substring(0, 10);
                        }

                        model.Name = model.Name + "." + this.NewID();
                    }

                    // The id returned by the header insert keys the content row, so the header
                    // must be inserted before the XML body.
                    String programId = programDAO.Add(model, conn);
                    programContentDAO.Add(programId, model.Xml, conn);
                    trans.Commit();
                    return programId;
                }

            }
        }

        /// <summary>
        /// The DAO result is not inspected. The method returns true whenever no exception is
        /// thrown.
        /// </summary>
        public bool UpdateCategoryId(String id, String categoryId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    programDAO.UpdateCategoryId(id, categoryId, conn);
                    trans.Commit();
                    return true;
                }

            }
        }

        /// <summary>
        /// 从文件中导出的节目调用这个接口保存到数据库
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public String AddForSubServer(ProgramModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    IList<ProgramModel> list = programDAO.FindByName(model.Name, conn);

                    if (list != null && list.Count > 0)
                    {
                        if (model.Name.Length > 10)
                        {
                            model.Name = model.Name.Substring(0, 10);
                        }

                        model.Name = model.Name + "." + this.NewID();
                    }

                    // Follows the same steps and renaming rule as Add. Only the header insert
                    // differs: it goes through programDAO.AddForSubServer instead of
                    // programDAO.Add.
                    String programId = programDAO.AddForSubServer(model, conn);
                    programContentDAO.Add(programId, model.Xml, conn);
                    trans.Commit();
                    return programId;
                }

            }
        }



        /// <summary>
        /// A blank or whitespace Id, or an Id with no stored program, goes to Add, which may rename
        /// the model and returns the id the DAO produced. An Id that already exists goes to Modify
        /// and is returned unchanged. The existence check and the write use separate connections
        /// and transactions.
        /// </summary>
        public String AddOrUpdate(ProgramModel model)
        {
            String rtnValue = string.Empty;
            bool isAdd = true;
            if (!String.IsNullOrWhiteSpace(model.Id))
            {
                ProgramModel pm = this.FindByID(model.Id);
                isAdd = pm == null;
            }

            if (isAdd)
            {
                rtnValue = this.Add(model);
            }
            else
            {
                rtnValue = model.Id;
                this.Modify(model);
            }

            return rtnValue;
        }

        /// <summary>
        /// Mirrors Add for templates. The name clash is checked only against template names, and
        /// the header and XML go to the template DAOs, so a template may share a name with a
        /// program.
        /// </summary>
        public String AddTemplate(ProgramModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    IList<ProgramModel> list = programTemplateDAO.FindTemplateByName(model.Name, conn);

                    if (list != null && list.Count > 0)
                    {
                        if (model.Name.Length > 10)
                        {
                            model.Name = model.Name.Substring(0, 10);
                        }

                        model.Name = model.Name + "." + this.NewID();
                    }

                    String tempId = programTemplateDAO.AddTemplate(model, conn);
                    programTemplateContentDAO.Add(tempId, model.Xml, conn);
                    trans.Commit();
                    return tempId;
                }

            }
        }



        /// <summary>
        /// This is a read-only check, so no transaction is opened.
        /// </summary>
        public bool IsExist(String id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                return programDAO.IsExist(conn, id);
            }
        }

        /// <summary>
        /// Rewrites the header and replaces the XML body within one transaction. Returns true
        /// whenever no exception is thrown.
        /// </summary>
        public bool Modify(ProgramModel program)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    programDAO.Modify(program, conn);
                    // The body is replaced by a delete followed by an add, not updated in place. A
                    // program that had no content row therefore ends up with one after Modify.
                    programContentDAO.Delete(program.Id, conn);
                    programContentDAO.Add(program.Id, program.Xml, conn);
                    trans.Commit();
                    return true;
                }
                
            }
        }

        /// <summary>
        /// Updates the name both on the program row and through the program-line DAO, so the two
        /// are changed together in one transaction.
        /// </summary>
        public bool ModifyProgramName(String id, String name)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    programDAO.ModifyProgramName(id, name, conn);
                    programLineDAO.ModifyProgramName(id, name, conn);
                    trans.Commit();
                    return true;
                }

            }
        }

        public IList<ProgramModel> PageFind(int page, int start, int limit, string sort, string dir, out int totalCount)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // totalCount is read before the page is fetched and counts all programs, not just
                // the rows returned. Each row on the page then gets its XML through one extra
                // query.
                totalCount = programDAO.Count(conn);


                IList<ProgramModel> listProgram = programDAO.PageFind(start, limit, sort, dir, conn);

                foreach (ProgramModel program in listProgram)
                {
                    program.Xml = programContentDAO.Find(program.Id, conn);
                }
                return listProgram;
            }
        }



        /// <summary>
        /// Returns null when no header exists for the id. The XML lookup runs only for a program
        /// that was found.
        /// </summary>
        public ProgramModel FindByID(String id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                ProgramModel program = programDAO.FindById(id, conn);

                if (program != null)
                {
                    program.Xml = programContentDAO.Find(program.Id, conn);
                }

                return program;
            }
        }

        /// <summary>
        /// Returns headers only and leaves Xml as the DAO set it, unlike FindByID, which also loads
        /// the body.
        /// </summary>
        public List<ProgramModel> FindByCategpryID(String id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                List<ProgramModel> list = programDAO.FindByCategoryId(id, conn);
                return list;
            }
        }

        public ProgramModel FindTemplateByID(String id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // Loads the template header, then its body from the template content DAO, on the
                // same connection.
                ProgramModel program = programTemplateDAO.FindTemplateById(id, conn);
                program.Xml = programTemplateContentDAO.Find(program.Id, conn);
                return program;
            }
        }



        /// <summary>
        /// 根据ID得到联机节目的XML内容
        /// xml包含所有需要的内容
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ProgramModel FindByIDLinked(String id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                ProgramModel program = programDAO.FindById(id, conn);
                program.Xml = programContentDAO.Find(program.Id, conn);

                //遍历必备的所有节目内容
                List<String> listId = Media.Model.ProgramData.ProgramHelper.FindInnerProgramId(program);
                if (listId != null && listId.Count > 0)
                {
                    List<ProgramModel> children = new List<ProgramModel>();
                    foreach (String tmp in listId)
                    {
                        ProgramModel temp = programDAO.FindById(tmp, conn);

                        //假如节目源已经删除，以轮播模式播放时就会面临这种情况？
                        if (temp != null)
                        {
                            temp.Xml = programContentDAO.Find(temp.Id, conn);
                            children.Add(temp);
                        }
                    }
                    // CombineProgram receives the parent and only the referenced programs that
                    // were found. When the helper returns null or an empty list, it is not called,
                    // and the parent comes back with only its own XML.
                    Media.Model.ProgramData.ProgramHelper.CombineProgram(program, children);
                }
                return program;
            }
        }

        public ProgramModel FindTemplateByIDLinked(String id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Performs the same linking as FindByIDLinked, but both the parent and every
                // referenced id are resolved against templates rather than programs.
                ProgramModel program = programTemplateDAO.FindTemplateById(id, conn);
                program.Xml = programTemplateContentDAO.Find(program.Id, conn);

                //遍历必备的所有节目内容
                List<String> listId = Media.Model.ProgramData.ProgramHelper.FindInnerProgramId(program);
                if (listId != null && listId.Count > 0)
                {
                    List<ProgramModel> children = new List<ProgramModel>();
                    foreach (String tmp in listId)
                    {
                        ProgramModel temp = programTemplateDAO.FindTemplateById(tmp, conn);

                        //假如节目源已经删除，以轮播模式播放时就会面临这种情况？
                        if (temp != null)
                        {
                            temp.Xml = programTemplateContentDAO.Find(temp.Id, conn);
                            children.Add(temp);
                        }
                    }
                    Media.Model.ProgramData.ProgramHelper.CombineProgram(program, children);
                }
                return program;
            }
        }

        public IList<ProgramModel> FindByName(String name)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                IList<ProgramModel> listProgram = programDAO.FindByName(name, conn);

                // Every match returned by the DAO gets its XML attached with one query per row.
                foreach (ProgramModel program in listProgram)
                {
                    program.Xml = programContentDAO.Find(program.Id, conn);
                }
                return listProgram;
            }
        }

        public bool DeleteByIDSet(List<String> idSet)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // For each id, the content row is removed before the header. All ids share one
                    // transaction and are committed together. An empty set commits nothing and
                    // still returns true.
                    foreach (String id in idSet)
                    {
                        programContentDAO.Delete(id, conn);
                        programDAO.Delete(id, conn);
                    }

                    trans.Commit();
                    return true;
                }

                
            }

        }

        public bool DeleteProgramTemplateByIDSet(List<String> idSet)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Template deletes remove the header first and then the content, which is the
                    // reverse of the order in DeleteByIDSet.
                    foreach (String id in idSet)
                    {
                        programTemplateDAO.DeleteTemplate(id, conn);
                        programTemplateContentDAO.Delete(id,conn);
                    }
                    trans.Commit();
                    return true;
                }


            }
        }

        /// <summary>
        /// 当State为空时返回所有模板的集合
        /// </summary>
        /// <param name="state"></param>
        /// <param name="withProgramContent"></param>
        /// <returns>模板对象集合</returns>
        public IList<ProgramModel> FindTemplateByState(string state, bool withProgramContent)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                IList<ProgramModel> listTemplate = programTemplateDAO.FindTemplateByState(state, conn);

                // When withProgramContent is false, no body lookups run and Xml stays as the DAO
                // set it. This saves one query per template.
                if (withProgramContent)
                {
                    foreach (ProgramModel program in listTemplate)
                    {
                        program.Xml = programTemplateContentDAO.Find(program.Id, conn);
                    }
                }

                return listTemplate;
            }
        }

        public IList<ProgramModel> FindByState(string state, bool withProgramContent)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                IList<ProgramModel> listProgram = programDAO.FindByState(state, conn);

                // The flag works as in FindTemplateByState: when it is false, Xml is left as the
                // DAO set it.
                if (withProgramContent)
                {
                    foreach (ProgramModel program in listProgram)
                    {
                        program.Xml = programContentDAO.Find(program.Id, conn);
                    }
                }

                return listProgram;
            }
        }


        public IList<ProgramModel> FindByStateUserId(string state, string userId, bool withProgramContent)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Filters by state and a single user. The overload below passes a whole list of
                // user ids to the DAO in one call instead.
                IList<ProgramModel> listProgram = programDAO.FindByStateUserId(state, userId, conn);

                if (withProgramContent)
                {
                    foreach (ProgramModel program in listProgram)
                    {
                        program.Xml = programContentDAO.Find(program.Id, conn);
                    }
                }

                return listProgram;
            }
        }

        public IList<ProgramModel> FindByStateUserId(string state, List<string> userIds, bool withProgramContent)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Every program returned for the listed users gets its XML when the flag is set,
                // one query per row.
                IList<ProgramModel> listProgram = programDAO.FindByStateUserId(state, userIds, conn);

                if (withProgramContent)
                {
                    foreach (ProgramModel program in listProgram)
                    {
                        program.Xml = programContentDAO.Find(program.Id, conn);
                    }
                }

                return listProgram;
            }
        }

        public int GetCount()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // Uses the same unfiltered count that PageFind returns as its total.
                return programDAO.Count(conn);
            }
        }

        public bool ModifyProgramRemark(string id, string remark)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // There is no transaction here: the update is a single DAO call, and its bool
                // result is returned directly.
                return programDAO.ModifyProgramRemark(id,remark, conn);
            }
        }



        #region 节目锁相关


        public bool ModifyProgramLock(string id, string lockPassword)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // A blank or whitespace password is stored exactly as given, without encryption,
                // which clears or empties the lock. Any other value is stored in its EncryptHelper
                // form.
                if (!string.IsNullOrWhiteSpace(lockPassword))
                {
                    lockPassword = EncryptHelper.Encrypt(lockPassword);
                }

                return programDAO.ModifyProgramLock(id, lockPassword, conn);
            }
        }

        public bool ProgramLockIsOk(string id, string lockPassword)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // The stored key is decrypted only when it is not blank, since blank keys were
                // never encrypted.
                string lockKey = programDAO.GetProgramLockById(id,conn);
                if (!string.IsNullOrWhiteSpace(lockKey))
                {
                    lockKey = EncryptHelper.Decrypt(lockKey);
                }

                // The check uses C# string equality, which distinguishes null from an empty
                // string. With no key stored (null), only a null password matches. With an empty
                // key, only an empty password matches. A stored encrypted "abc" matches only
                // "abc".
                return lockPassword == lockKey;
            }
        }


        #endregion
    }
}
