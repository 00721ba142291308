/*
 * Accepts player file uploads, copies each posted file into memory and queues the batch for one
 * background worker, so the reply, always true, never waits for the save. Process builds a
 * SaveBatItem and passes it to StartSaveItemThread, which enqueues it in the static SaveItems
 * queue and starts a worker only if none is running. The worker, CB_ClearItems, drains the queue
 * one batch at a time through SaveBat. SaveBat forwards each file to the log engine when enabled,
 * then to the log or face service chosen by the upload type. IsRunning and the queue change only
 * under the lock on SaveItems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using RendaDex.Platform.Web.BehindCode.Service;
using System.Threading;
using RendaDex.Media.Service;
using RendaDex.Media.Model;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;
using LogEngineAPI;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
    /// <summary>
    /// 用于播放器上传文件
    /// </summary>
    public class PlayerUploadFileResponder : BaseResponder, IResponder
    {
        #region IResponder 成员
        /// <summary>
        /// Current worker thread. It is replaced each time a new worker starts and is aborted by
        /// StopRenditionThread.
        /// </summary>
        private static Thread SaveItemThread;
        /// <summary>
        /// True while a worker owns the queue. It is read and written under the SaveItems lock, so
        /// at most one worker drains the queue at a time.
        /// </summary>
        private static bool IsRunning = false;
        /// <summary>
        /// Pending batches shared by all requests. The queue object also serves as the lock that
        /// guards IsRunning.
        /// </summary>
        private static Queue<SaveBatItem> SaveItems = new Queue<SaveBatItem>();

        public string ID
        {
            get
            {
                return "playerUploadFile";
            }
        }

        //http://localhost:14150/hwg.ilive.aspx?responder=playerUploadFile&type=statistic&deviceId=dev-0300000
        public void Process()
        {
            var request = System.Web.HttpContext.Current.Request;
            var rsp = System.Web.HttpContext.Current.Response;
            // Lower-case names of the upload types this handler accepts. Any other type is
            // answered with true and nothing is saved.
            var uploadTypes = new List<string>() { 
                    UploadType.Statistic.ToString().ToLower(),
                    UploadType.InteractionInfo.ToString().ToLower(),
                    UploadType.RunApk.ToString().ToLower(),
                    UploadType.Debug.ToString().ToLower(),
                    UploadType.Error.ToString().ToLower()
                ,UploadType.Model.ToString().ToLower()
                ,UploadType.Monitor.ToString().ToLower()
                ,UploadType.Face.ToString().ToLower()
                ,UploadType.FacePicture.ToString().ToLower()};
            var type = request.Params.Get("type");
            var deviceId = request.Params.Get("deviceId");
            var messageId = request.Params.Get("messageId");
            var logDate = request.Params.Get("logDate");
            // Requests missing type or deviceId are still answered with true, so the player treats
            // them as delivered.
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(deviceId))
            {
                rsp.Write(true);
            }
            else
            {
                // With a limit of 100 and 100 batches already waiting, 100 + 1 > 100, so the
                // upload is dropped while the reply is still true.
                if (SaveItems.Count + 1 > WebConfiguration.UploadlogFileMaxCount)//限制不拿说走
                {
                    rsp.Write(true);
                    return;
                }
                // Trimming before the lower-case comparison lets " Statistic " match "statistic".
                // The batch keeps the trimmed type in its original case, and SaveBat lower-cases
                // it again.
                type = type.Trim();
                if (uploadTypes.Contains(type.ToLower()))
                {
                    List<string> postFilePathes = new List<string>();   //postFile 存没有使用的文件
                    Dictionary<string, MemoryStream> postFiles = new Dictionary<string, MemoryStream>();

                    // Each file is copied into its own MemoryStream, so the batch no longer reads
                    // from the request when the worker handles it after the response has gone out.
                    for (int i = 0; i < request.Files.Count; i++)
                    {
                        string key = request.Files[i].FileName;
                        // Files are keyed by the client's file name. A second file with the same
                        // name is skipped, so only the first one is saved.
                        if (!postFiles.ContainsKey(key))
                        {
                            HttpPostedFile uploadFile = request.Files[i];
                            byte[] uploadFile_bytes = new byte[uploadFile.ContentLength];
                            uploadFile.InputStream.Read(uploadFile_bytes, 0, uploadFile_bytes.Length);
                            MemoryStream ms = new MemoryStream();
                            ms.Write(uploadFile_bytes, 0, uploadFile_bytes.Length);
                            ms.Flush();
                            postFiles.Add(key, ms);
                        }
                    }
                    // Queues the batch and replies at once. Saving happens later on the worker
                    // thread, so the true reply does not mean the data was stored.
                    StartSaveItemThread(new SaveBatItem(type, postFiles, deviceId, messageId, logDate));
                    rsp.Write(true);
                }
                else
                    rsp.Write(true);
            }
        }

        /// <summary>
        /// Returns at once when no worker is running. Otherwise it aborts the worker and waits for
        /// it to end. The worker's finally block then clears IsRunning, so the next upload starts a
        /// fresh worker.
        /// </summary>
        public static void StopRenditionThread()
        {
            try
            {
                lock (SaveItems)
                {
                    if (!IsRunning)
                        return;
                }
                SaveItemThread.Abort();
                SaveItemThread.Join();
            }
            catch (ThreadAbortException)
            { }
            catch (Exception exc)
            {
                nlog.Error(exc);
            }
        }

        /// <summary>
        /// Enqueueing and the IsRunning check happen inside one lock. Either the running worker
        /// will still dequeue the item, or this call claims IsRunning and starts the worker, so two
        /// callers never both start one.
        /// </summary>
        private static void StartSaveItemThread(SaveBatItem item)
        {
            lock (SaveItems)
            {
                SaveItems.Enqueue(item);
                if (IsRunning) return;//已经有线程在运行了  只需要把 item放到队列里面去就可以了
                IsRunning = true;
            }
            // The thread is created outside the lock. IsRunning is already true, so concurrent
            // callers only enqueue in the meantime. The thread-start argument is never read by
            // CB_ClearItems.
            SaveItemThread = new Thread(new ParameterizedThreadStart(CB_ClearItems));
            SaveItemThread.SetApartmentState(ApartmentState.STA);
            SaveItemThread.Start();
        }

        /// <summary>
        /// Worker loop: it takes one batch at a time under the lock and runs SaveBat outside it, so
        /// requests can keep enqueueing while a save is in progress.
        /// </summary>
        private static void CB_ClearItems(object args)
        {
            bool idle = false;
            try
            {
                while (true)
                {
                    nlog.Info("start=>>>>>>>>saveItems.Count=" + SaveItems.Count.ToString());
                    SaveBatItem saveItem = null;
                    lock (SaveItems)
                    {
                        // IsRunning is cleared in the same lock that found the queue empty. Any
                        // item enqueued after that point therefore starts a new worker instead of
                        // waiting in a queue nobody drains.
                        if (SaveItems.Count > 0)
                        {
                            saveItem = SaveItems.Dequeue();
                        }
                        else
                        {
                            IsRunning = false;
                            // Tells the finally block that IsRunning was already cleared here.
                            idle = true;
                        }
                    }
                    if (saveItem == null)
                        break;//没事做了

                    // A failure in one batch is logged, and the loop moves on to the next batch.
                    try
                    {
                        saveItem.SaveBat();
                    }
                    catch (ThreadAbortException)
                    { }
                    catch (Exception exc)
                    {
                        nlog.Error(exc);
                    }
                    finally
                    {

                    }
                }
            }
            catch (ThreadAbortException)
            { }
            catch (Exception exc)
            {
                nlog.Error(exc);
            }
            finally
            {
                // idle is false only when the loop was left by an exception or an abort. Clearing
                // IsRunning then lets the next upload start a new worker.
                if (!idle)
                    lock (SaveItems)
                        IsRunning = false;
            }
        }


        #endregion
    }
    /// <summary>
    /// One queued upload. It holds the request parameters plus either file paths to delete
    /// afterwards or in-memory file contents; SaveBat consumes these and Clear releases them.
    /// </summary>
    public class SaveBatItem
    {
        public static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Batch built from files already on disk. PostFiles_ms starts empty, so SaveBat uploads
        /// nothing and Clear only deletes the listed files.
        /// </summary>
        public SaveBatItem(string type, List<string> filePathes, string deviceId)
        {
            this.ClientType = type;
            this.PostFiles_files = filePathes;
            this.PostFiles_ms = new Dictionary<string, MemoryStream>();
            this.DeviceId = deviceId;
        }
        /// <summary>
        /// Batch built from in-memory files, as Process builds it. The path list is empty, so Clear
        /// deletes no files.
        /// </summary>
        public SaveBatItem(string type, Dictionary<string, MemoryStream> postFiles, string deviceId, string msgId, string logDate)
        {
            this.ClientType = type;
            this.PostFiles_files = new List<string>();
            this.PostFiles_ms = postFiles;
            this.DeviceId = deviceId;
            this.MessageId = msgId;
            this.LogDate = logDate;
        }
        public string ClientType
        {
            get;
            set;
        }
        public List<string> PostFiles_files
        {
            get;
            set;
        }
        public string DeviceId
        {
            get;
            set;
        }
        /// <summary>
        /// Passed on only for facepicture batches, to UploadFacePicture.
        /// </summary>
        public string LogDate //那天的数据
        {
            get;
            set;
        }
        /// <summary>
        /// Resolved from ServiceManager on every access rather than cached; faceLogsService works
        /// the same way.
        /// </summary>
        public LogsService service
        {
            get
            {
                return ServiceManager.GetByType(typeof(LogsService)) as LogsService;
            }
        }
        public FaceLogService faceLogsService
        {
            get
            {
                return ServiceManager.GetByType(typeof(FaceLogService)) as FaceLogService;
            }
        }
        public Dictionary<string, MemoryStream> PostFiles_ms
        {
            get;
            set;
        }
        public string MessageId
        {
            get;
            set;
        }
        /// <summary>
        /// Handles every in-memory file in turn: an optional raw forward to the log engine, then a
        /// UTF-8 decode and a dispatch by ClientType. The finally block always runs Clear, even if
        /// a service call throws, so the streams are closed.
        /// </summary>
        public void SaveBat()
        {
            try
            {
                bool isEngine = false;
                foreach (var item in PostFiles_ms)
                {
                    // Category for the log engine: only face and facepicture keep their own type.
                    // Every other client type, including unknown ones, is sent as Statistic.
                    UploadType logType = UploadType.Statistic;
                    switch (ClientType.ToLower())
                    {
                        case "statistic":
                            logType = UploadType.Statistic;
                            break;
                        case "interactioninfo":
                        case "runapk":
                            logType = UploadType.Statistic;

                            break;
                        case "debug":
                            logType = UploadType.Statistic;
                            break;
                        case "error":
                            logType = UploadType.Statistic;
                            break;
                        case "face":
                            logType = UploadType.Face;
                            break;
                        case "facepicture":
                            logType = UploadType.FacePicture;
                            break;
                        default:
                            logType = UploadType.Statistic;
                            break;
                    }
                    // A new log engine client is taken and disposed for every file. It receives
                    // the raw bytes before any text decoding.
                    if (WebConfiguration.LogEngineCanUse)
                    { //上LogEngine
                        using (var logEngine = WebConfiguration.LogEngine)
                        {
                            nlog.Info("{0}==>Time=>{1}", WebConfiguration.LogEngineUrl, logEngine.Client.ServerTime());
                            logEngine.Client.SaveLog_MemoryStream(logType, DeviceId, item.Value.ToArray());
                        }
                    }
                    // The file content is read as UTF-8 text and split into lines for the
                    // line-based service calls.
                    string str = System.Text.Encoding.UTF8.GetString(item.Value.ToArray());

                    switch (ClientType.ToLower())
                    {
                        case "statistic":
                            isEngine = service.UploadStatistic(DeviceId, str.ToLines());
                            break;
                        case "interactioninfo":
                        case "runapk":
                            isEngine = service.UploadAction(DeviceId, ClientType.ToLower(), str.ToLines());
                            break;
                        case "debug":
                            isEngine = service.UploadDebug(DeviceId, item.Key, str.ToLines());
                            break;
                        case "error":
                            isEngine = service.UploadError(DeviceId, item.Key, str.ToLines());
                            break;
                        case "face":
                            isEngine = faceLogsService.UploadFace(DeviceId, str.ToLines());
                            break;
                        case "facepicture":
                            // facepicture passes the whole dictionary in a single call. Running it
                            // only for the first key keeps a batch of three pictures from being
                            // uploaded three times.
                            if (PostFiles_ms.Count > 0 && item.Key == PostFiles_ms.Keys.First())
                            {
                                isEngine = faceLogsService.UploadFacePicture(DeviceId, LogDate, PostFiles_ms);
                            }
                            break;
                        default:
                            // Types without a case of their own, such as model and monitor, go to
                            // UploadModel with their lower-case type name.
                            isEngine = service.UploadModel(DeviceId, ClientType.ToLower(), str.ToLines());
                            break;
                    }
                }
            }
            finally
            {
                Clear();
            }
        }
        /// <summary>
        /// Releases everything the batch holds: it deletes the listed files and closes the memory
        /// streams. SaveBat's finally block calls it after every batch.
        /// </summary>
        private void Clear()
        {
            foreach (string fileName in this.PostFiles_files)
            {
                FileHelper.DeleteFile(fileName);
            }

            foreach (var item in PostFiles_ms)
            {
                item.Value.Close();
                item.Value.Dispose();
            }
        }

    }

}
