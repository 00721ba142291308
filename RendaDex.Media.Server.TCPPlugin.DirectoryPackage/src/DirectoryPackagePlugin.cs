/*
 * Serves packaging requests that arrive on a TCP socket. Do unpacks a task, changes the shared
 * static task list under a lock and replies at once. Package runs on a background thread and
 * writes progress into the same task object that ListTask later returns. Tasks are kept only in
 * memory. A task leaves the list only through DeleteTask or a NewTask with the same Id, never just
 * because it finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

using RendaDex.Media.Localization;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.TCPPlugin.Base;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.Server.TCPPlugin.DirectoryPackage
{
    /// <summary>
    /// 目录打包任务 (1001, answered 1002): NewTask packs each source file (a path under RootPath)
    /// under the name at the same place in DestFileList into the zip TargetFile + ".zip", in the
    /// background (State 0 running, 1 done, 2 failed; Percent, ElapsedTime and RemainTime in ms);
    /// DeleteTask drops the task with Id and its package; ListTask lists the tasks of the user in
    /// Id (all for an empty Id). A body that is no task, or an unknown Id to delete, gets 3.
    /// </summary>
    public class DirectoryPackagePlugin : TCPPluginBase
    {
        /// <summary>
        /// Shared by all plugin instances and by the Package threads; every access in Do holds its
        /// lock.
        /// </summary>
        private static readonly List<DirectoryPackageTaskModel> tasks = new List<DirectoryPackageTaskModel>();

        public override string Caption
        {
            get { return LocalizationManager.Get("PluginDirectoryPackageCaption"); }
        }

        public override string Name
        {
            get { return "DirectoryPackage"; }
        }

        public override int Type
        {
            get { return 1001; }
        }

        public override string MessageName
        {
            get { return "DirectoryPackage"; }
        }

        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                DirectoryPackageTaskModel task = MessageHelper.Unpack<DirectoryPackageTaskModel>(data);
                // Starts as the error reply 3, so a null task or a DeleteTask with an unknown Id
                // falls through to it.
                byte[] reply = MessageHelper.Pack(3);
                if (task != null)
                {
                    Output(accept.RemoteEndPoint + " " + task.Type + " " + task.Id);
                    lock (tasks)
                    {
                        switch (task.Type)
                        {
                            case DirectoryPackageTaskModel.TaskType.NewTask:
                                // An empty Id gets a new GUID, and any earlier task with the same
                                // Id is removed from the list without deleting its zip.
                                if (string.IsNullOrEmpty(task.Id)) task.Id = Guid.NewGuid().ToString("D");
                                tasks.RemoveAll(t => t.Id == task.Id);
                                task.TargetFile += ".zip";
                                tasks.Add(task);
                                // The reply goes out before packing starts, so the client sees
                                // progress only through ListTask.
                                new Thread(() => Package(task)) { IsBackground = true }.Start();
                                reply = MessageHelper.Pack(1002);
                                break;
                            case DirectoryPackageTaskModel.TaskType.DeleteTask:
                                DirectoryPackageTaskModel found = tasks.FirstOrDefault(t => t.Id == task.Id);
                                if (found != null)
                                {
                                    tasks.Remove(found);
                                    // A task that is still running (State 0) keeps its file,
                                    // because Package may still be writing it. Its thread keeps
                                    // running after the entry is gone.
                                    if (found.State != 0 && File.Exists(found.TargetFile)) File.Delete(found.TargetFile);
                                    reply = MessageHelper.Pack(1002);
                                }
                                break;
                            case DirectoryPackageTaskModel.TaskType.ListTask:
                                // Here Id acts as a user filter: an empty Id lists every task,
                                // otherwise only tasks whose UserId equals it are listed.
                                reply = MessageHelper.Pack(1002, tasks.Where(t => string.IsNullOrEmpty(task.Id) || t.UserId == task.Id).ToList());
                                break;
                        }
                    }
                }
                TCPSafeOperator.Send(accept, reply);
            }
            catch (Exception ex)
            {
                TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                Output(ex.Message);
            }
        }

        private void Package(DirectoryPackageTaskModel task)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                // Creates the target folder first. ZipArchiveMode.Create then creates a new file
                // and throws if one already exists, so a repeated target ends the task with State
                // 2.
                Directory.CreateDirectory(Path.GetDirectoryName(task.TargetFile));
                using (ZipArchive zip = ZipFile.Open(task.TargetFile, ZipArchiveMode.Create))
                {
                    // With an empty SourceFileList the loop never runs, so there is no division by
                    // zero, and an empty zip is written with State 1.
                    int count = task.SourceFileList.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // Backslashes become slashes and leading slashes are removed so that
                        // Path.Combine keeps RootPath. A rooted second part would replace the root
                        // instead of being appended to it.
                        string source = Path.Combine(task.RootPath, task.SourceFileList[i].Replace('\\', '/').TrimStart('/'));
                        string dest = i < task.DestFileList.Count ? task.DestFileList[i] : task.SourceFileList[i];
                        zip.CreateEntryFromFile(source, dest.Replace('\\', '/').TrimStart('/'));
                        // Integer arithmetic: with count 3, after the first file Percent is 300/3
                        // = 100/3 = 33 and RemainTime is ElapsedTime*2/1, twice the time spent so
                        // far.
                        task.Percent = (i + 1) * 100 / count;
                        task.ElapsedTime = watch.ElapsedMilliseconds;
                        task.RemainTime = task.ElapsedTime * (count - i - 1) / (i + 1);
                    }
                }
                // Set after the using block has closed the zip, so State 1 means the file is
                // complete on disk.
                task.Percent = 100;
                task.State = 1;
                task.Result = task.TargetFile;
            }
            catch (Exception ex)
            {
                // A partly written zip can stay on disk; DeleteTask removes it because State is no
                // longer 0.
                task.State = 2;
                task.Result = ex.Message;
                Output(task.Id + " " + ex.Message);
            }
            task.ElapsedTime = watch.ElapsedMilliseconds;
            task.RemainTime = 0;
        }
    }
}
