/*
 * Maintains LED devices, each stored as a row plus a list of named attributes kept separately and
 * tied to it by LEDId. Readers load the device and then its attributes with FindAttrs. Writers add
 * or modify the row first and then add or update attributes inside one RepeatableRead transaction.
 * Register is the upsert a device uses to announce itself by DeviceId, and FindByNetWorkIP locates
 * a device by its "ip" and "communicatemode" attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.IDAO;
using System.Data.Common;
using System.Data;
using System.Web;

namespace RendaDex.Media.Service
{
    public class LEDService : BaseService
    {
        ILEDDAO ledDAO;

         public LEDService()
        {
            ledDAO = GetDAO("LEDDAO") as ILEDDAO;
        }

        /// <summary>
        /// Ids with no device are skipped, and each device found costs an extra FindAttrs query.
        /// </summary>
        public List<LEDModel> FindByIds(List<string> ids)
        {
            List<LEDModel> models = new List<LEDModel>();
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                LEDModel m;
                foreach (string id in ids)
                {
                    m = ledDAO.FindById(id, conn);
                    if (m != null)
                    {
                        m.Attributes = ledDAO.FindAttrs(m.Id, conn);
                        models.Add(m);
                    }
                }
                return models;
            }
        }

        public List<LEDModel> FindAllLedWithAttrs()
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // Attributes here come from the DAO's own FindAllLedWithAttrs, not from one
                // FindAttrs call per device.
                return ledDAO.FindAllLedWithAttrs(conn);
            }
        }

        public string Add(LEDModel model)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // model.Id is read only after ledDAO.Add. Each attribute gets it as LEDId
                    // before its insert, so the attributes point to the device they belong to.
                    ledDAO.Add(model, conn);
                    if (model.Attributes.Count > 0)
                    {
                        foreach (var item in model.Attributes)
                        {
                            item.LEDId = model.Id;
                            ledDAO.AddAttribute(item, conn);
                        }
                    }
                    trans.Commit();
                    return model.Id;
                }
            }
        }

        public List<LEDModel> FindByGroupId(string groupId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // Attributes are loaded after the group query, with one FindAttrs call for each
                // device.
                List<LEDModel> models = ledDAO.FindByGroupId(groupId, conn);
                foreach (LEDModel model in models)
                {
                    model.Attributes = ledDAO.FindAttrs(model.Id, conn);
                }
                return models;
            }
        }

        /// <summary>
        /// Each LED's group is set to groupId one at a time within the same transaction. An empty
        /// list commits nothing and returns true.
        /// </summary>
        public bool AllocationGroup(List<string> ledIds, string groupId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (var ledId in ledIds)
                    {
                        ledDAO.AllocationGroup(ledId, groupId, conn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        public bool Delete(List<string> ledIds)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    foreach (var ledId in ledIds)
                    {
                        // The device row is removed before its attributes, both under the same id.
                        ledDAO.DeleteLED(ledId, conn);
                        ledDAO.DeleteAttribute(ledId, conn);
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Updates the device row and merges attrs into its stored attributes. A name that already
        /// exists, compared case-insensitively, is updated; any other name is added. Stored
        /// attributes absent from attrs stay as they are. Items are passed on without setting Id or
        /// LEDId, unlike Register.
        /// </summary>
        public bool Modidfy(LEDModel led, List<LEDAttributeModel> attrs)
        {
            if (led == null)
            {
                throw new ArgumentNullException("led");
            }
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    ledDAO.Modify(led, conn);
                    if (attrs != null && attrs.Count > 0)
                    {
                        var ledId = led == null ? attrs[0].LEDId : led.Id;
                        LEDAttributeModel[] oldAttrs = ledDAO.FindAttrs(ledId, conn).ToArray();
                        foreach (var item in attrs)
                        {
                            // Stored "IP" and incoming "ip" match here, so ModifyAttribute is
                            // called.
                            bool b = Array.Exists(oldAttrs, a => a.Name.ToLower() == item.Name.ToLower());
                            if (b)
                            {
                                ledDAO.ModifyAttribute(item, conn);
                            }
                            else
                            {
                                ledDAO.AddAttribute(item, conn);
                            }
                        }
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns null when no device has deviceId; attributes are loaded only for a device that
        /// is found.
        /// </summary>
        public LEDModel FindByDeviceId(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                LEDModel model = ledDAO.FindByDeviceId(deviceId, conn);
                if (model != null)
                {
                    model.Attributes = ledDAO.FindAttrs(model.Id, conn);
                }
                return model;
            }
        }

        /// <summary>
        /// Inserts the device if its DeviceId is unknown and otherwise updates the stored one; it
        /// returns true or throws.
        /// </summary>
        public bool Register(LEDModel ledModel)
        {
            if (ledModel == null)
            {
                throw new ArgumentNullException("ledModel");
            }
            using (DbConnection conn = GetConnection())
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                using (DbTransaction trans = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                {
                    // Reading HttpContext.Current needs an active HTTP request; outside one it is
                    // null and this line throws.
                    string ip = HttpContext.Current.Request.UserHostAddress;
                    var led = ledDAO.FindByDeviceId(ledModel.DeviceId, conn);
                    var attrs = ledModel.Attributes;
                    if (led == null)
                    {
                        // A new device gets the current local time as its CreateTime, and its
                        // attributes point to the id set by Add.
                        ledModel.CreateTime = DateTime.Now;
                        ledDAO.Add(ledModel, conn);
                        if (attrs != null && attrs.Count > 0)
                        {
                            foreach (var item in attrs)
                            {
                                item.LEDId = ledModel.Id;
                                ledDAO.AddAttribute(item, conn);
                            }
                        }
                    }
                    else
                    {
                        // The stored Id, GroupId and CreateTime override the incoming ones, so
                        // re-registering keeps the device's group assignment and creation time.
                        ledModel.Id = led.Id;
                        ledModel.GroupId = led.GroupId;
                        ledModel.CreateTime = led.CreateTime;
                        ledDAO.Modify(ledModel, conn);
                        if (attrs != null && attrs.Count > 0)
                        {
                            LEDAttributeModel[] oldAttrs = ledDAO.FindAttrs(ledModel.Id, conn).ToArray();
                            foreach (var item in attrs)
                            {
                                item.LEDId = ledModel.Id;
                                // Names match case-sensitively here, unlike in Modidfy: stored
                                // "IP" and incoming "ip" do not match, so "ip" is added as a new
                                // attribute. On a match, the stored attribute's Id is copied onto
                                // the item before the update.
                                var old = Array.Find(oldAttrs, a => a.Name == item.Name);
                                if (old != null)
                                {
                                    item.Id = old.Id;
                                    ledDAO.ModifyAttribute(item, conn);
                                }
                                else
                                {
                                    ledDAO.AddAttribute(item, conn);
                                }
                            }
                        }
                    }
                    trans.Commit();
                    return true;
                }
            }
        }

        public LEDModel FindByNetWorkIP(string ip)
        {
            using(DbConnection conn = GetConnection())
            {
                if(conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // FindByIp gives a list of candidates, and each candidate's attributes are loaded
                // in turn. The first candidate whose "ip" attribute equals ip and whose
                // "communicatemode" is "network" is returned; otherwise the result is null.
                List<LEDModel> models = ledDAO.FindByIp(ip, conn);
                foreach (var model in models)
                {
                    model.Attributes = ledDAO.FindAttrs(model.Id, conn);
                    if (model.GetAttributeValueByName("ip") == ip && model.GetAttributeValueByName("communicatemode") == "network")
                    {
                        return model;
                    }
                }
                return null;
            }
        }
    }
}
