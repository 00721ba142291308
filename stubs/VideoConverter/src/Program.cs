// Stand-in for the media server's video converter daemon plug-in (not in the repository; the
// media server's PluginLoader skips it by name). It does what the web's
// MediaServerTool.MakeConvertTask asks of it: each task file <Tasks>/VideoConvert/*.tk holds a
// VideoConvertModel; the video is made at the target path (the Jpg preview's name less
// ".preview.jpg"), with the preview files the task names (Mp4, Flv, Jpg: first frame), by
// Debian's ffmpeg. Then the source is deleted if the task says so, and the task file; given the
// web's DBService.asmx, the video's resource row is then marked converted (State 1) through it.
// A ward-media film's task (Wm, its wmresource id) has its video made as mp4 (named as its Jpg),
// put on the FTP server that DBService GetFtpServerInfo names, and its size and duration (Debian's
// ffprobe) and state (2 converted, StateCode 0) reported through DBService.
//   mono VideoConverter.exe <Tasks folder> [ffmpeg] [DBService.asmx URL]
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.DB.WM;
using RendaDex.Media.Model.NetWork;

namespace VideoConverter
{
    public static class Program
    {
        private static string ffmpeg;
        private static DBService db;

        public static void Main(string[] args)
        {
            string folder = Path.Combine(args[0], "VideoConvert");
            ffmpeg = args.Length > 1 ? args[1] : "/usr/bin/ffmpeg";
            if (args.Length > 2) db = new DBService { Url = args[2] };
            Directory.CreateDirectory(folder);
            Console.WriteLine("Watching " + folder);
            while (true)
            {
                foreach (string task in Directory.GetFiles(folder, "*.tk"))
                {
                    // A task file younger than a second may still be being written.
                    if (File.GetLastWriteTime(task) > DateTime.Now.AddSeconds(-1)) continue;
                    try
                    {
                        Convert(XmlHelper.FromFile<VideoConvertModel>(task));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(task + ": " + ex.Message);
                    }
                    File.Delete(task);
                }
                Thread.Sleep(1000);
            }
        }

        private static void Convert(VideoConvertModel model)
        {
            Console.WriteLine("Converting " + model.SourceFile);
            const string jpgSuffix = ".preview.jpg";
            string target = null;
            if (!string.IsNullOrEmpty(model.Jpg) && model.Jpg.EndsWith(jpgSuffix))
            {
                target = model.Jpg.Substring(0, model.Jpg.Length - jpgSuffix.Length);
                if (string.Equals(Path.GetExtension(target), Path.GetExtension(model.SourceFile), StringComparison.OrdinalIgnoreCase))
                    File.Copy(model.SourceFile, target, true);
                else
                    Run(model.SourceFile, "", target);
            }
            if (!string.IsNullOrEmpty(model.Mp4) && !File.Exists(model.Mp4)) Run(model.SourceFile, "", model.Mp4);
            if (!string.IsNullOrEmpty(model.Flv)) Run(model.SourceFile, "", model.Flv);
            if (!string.IsNullOrEmpty(model.Jpg)) Run(model.SourceFile, "-frames:v 1 ", model.Jpg);
            if (!string.IsNullOrEmpty(model.Wm) && db != null) PutWmVideo(model);
            if (model.DeleteSource) File.Delete(model.SourceFile);
            ResourceModel resource = db == null || target == null ? null : db.GetResouce(target);
            if (resource != null)
            {
                resource.State = 1;
                db.SaveResource(resource);
            }
        }

        private static void PutWmVideo(VideoConvertModel model)
        {
            string name = Path.GetFileNameWithoutExtension(model.Jpg) + ".mp4";
            string mp4 = Path.Combine(Path.GetTempPath(), name);
            Run(model.SourceFile, "", mp4);
            decimal duration;
            using (Process probe = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(ffmpeg), "ffprobe"), "-v error -show_entries format=duration -of csv=p=0 \"" + mp4 + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                duration = decimal.Parse(probe.StandardOutput.ReadToEnd().Trim(), CultureInfo.InvariantCulture);
            byte[] video = File.ReadAllBytes(mp4);
            File.Delete(mp4);
            FtpServerModel ftp = db.GetFtpServerInfo();
            string path = ftp.TargetDir.TrimEnd('/') + "/" + name;
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + ftp.FtpHostIP + path);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(ftp.FtpUserID, ftp.FtpPassword);
            using (Stream stream = request.GetRequestStream()) stream.Write(video, 0, video.Length);
            using (request.GetResponse()) { }
            db.UpdateWmResourceInfo(model.Wm, name, path, video.Length, ".mp4", 1, duration);
            db.UpdateWmResourceByStateAndStateCode("2", "0", model.Wm);
            Console.WriteLine("Put " + path + " on ftp://" + ftp.FtpHostIP + ", " + duration + " s");
        }

        private static void Run(string source, string options, string output)
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = ffmpeg;
                process.StartInfo.Arguments = string.Format("-y -loglevel error -i \"{0}\" {1}\"{2}\"", source, options, output);
                process.StartInfo.UseShellExecute = false;
                process.Start();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new IOException("ffmpeg failed making " + output);
            }
        }
    }
}
