/*
 * Manages LED programs, each stored as a program row plus a separate content record that holds its
 * Xml. Every method opens its own connection. Writes run inside a RepeatableRead transaction that
 * is committed only after all DAO calls finish, so an exception skips Commit. The content record
 * is always written, replaced or removed together with its program row, and is keyed by the
 * program's id.
 */
using System;
using System.Collections.Generic;
using RendaDex.Media.IDAO;
using System.Data;
using System.Data.Common;
using BaseDAO = RendaDex.Media.DBDAO.BaseDAO;
using RendaDex.Media.Model.DB;
using System.Xml;
using NLog;
using System.Collections;

namespace RendaDex.Media.Service
{
    public class LEDProgramService : BaseService
    {
        private ILEDProgramDAO ledProgramDAO;

        public LEDProgramService()
        {
            // `as` yields null if the object from GetDAO does not implement ILEDProgramDAO, and
            // the methods below then fail on first use.
            ledProgramDAO = GetDAO("LEDProgramDAO") as ILEDProgramDAO;
        }

        public string Add(LEDProgramModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // A name that is already taken is cut to its first 10 characters and given a
                    // "." and a NewID value as a suffix, so "MorningShowLoop" becomes
                    // "MorningSho." followed by the new id. The check runs once, and the altered
                    // name is not checked again.
                    IList<LEDProgramModel> exists = ledProgramDAO.FindByName(model.Name, conn);
                    if (exists != null && exists.Count > 0)
                    {
                        if (model.Name.Length > 10)
                        {
                            model.Name = model.Name.Substring(0, 10);
                        }
                        model.Name += "." + NewID();
                    }

                    string id = ledProgramDAO.Add(model, conn);
                    // The content is stored under the id returned by the insert, so this call must
                    // follow Add.
                    ledProgramDAO.AddProgramContent(id, model.Xml, conn);
                    trans.Commit();
                    return id;
                }
            }
        }

        public IList<LEDProgramModel> FindAll(bool withProgramContent)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                IList<LEDProgramModel> models =  ledProgramDAO.FindAll(conn);
                // Each program costs one more query to load its Xml, so passing false keeps the
                // listing to a single DAO call.
                if (withProgramContent)
                {
                    foreach (var m in models)
                    {
                        m.Xml = ledProgramDAO.FindProgramContent(m.Id, conn);
                    }
                }
                return models;
            }
        }

        public LEDProgramModel FindById(string id)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                LEDProgramModel model = ledProgramDAO.FindById(id, conn);
                model.Xml = ledProgramDAO.FindProgramContent(id, conn);
                return model;
            }
        }

        /// <summary>
        /// Results follow the order of ids, and a repeated id yields the model twice.
        /// </summary>
        public List<LEDProgramModel> FindById(List<string> ids, bool withProgramContent)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                List<LEDProgramModel> models = new List<LEDProgramModel>();
                LEDProgramModel model;
                foreach (var item in ids)
                {
                    model = ledProgramDAO.FindById(item, conn);
                    if (withProgramContent)
                    {
                        model.Xml = ledProgramDAO.FindProgramContent(item, conn);
                    }
                    models.Add(model);
                }
                return models;
            }
        }

        public bool Modify(LEDProgramModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // The old content is deleted before the new one is added, so a program keeps a
                    // single content record. model.Id must already name an existing program.
                    ledProgramDAO.Modify(model, conn);
                    ledProgramDAO.DeleteProgramContent(model.Id, conn);
                    ledProgramDAO.AddProgramContent(model.Id, model.Xml, conn);
                    trans.Commit();

                    // The method returns true on every path that finishes; failures surface as
                    // exceptions.
                    return true;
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
                    foreach (var id in ids)
                    {
                        // For each id the content record is removed first, then the program row.
                        ledProgramDAO.DeleteProgramContent(id, conn);
                        ledProgramDAO.Delete(id, conn);
                    }
                    trans.Commit();

                    return true;
                }
            }
        }
    }
}
