/*
 * Keeps RDA records, and their bindings to player devices, in two XML files beside the assembly.
 * Each call loads the full list, edits it in memory and writes it back through a temp file, with
 * lckObj serializing the writers of this instance. Reading the RDA file also takes lckObj, and
 * lock is reentrant on the same thread, so the writers can call it inside their own lock without
 * deadlocking. Reading the binding file takes no lock. Deleting RDA records leaves their bindings
 * in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;


namespace RendaDex.Media.Service
{
   public class RDAService:BaseService
    {
       /// <summary>
       /// Shared by the writers and by GetRDAs_fromFile, so an RDA read cannot overlap an RDA write
       /// made through this instance.
       /// </summary>
       object lckObj = new object();
        #region --解码卡文件地址

        /// <summary>
        /// 解码卡文件地址
        /// </summary>
        public string RDAPath
        {
            get
            {
                return Path.Combine(FileHelper.AssemblyFolder, "rda.cfg");
            }
        }

        /// <summary>
        /// 解码卡关联播放器文件地址
        /// </summary>
        public string RDAPlayerPath
        {
            get
            {
                return Path.Combine(FileHelper.AssemblyFolder, "rdaplayer.cfg");
            }

        }
        #endregion

        #region --读取/保存文件

        private List<RDAModel> GetRDAs_fromFile()
        {
            lock (lckObj)
            {
                // A missing file means no RDA records yet; the first Upload creates it.
                if (!File.Exists(this.RDAPath))
                {
                    return new List<RDAModel>();
                }
                return XmlHelper.FromFile<List<RDAModel>>(this.RDAPath);
            }
        }


        private List<RDAPlayerModel> GetRDAPlayers_fromFile()
        {

            // Unlike the RDA read, this read runs without lckObj, including when the public
            // lookups call it.
            if (!File.Exists(this.RDAPlayerPath))
            {
                return new List<RDAPlayerModel>();
            }
            return XmlHelper.FromFile<List<RDAPlayerModel>>(this.RDAPlayerPath);
        }

        private void SaveRDAs_toFile(List<RDAModel> objs)
        {
            // The whole list is written to a temporary file, which then takes the place of the old one.
            string tmpPath = this.RDAPath + ".tmp";
            // File.Replace requires an existing destination, so the first save moves the temp file
            // into place instead; the null argument means no backup is kept.
            FileHelper.DeleteFile(tmpPath);
            XmlHelper.ToFile(objs, tmpPath);
            if (File.Exists(this.RDAPath))
                File.Replace(tmpPath, this.RDAPath, null);
            else
                File.Move(tmpPath, this.RDAPath);
        }

        private void SaveRDAPlayers_toFile(List<RDAPlayerModel> objs)
        {
            // This is the same temp-then-swap write, applied to the binding file.
            string tmpPath = this.RDAPlayerPath + ".tmp";
            FileHelper.DeleteFile(tmpPath);
            XmlHelper.ToFile(objs, tmpPath);
            if (File.Exists(this.RDAPlayerPath))
                File.Replace(tmpPath, this.RDAPlayerPath, null);
            else
                File.Move(tmpPath, this.RDAPlayerPath);
        }

        #endregion
        #region -- 尝试获取指定ID的解码卡信息
        /// <summary>
        /// 尝试获取指定解码卡ID的解码卡信息
        /// </summary>
        /// <param name="rdaID"></param>
        /// <returns></returns>
        private RDAModel TryGetRDAByID_fromRDAs(string rdaID)
        {
            // Blank IDs return null before any file is read.
            if (string.IsNullOrEmpty(rdaID))
            {
                return null;
            }

            var rdas = this.GetRDAs_fromFile();
            RDAModel rdaModel = null;
            for (int i = 0; i < rdas.Count; i++)
            {
                // The match ignores case and takes the first hit, so a later duplicate is never
                // returned.
                if (rdas[i].ID.ToLower() == rdaID.ToLower())
                {
                    rdaModel = rdas[i];
                    break;
                }
            }
            return rdaModel;
        }

        private RDAPlayerModel TryGetRDAPlayerByID_fromRDAPlayers(string playerID)
        {
            if (string.IsNullOrEmpty(playerID))
                return null;

            var rdaPlayers = this.GetRDAPlayers_fromFile();
            RDAPlayerModel rdaPlayerModel = null;
            for (int i = 0; i < rdaPlayers.Count; i++)
            {
                // The player ID is matched against DeviceID, ignoring case.
                if (rdaPlayers[i].DeviceID.ToLower() == playerID.ToLower())
                {
                    rdaPlayerModel = rdaPlayers[i];
                    break;
                }
            }
            return rdaPlayerModel;
        }
        #endregion
        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="obj"></param>
        public void Upload(RDAModel obj)
        {
            lock (lckObj)
            {
                var objs = this.GetRDAs_fromFile();
                //修改< 删 和 增 >
                int i = 0;
                // Walks backward so RemoveAt does not skip entries. The exact ID match drops every
                // copy, and the updated record is appended at the end, so this also adds a record
                // that was not there before.
                for (i = objs.Count - 1; i >= 0; i--)
                {
                    if (objs[i].ID == obj.ID)
                    {
                        objs.RemoveAt(i);
                    }
                }
                objs.Add(obj);

                this.SaveRDAs_toFile(objs);
            }
        }

        /// <summary>
        /// 依据解码卡ID删除解码卡
        /// </summary>
        /// <param name="rdaIDs"></param>
        public void DeleteByRDAID(List<string> rdaIDs)
        {
            lock (lckObj)
            {
                var objs = this.GetRDAs_fromFile();
                // Contains matches exactly. Bindings that reference removed records stay in the
                // binding file, so ListRDAByPlayerID can later find a binding whose record is gone
                // and return null.
                for (int i = objs.Count - 1; i >= 0; i--)
                {
                    if (rdaIDs.Contains(objs[i].ID))
                    {
                        objs.RemoveAt(i);
                    }
                }

                this.SaveRDAs_toFile(objs);
            }
        }

        /// <summary>
        /// 依据播放器ID加载解码卡信息
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        public RDAModel ListRDAByPlayerID(string playerID)
        {
            // A miss has two outcomes: no binding returns a new empty RDAModel, while a binding
            // whose RDAID has no record returns null.
            var rdaPlayerModel = this.TryGetRDAPlayerByID_fromRDAPlayers(playerID);
            if (rdaPlayerModel != null)
            {
                var rdaModel = TryGetRDAByID_fromRDAs(rdaPlayerModel.RDAID);
                return rdaModel;
            }

            return new RDAModel();
        }

        /// <summary>
        /// 加载解码卡
        /// </summary>
        /// <returns></returns>
        public List<RDAModel> ListRDA()
        {
            return this.GetRDAs_fromFile();
        }

        /// <summary>
        /// 依据devideID获取解码卡播放器
        /// </summary>
        /// <param name="playerID"></param>
        /// <returns></returns>
        public RDAPlayerModel GetRDAPlayerByPlayerID(string playerID)
        {
            var rdaPlayerModel = this.TryGetRDAPlayerByID_fromRDAPlayers(playerID);
            // Never returns null: a blank ID or a missing binding yields a new, empty
            // RDAPlayerModel.
            if (rdaPlayerModel == null)
            {
                return new RDAPlayerModel();
            }
            return rdaPlayerModel;
        }

        /// <summary>
        /// 绑定
        /// </summary>
        /// <param name="model"></param>
        public void Binding(RDAPlayerModel model)
        {
            lock (this.lckObj)
            {
                var models = this.GetRDAPlayers_fromFile();
                //修改< 删 和 增 >
                int i = 0;
                // An exact, case-sensitive DeviceID match removes the old bindings for the device,
                // then the new binding is appended.
                for (i = models.Count - 1; i >= 0; i--)
                {
                    if (models[i].DeviceID == model.DeviceID)
                    {
                        models.RemoveAt(i);
                    }
                }
                models.Add(model);
                this.SaveRDAPlayers_toFile(models);
            }
        }

        /// <summary>
        /// 绑定
        /// </summary>
        /// <param name="models"></param>
        public void Binding(List<RDAPlayerModel> models)
        {
            lock (this.lckObj)
            {
                var exsitModels = this.GetRDAPlayers_fromFile();
                //修改< 删 和 增 >
                foreach (var model in models)
                {
                    // Each incoming DeviceID removes its existing bindings, ignoring case, before
                    // all incoming models are appended; duplicates within models are all kept.
                    for (int i = exsitModels.Count - 1; i >= 0; i--)
                    {
                        if (model.DeviceID.ToLower() == exsitModels[i].DeviceID.ToLower())
                        {
                            exsitModels.RemoveAt(i);
                        }
                    }
                }
                exsitModels.AddRange(models);
                this.SaveRDAPlayers_toFile(exsitModels);
            }
        }

        /// <summary>
        /// 解绑
        /// </summary>
        /// <param name="model"></param>
        public void UnBinding(RDAPlayerModel model)
        {
            lock (this.lckObj)
            {
                var models = this.GetRDAPlayers_fromFile();
                int i = 0;
                // Uses an exact DeviceID match; the file is saved even when nothing matched.
                for (i = models.Count - 1; i >= 0; i--)
                {
                    if (models[i].DeviceID == model.DeviceID)
                    {
                        models.RemoveAt(i);
                    }
                }
                this.SaveRDAPlayers_toFile(models);
            }
        }

        /// <summary>
        /// 解绑
        /// </summary>
        /// <param name="models"></param>
        public void UnBinding(List<RDAPlayerModel> models)
        {
            lock (this.lckObj)
            {
                var exsitModels = this.GetRDAPlayers_fromFile();

                foreach (var model in models)
                {
                    // Only DeviceID is compared, ignoring case; the other fields of the passed
                    // models play no part.
                    for (int i = exsitModels.Count - 1; i >= 0; i--)
                    {
                        if (model.DeviceID.ToLower() == exsitModels[i].DeviceID.ToLower())
                        {
                            exsitModels.RemoveAt(i);
                        }
                    }
                }

                this.SaveRDAPlayers_toFile(exsitModels);
            }
        }

        /// <summary>
        /// Removes every binding whose DeviceID equals one of the given player ids, ignoring case.
        /// An unknown id changes nothing, but the file is still rewritten.
        /// </summary>
        public void UnBinding(List<string> playerIds)
        {
            lock (this.lckObj)
            {
                var exsitModels = this.GetRDAPlayers_fromFile();

                foreach (var playerId in playerIds)
                {
                    for (int i = exsitModels.Count - 1; i >= 0; i--)
                    {
                        if (playerId.ToLower() == exsitModels[i].DeviceID.ToLower())
                            exsitModels.RemoveAt(i);
                    }
                }

                this.SaveRDAPlayers_toFile(exsitModels);
            }
        }
    }
}
