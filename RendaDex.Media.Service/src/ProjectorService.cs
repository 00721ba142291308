/*
 * Keeps projectors, and their bindings to player devices, in two XML files beside the assembly
 * rather than in a database. Every operation reloads the whole list from disk, changes it in
 * memory and writes the whole list back, so nothing is cached between calls. Writers take lckObj,
 * which is an instance field, so writes are serialized only within one ProjectorService instance;
 * the public readers take no lock. A binding links a DeviceID to a ProjectorID, and
 * DeleteByProjectorID is the only path that edits both files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;


namespace RendaDex.Media.Service
{
   public class ProjectorService:BaseService
    {
        /// <summary>
        /// Guards each read-modify-write of either file, so two writes through this instance cannot
        /// interleave and drop each other's changes.
        /// </summary>
        object lckObj = new object();
        #region --投影机文件路径

        /// <summary>
        /// 投影机文件路径
        /// </summary>
        public string ProjectorPath
        {
            get
            {
                // Recomputed on each access; this file holds the serialized List<ProjectorModel>.
                return Path.Combine(FileHelper.AssemblyFolder, "projector.cfg");
            }
        }

        /// <summary>
        /// 投影机关联播放器文件路径
        /// </summary>
        public string ProjectorPlayerPath
        {
            get
            {
                // Holds the serialized List<ProjectorPlayerModel> that maps each DeviceID to a
                // ProjectorID.
                return Path.Combine(FileHelper.AssemblyFolder, "projectorplayer.cfg");
            }

        }

        #endregion

        #region 读取/保存文件

        private List<ProjectorModel> GetProjectors_fromFile()
        {
            // A missing file counts as no projectors, so the first Add starts from an empty list
            // and its save creates the file.
            if (!File.Exists(this.ProjectorPath))
            {
                return new List<ProjectorModel>();
            }
            return XmlHelper.FromFile<List<ProjectorModel>>(this.ProjectorPath);
        }


        private List<ProjectorPlayerModel> GetProjectorPlayers_fromFile()
        {

            // Same rule as the projector file: if the file is absent, there are no bindings yet.
            if (!File.Exists(this.ProjectorPlayerPath))
            {
                return new List<ProjectorPlayerModel>();
            }
            return XmlHelper.FromFile<List<ProjectorPlayerModel>>(this.ProjectorPlayerPath);
        }

        private void SaveProjectors_toFile(List<ProjectorModel> objs)
        {
            // The whole list is written to a temporary file, which then takes the old file's place.
            string tmpPath = this.ProjectorPath + ".tmp";
            // Clears the temp path first so the serializer writes a new file rather than meeting
            // an existing one.
            FileHelper.DeleteFile(tmpPath);
            XmlHelper.ToFile(objs, tmpPath);
            // File.Replace needs an existing destination, so the first save falls back to
            // File.Move; passing null as the backup path means no backup copy is kept.
            if (File.Exists(this.ProjectorPath))
                File.Replace(tmpPath, this.ProjectorPath, null);
            else
                File.Move(tmpPath, this.ProjectorPath);
        }

        private void SaveProjectorPlayers_toFile(List<ProjectorPlayerModel> objs)
        {
            // This is the same temp-then-swap write as SaveProjectors_toFile, applied to the
            // binding file.
            string tmpPath = this.ProjectorPlayerPath + ".tmp";
            FileHelper.DeleteFile(tmpPath);
            XmlHelper.ToFile(objs, tmpPath);
            if (File.Exists(this.ProjectorPlayerPath))
                File.Replace(tmpPath, this.ProjectorPlayerPath, null);
            else
                File.Move(tmpPath, this.ProjectorPlayerPath);
        }

        #endregion

        #region -- 尝试获取指定ID的投影机信息

        /// <summary>
        /// 尝试获取指定投影机ID的投影机信息
        /// </summary>
        /// <param name="ProjectorID"></param>
        /// <returns></returns>
        private ProjectorModel TryGetProjectorByID_fromProjectors(string ProjectorID)
        {
            // Null or empty IDs return null without reading the disk.
            if (string.IsNullOrEmpty(ProjectorID))
            {
                return null;
            }

            var Projectors = this.GetProjectors_fromFile();
            ProjectorModel obj = null;
            for (int i = 0; i < Projectors.Count; i++)
            {
                // Both sides are lowered, so the match ignores case. The first match wins, so a
                // later duplicate is never returned.
                if (Projectors[i].ID.ToLower() == ProjectorID.ToLower())
                {
                    obj = Projectors[i];
                    break;
                }
            }
            return obj;
        }

        private ProjectorPlayerModel TryGetProjectorPlayerByID_fromProjectorPlayers(string deviceID)
        {
            if (string.IsNullOrEmpty(deviceID))
                return null;

            var projectorPlayers = this.GetProjectorPlayers_fromFile();
            ProjectorPlayerModel obj = null;
            for (int i = 0; i < projectorPlayers.Count; i++)
            {
                // The DeviceID match ignores case, unlike the exact comparisons in the
                // single-model Binding and UnBinding.
                if (projectorPlayers[i].DeviceID.ToLower() == deviceID.ToLower())
                {
                    obj = projectorPlayers[i];
                    break;
                }
            }
            return obj;
        }
        #endregion

        /// <summary>
        /// 增加记录
        /// </summary>
        /// <param name="obj"></param>
        public void Add(ProjectorModel obj)
        {
            lock (lckObj)
            {
                // There is no duplicate check: adding an ID already in the file leaves two
                // entries, and the lookups return the earlier one.
                var objs = this.GetProjectors_fromFile();
                objs.Add(obj);

                this.SaveProjectors_toFile(objs);
            }
        }

        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="obj"></param>
        public void Upload(ProjectorModel obj)
        {
            lock (lckObj)
            {
                var objs = this.GetProjectors_fromFile();
                //修改< 删 和 增 >
                int i = 0;
                // Walks backward so RemoveAt does not shift entries still to be checked. The
                // exact, case-sensitive ID match removes every copy, and the new record is then
                // appended, so it moves to the end: [A, B, C] updated with B gives [A, C, B].
                for (i = objs.Count - 1; i >= 0; i--)
                {
                    if (objs[i].ID == obj.ID)
                    {
                        objs.RemoveAt(i);
                    }
                }
                objs.Add(obj);

                this.SaveProjectors_toFile(objs);
            }
        }

        /// <summary>
        /// 依据投影机ID删除投影机
        /// </summary>
        /// <param name="ProjectorIDs"></param>
        /// <param name="deviceList"></param>
        public void DeleteByProjectorID(List<string> ProjectorIDs, out List<string> deviceList)
        {
            // deviceList is always assigned, and stays empty when no binding pointed at the
            // removed projectors.
            deviceList = new List<string>();
            lock (lckObj)
            {
                var objs = this.GetProjectors_fromFile();
                for (int i = objs.Count - 1; i >= 0; i--)
                {
                    // List.Contains matches IDs exactly, so the case must agree with the stored
                    // value.
                    if (ProjectorIDs.Contains(objs[i].ID))
                    {
                        objs.RemoveAt(i);
                    }
                }

                this.SaveProjectors_toFile(objs);
            }
            // The second pass works on the binding file: it drops the bindings of the removed
            // projectors and collects their DeviceIDs. Because it walks backward, the IDs come out
            // in reverse file order. For example, bindings d1→P, d2→Q, d3→P with ProjectorIDs [P]
            // give deviceList [d3, d1] and leave d2→Q.
            lock (lckObj)
            {
                var objs = this.GetProjectorPlayers_fromFile();
                for (int i = objs.Count - 1; i >= 0; i--)
                {
                    if (ProjectorIDs.Contains(objs[i].ProjectorID))
                    {
                        deviceList.Add(objs[i].DeviceID);
                        objs.RemoveAt(i);
                    }
                }
                this.SaveProjectorPlayers_toFile(objs);
            }
        }

        /// <summary>
        /// 加载投影机信息(投影机ID)
        /// </summary>
        /// <param name="projectorID"></param>
        /// <returns></returns>
        public ProjectorModel GetProjectorByProjectorID(string projectorID)
        {
            // Uses the same case-insensitive first-match lookup as
            // TryGetProjectorByID_fromProjectors, exposed publicly and without a lock.
            if (string.IsNullOrEmpty(projectorID))
            {
                return null;
            }

            var projectors = this.GetProjectors_fromFile();
            ProjectorModel projectorModel = null;
            for (int i = 0; i < projectors.Count; i++)
            {
                if (projectors[i].ID.ToLower() == projectorID.ToLower())
                {
                    projectorModel = projectors[i];
                    break;
                }
            }
            return projectorModel;
        }

        /// <summary>
        /// 依据播放器ID加载投影机信息
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public ProjectorModel ListProjectorByDeviceID(string deviceID)
        {
            // Takes two file reads: the binding gives a ProjectorID, which is then looked up in
            // the projector file. The result is null if either step finds nothing.
            var projectorPlayerModel = TryGetProjectorPlayerByID_fromProjectorPlayers(deviceID);
            if (projectorPlayerModel != null)
            {
                var projectorModel = TryGetProjectorByID_fromProjectors(projectorPlayerModel.ProjectorID);
                return projectorModel;
            }

            return null;
        }


        /// <summary>
        /// 加载投影机
        /// </summary>
        /// <returns></returns>
        public List<ProjectorModel> ListProjector()
        {
            // Returns a freshly loaded list, so a caller can change it without touching the file.
            return this.GetProjectors_fromFile();
        }

        /// <summary>
        /// 依据devideID获取投影机播放器
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public ProjectorPlayerModel GetProjectorPlayerByDeviceID(string deviceID)
        {
            // A null from the lookup, whether from a blank ID or no binding, is passed back as it
            // is.
            var projectorPlayerModel = this.TryGetProjectorPlayerByID_fromProjectorPlayers(deviceID);
            if (projectorPlayerModel == null)
            {
                return null;
            }
            return projectorPlayerModel;
        }

        /// <summary>
        /// 绑定
        /// </summary>
        /// <param name="model"></param>
        public void Binding(ProjectorPlayerModel model)
        {
            lock (this.lckObj)
            {
                var models = this.GetProjectorPlayers_fromFile();
                //修改< 删 和 增 >
                int i = 0;
                // Removes every binding whose DeviceID matches exactly, case included, then
                // appends the new one, so exactly matching duplicates collapse to one entry.
                for (i = models.Count - 1; i >= 0; i--)
                {
                    if (models[i].DeviceID == model.DeviceID)
                    {
                        models.RemoveAt(i);
                    }
                }
                models.Add(model);
                this.SaveProjectorPlayers_toFile(models);
            }
        }

        /// <summary>
        /// 绑定
        /// </summary>
        /// <param name="models"></param>
        public void Binding(List<ProjectorPlayerModel> models)
        {
            lock (this.lckObj)
            {
                var exsitModels = this.GetProjectorPlayers_fromFile();
                //修改< 删 和 增 >
                foreach (var model in models)
                {
                    // Existing bindings for every incoming DeviceID are removed, ignoring case,
                    // before all incoming models are appended. Duplicates inside models are not
                    // merged: passing X and x appends both.
                    for (int i = exsitModels.Count - 1; i >= 0; i--)
                    {
                        if (model.DeviceID.ToLower() == exsitModels[i].DeviceID.ToLower())
                        {
                            exsitModels.RemoveAt(i);
                        }
                    }
                }
                exsitModels.AddRange(models);
                this.SaveProjectorPlayers_toFile(exsitModels);
            }
        }


        /// <summary>
        /// 解绑
        /// </summary>
        /// <param name="model"></param>
        public void UnBinding(ProjectorPlayerModel model)
        {
            lock (this.lckObj)
            {
                var models = this.GetProjectorPlayers_fromFile();
                int i = 0;
                // Uses an exact DeviceID match; the file is rewritten even when nothing was
                // removed.
                for (i = models.Count - 1; i >= 0; i--)
                {
                    if (models[i].DeviceID == model.DeviceID)
                    {
                        models.RemoveAt(i);
                    }
                }
                this.SaveProjectorPlayers_toFile(models);
            }
        }

        /// <summary>
        /// 解绑
        /// </summary>
        /// <param name="models"></param>
        public void UnBinding(List<ProjectorPlayerModel> models)
        {
            lock (this.lckObj)
            {
                var exsitModels = this.GetProjectorPlayers_fromFile();

                foreach (var model in models)
                {
                    // Only DeviceID is compared, ignoring case; the other fields of the passed
                    // models are not checked.
                    for (int i = exsitModels.Count - 1; i >= 0; i--)
                    {
                        if (model.DeviceID.ToLower() == exsitModels[i].DeviceID.ToLower())
                        {
                            exsitModels.RemoveAt(i);
                        }
                    }
                }

                this.SaveProjectorPlayers_toFile(exsitModels);
            }
        }

        /// <summary>
        /// 解绑
        /// </summary>
        /// <param name="deviceIds">设备ID集合</param>
        public void UnBinding(List<string> deviceIds)
        {
            lock (this.lckObj)
            {
                List<ProjectorPlayerModel> exsitModels = this.GetProjectorPlayers_fromFile();

                foreach (var deviceId in deviceIds)
                {
                    // Each id removes every binding whose DeviceID equals it, ignoring case; an
                    // unknown id removes nothing.
                    for (int i = exsitModels.Count- 1; i >=0; i--)
                    {
                        if (deviceId.ToLower() == exsitModels[i].DeviceID.ToLower())     
                            exsitModels.RemoveAt(i);
                        }
                }

                this.SaveProjectorPlayers_toFile(exsitModels);
            }
        }
    }
}
